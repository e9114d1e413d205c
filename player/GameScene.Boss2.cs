// Boss 2.
using System.Linq;
using UnityEngine;

public static partial class GameScene {

	// The canopy's glass pieces, six kinds, flying off the hit boss, and the wreck's explosions.
	static void boss2Particles(Particles p) {
		p.glassDebrisPrefs = Enumerable.Range(0, 6).Select(i => movingParticle("glass debris " + i, 8)).ToArray();
		p.bossExplosionPrefs = new[] { particle("boss explosion", 12) };
	}

	// A part of the 2D boss that the character meets: a body on a layer that the character's probes
	// and the drill bits leave out.
	static T bossPart<T>(GameObject go) where T : Collider2D {
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		return go.AddComponent<T>();
	}

	// The 2D boss, off until it lands: its sprite, a body that hears its parts' contacts, the
	// canopy's collider above its centre, the bobbing body, the hull that kills on touch, the drill
	// arm (deadly too) with its launch point at the tip, the landing's fire impact in four parts
	// (its twelve frames follow the blast's radius), and the pilot left in the wreck.
	static Boss2D boss2D(Transform level, Boss3D boss3D) {
		GameObject go = spriteChild(level, "boss 2d", "boss full glass turn 0");
		go.AddComponent<Rigidbody2D>().isKinematic = true;
		CircleCollider2D canopy = bossPart<CircleCollider2D>(go);
		canopy.radius = 1.2f;
		canopy.offset = new Vector2(0, 0.9f);
		go.AddComponent<MovingObject>();
		Boss2D b = go.AddComponent<Boss2D>();
		b.spriteObject = Build.child(go.transform, "boss body");
		GameObject hull = Build.child(go.transform, "boss hull");
		hull.tag = "boss main";
		bossPart<BoxCollider2D>(hull).size = new Vector2(4, 1.6f);
		b.fullGlassTurnSprites = Build.sprites("boss full glass turn", 12);
		b.fullGlassIdleSprites = Build.sprites("boss full glass", 8);
		b.halfGlassTurnSprites = Build.sprites("boss half glass turn", 12);
		b.halfGlassIdleSprites = Build.sprites("boss half glass", 8);
		b.noGlassTurnSprites = Build.sprites("boss no glass turn", 12);
		b.noGlassIdleSprites = Build.sprites("boss no glass", 8);
		b.emptyShipSprites = Build.sprites("boss empty ship", 8);
		b.arm = spriteChild(go.transform, "boss arm", "boss arm drill 0");
		b.arm.tag = "boss deadly";
		BoxCollider2D drill = bossPart<BoxCollider2D>(b.arm);
		drill.size = new Vector2(2, 0.5f);
		drill.offset = new Vector2(-1, 0);
		b.armDrillSprites = Build.sprites("boss arm drill", 10);
		b.drillLaunchPoint = probe(b.arm, "drill launch point", -1.5f, 0);
		b.fireImpact_go = Build.child(go.transform, "fire impact");
		AnimatedParticle[] impact = Enumerable.Range(1, 4).Select(i => spriteChild(b.fireImpact_go.transform, "fire impact " + i).AddComponent<AnimatedParticle>()).ToArray();
		foreach(AnimatedParticle a in impact) {
			a.sprites = Build.sprites(a.name, 12);
			a.fpsFactor = 2;
			a.destroyOnEnd = true;
		}
		(b.fireImpact1, b.fireImpact2, b.fireImpact3, b.fireImpact4) = (impact[0], impact[1], impact[2], impact[3]);
		GameObject pilot = spriteChild(go.transform, "boss pilot");
		pilot.AddComponent<MovingObject>();
		b.bossCharacter = pilot.AddComponent<BossCharacter>();
		pilot.SetActive(false);
		b.boss3D = boss3D;
		boss3D.boss2D = b;
		go.SetActive(false);
		return b;
	}

	// On "boss 2" the boss flies above the cube, and the floor, a row of five bottom cubes, waits
	// behind the cube's foot. The boss slides the floor in under the cube (meanwhile only the front
	// face is safe: the others show their warning sign), then lands on the back face. The layouts
	// close the top face to the boss: it goes round the sides from one face to the other while the
	// character climbs over the top and comes down the other way up, under its canopy.
	static void boss2Level(GameObject level, string name) {
		if(name != "boss 2") return;
		Boss2Level boss2 = level.AddComponent<Boss2Level>();
		boss2.boss3D = boss3D(level.transform, new Vector3(0, 15, 0));
		boss2D(level.transform, boss2.boss3D);
		Transform cube = level.transform.Find("cube");
		boss2.safeFaceInFirstPhase = cube.Find("front").GetComponent<Face>();
		boss2.firstForcedChargingFace = cube.Find("back").GetComponent<Face>();
		foreach(string face in new[] { "back", "left", "right", "top" }) cube.Find(face).GetComponent<Face>().hasWarningSign = true;
		for(int i = 2; i <= 6; i++) block(level.transform, "bottom cube (" + i + ")", new Vector3(10 * i - 40, -10, 10));
	}
}
