// Tile prefabs of the enemies and traps, with the clone and particle pools their
// scripts use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class GameScene {

	static readonly LayerMask WALLS = LayerMask.GetMask("Default");

	static IEnumerable<GameObject> enemyTiles() {
		yield return walker("walker_enemy", false);
		yield return walker("walker_enemy_with_star", true);
		yield return flyer("flying_enemy", false);
		yield return flyer("flying_enemy_with_star", true);
		yield return cannon("cannon", false);
		yield return cannon("cannon_custom_rotation", true);
		yield return launchCannon();
		yield return blade();
		yield return bladePath("blade_path", new Vector3(0, -0.625f, 0), false);
		yield return bladePath("blade_path_corner", new Vector3(-0.625f, 0, 0), false);
		yield return bladePath("blade_path_with_blade", new Vector3(0, -0.625f, 0), true);
		yield return spikeTrap();
		yield return movingMine("moving_mine", true);
		yield return movingMine("moving_mine_vertical", false);
		yield return drillTrap();
		yield return gridBlock();
		yield return screenOrientated("arrow_sign");
		yield return explosives("explosives");
		yield return explosives("explosives_greentil");
		yield return pinkBlock();
		yield return tutorialCharacter();
	}

	// A body the character meets as a trigger: on a layer its probes leave out, tagged "deadly".
	static GameObject deadly(Transform parent, string name) {
		GameObject go = Build.child(parent, name);
		go.tag = "deadly";
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		return go;
	}

	static T triggerCollider<T>(GameObject go) where T : Collider2D {
		T c = go.AddComponent<T>();
		c.isTrigger = true;
		return c;
	}

	// A solid block on the walls' layer: its box takes its sprite's size, a tile.
	static GameObject block(string name, string sprite = null) {
		GameObject go = Build.child(assets, name);
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite(sprite ?? name);
		go.AddComponent<BoxCollider2D>();
		return go;
	}

	// The enemy clone on a neighbouring face: deadly like the enemy, its collider follows its look.
	static GameObject enemyClonePrefab() {
		GameObject go = clone("enemy clone", typeof(EnemyCloneObject));
		go.tag = "deadly";
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		triggerCollider<BoxCollider2D>(go).size = new Vector2(1, 0.9f);
		return go;
	}

	// A walker: its wall and ledge probes sit under the sprite, which turns with it.
	static GameObject walker(string name, bool star) {
		GameObject go = deadly(assets, name);
		triggerCollider<BoxCollider2D>(go).size = new Vector2(1, 0.9f);
		go.AddComponent<MovingObject>();
		WalkerEnemy w = go.AddComponent<WalkerEnemy>();
		w.hasStar = star;
		w.walkSprites = Build.sprites("walker walk", 24);
		w.turnSprites = Build.sprites("walker turn", 2);
		w.collisionMask = WALLS;
		w.spriteObject = spriteChild(go.transform, "sprite", "walker walk 0");
		w.collisionWall = probe(w.spriteObject, "collision wall", 0.55f, 0);
		w.forwardGround = probe(w.spriteObject, "forward ground", 0.55f, -0.7f);
		return go;
	}

	static GameObject flyer(string name, bool star) {
		GameObject go = deadly(assets, name);
		triggerCollider<CircleCollider2D>(go).radius = 0.45f;
		go.AddComponent<MovingObject>();
		FlyingEnemy f = go.AddComponent<FlyingEnemy>();
		f.hasStar = star;
		f.flySprites = Build.sprites("flyer fly", 6);
		f.turnSprites = Build.sprites("flyer turn", 4);
		f.collisionMask = WALLS;
		f.spriteObject = spriteChild(go.transform, "sprite", "flyer fly 0");
		f.collisionWallForward = probe(f.spriteObject, "collision forward", 0.6f, 0);
		f.collisionWallUp = probe(f.spriteObject, "collision up", 0, 0.6f);
		f.collisionWallDown = probe(f.spriteObject, "collision down", 0, -0.6f);
		return go;
	}

	// A cannon block firing along its -x from its muzzle; the chess board's kind aims itself.
	static GameObject cannon(string name, bool customRotation) {
		GameObject go = block(name, "cannon shoot 0");
		Cannon c = go.AddComponent<Cannon>();
		c.shootSprites = Build.sprites("cannon shoot", 20);
		c.bulletPos = probe(go, "bullet pos", -0.8f, 0);
		c.bullet_pref = fireBullet();
		if(customRotation) go.AddComponent<CannonCustomRotation>();
		return go;
	}

	static GameObject fireBullet() {
		GameObject go = deadly(assets, "fire bullet");
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("fire bullet 0");
		triggerCollider<CircleCollider2D>(go).radius = 0.3f;
		go.AddComponent<MovingObject>();
		FireBullet b = go.AddComponent<FireBullet>();
		b.sprites = Build.sprites("fire bullet", 4);
		b.explosionSprites = Build.sprites("fire bullet explosion", 6);
		b.collisionMask = WALLS;
		return go;
	}

	// The launch cannon: the character standing on its top is sucked in at the top point.
	static GameObject launchCannon() {
		GameObject go = Build.child(assets, "launch_cannon");
		LaunchCannon l = go.AddComponent<LaunchCannon>();
		spriteChild(go.transform, "sprite", "launch cannon 0");
		l.sprites = Build.sprites("launch cannon", 80);
		l.suckInPoint = probe(go, "suck in point", 0, 0.8f);
		l.launchPoint = probe(go, "launch point", 0, 0.3f);
		GameObject top = Build.child(go.transform, "top");
		top.transform.localPosition = new Vector3(0, 0.5f, 0);
		l.topCollider = top.AddComponent<BoxCollider2D>();
		l.topCollider.size = new Vector2(1.25f, 0.25f);
		return go;
	}

	static GameObject blade() {
		GameObject go = deadly(assets, "rotating_blade");
		triggerCollider<CircleCollider2D>(go).radius = 0.5f;
		go.AddComponent<MovingObject>();
		Blade b = go.AddComponent<Blade>();
		b.sprites = Build.sprites("blade", 4);
		b.collisionMask = WALLS;
		spriteChild(go.transform, "sprite", "blade 0");
		return go;
	}

	// A path piece entered from the tile's top edge and left at end, through its middle.
	static GameObject bladePath(string name, Vector3 end, bool hasBlade) {
		GameObject go = Build.child(assets, name);
		BladePathTile t = go.AddComponent<BladePathTile>();
		spriteChild(go.transform, "sprite", "blade path 0");
		t.sprites = Build.sprites("blade path", 2);
		t.start = probe(go, "start", 0, 0.625f);
		t.middle = probe(go, "middle", 0, 0);
		t.end = probe(go, "end", end.x, end.y);
		t.hasBlade = hasBlade;
		return go;
	}

	// The trap's own trigger arms it; its one child holds the spikes' deadly collider.
	static GameObject spikeTrap() {
		GameObject go = trigger("spike_trap_3d");
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("spike trap");
		triggerCollider<BoxCollider2D>(go).size = new Vector2(1.25f, 1.25f);
		go.AddComponent<ScreenOrientateObject>();
		go.AddComponent<SpikeTrap3D>().spike_pref = Build.child(assets, "3D spike");
		triggerCollider<BoxCollider2D>(deadly(go.transform, "spikes")).size = new Vector2(1.25f, 1.25f);
		return go;
	}

	static GameObject movingMine(string name, bool horizontal) {
		GameObject go = Build.child(assets, name);
		go.tag = "deadly";
		go.AddComponent<CircleCollider2D>().radius = 0.4f;
		spriteChild(go.transform, "sprite", "small mine");
		go.AddComponent<MovingObject>();
		MovingMine m = go.AddComponent<MovingMine>();
		m.horizontalMove = horizontal;
		m.collisionMask = WALLS;
		m.collisionLeft = probe(go, "collision left", -0.55f, 0);
		m.collisionRight = probe(go, "collision right", 0.55f, 0);
		m.collisionTop = probe(go, "collision top", 0, 0.55f);
		m.collisionBottom = probe(go, "collision bottom", 0, -0.55f);
		return go;
	}

	// A wall trap looking along its -x for the character, and firing a drill bit from the pool.
	static GameObject drillTrap() {
		GameObject go = block("drill_trap", "drill rearm 16");
		DrillRearm d = go.AddComponent<DrillRearm>();
		d.rearmSprites = Build.sprites("drill rearm", 24);
		d.arrowBitPos = probe(go, "arrow bit pos", -0.7f, 0);
		d.raycastStart = probe(go, "raycast start", -0.7f, 0);
		d.collisionMask = LayerMask.GetMask("character");
		return go;
	}

	static GameObject drillBit() {
		GameObject go = deadly(assets, "drill bit");
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("drill bit");
		triggerCollider<CircleCollider2D>(go).radius = 0.3f;
		go.AddComponent<MovingObject>();
		go.AddComponent<DrillBit>().collisionMask = WALLS;
		return go;
	}

	// The rotating tower's scenery: a cube of its own beside the level's, turning a quarter at a
	// time.
	static void rotatingTower(GameObject level) {
		GameObject tower = polyhedron(level.transform, "tower");
		tower.transform.localPosition = new Vector3(20, 0, 0);
		tower.AddComponent<RotateScript1>().waitTimer = 1;
	}

	static GameObject gridBlock() {
		GameObject go = block("grid_block");
		go.AddComponent<AlignCharacterOnGrid>();
		return go;
	}

	static GameObject screenOrientated(string name) {
		GameObject go = spritePrefab(name);
		go.AddComponent<ScreenOrientateObject>();
		return go;
	}

	static GameObject explosives(string name) {
		GameObject go = spritePrefab(name);
		go.AddComponent<Explosives>();
		return go;
	}

	// The pink wall of the gravity switch tutorial: its material takes the tint's intensity.
	static GameObject pinkBlock() {
		GameObject go = block("pink_block");
		go.GetComponent<SpriteRenderer>().sharedMaterial = new Material("pink tutorial tile");
		go.AddComponent<SwitchGravityTutorialTile>();
		return go;
	}

	static GameObject tutorialCharacter() {
		GameObject go = Build.child(assets, "tutorial_character");
		go.AddComponent<MovingObject>();
		go.AddComponent<SwitchGravityTutorialCharacter>().spriteObject = spriteChild(go.transform, "sprite", "thief walk 0");
		return go;
	}

	// A pool entry that falls in 3D: a sprite on the layer only the main camera shows when flung.
	static GameObject falling(string name) {
		GameObject go = spritePrefab(name);
		go.layer = LayerMask.NameToLayer("rendering_character");
		go.AddComponent<FallingParticle>();
		return go;
	}

	// The pools of the enemies' halves, the thief's other deaths, the flight out of the launch
	// cannon (five frames), the bullets' flames and the drill bits.
	static void enemyParticles(Particles p) {
		p.walkerPrefs = new[] { falling("walker left half"), falling("walker right half") };
		p.flyerPrefs = new[] { falling("flyer left half"), falling("flyer right half") };
		p.thiefSlicedPrefs = new[] { falling("thief sliced top"), falling("thief sliced bottom") };
		p.thiefCharredPrefs = new[] { falling("thief charred") };
		p.thiefPiercedPrefs = new[] { "up", "down", "right", "left" }.Select(d => falling("thief pierced " + d)).ToArray();
		GameObject cannoned = Build.child(assets, "thief cannoned");
		cannoned.layer = LayerMask.NameToLayer("rendering_character");
		cannoned.AddComponent<FallingParticle>();
		cannoned.AddComponent<CharacterCannoned>().frames = Enumerable.Range(0, 5).Select(i => spriteChild(cannoned.transform, "frame " + i, "thief cannoned " + i)).ToArray();
		p.thiefCannonedPrefs = new[] { cannoned };
		p.littleFlamePrefs = new[] { particle("little flame", 6) };
		p.drillBitPrefs = new[] { drillBit() };
	}
}
