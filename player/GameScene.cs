// The "game" scene and what it loads: the GlobalSettings prefab, one plain prefab for every level
// (a LevelController named after the level with one six-faced Polyhedron "cube"), the tile prefabs
// that Face.createObject and the layouts name, and the scene builder: the GameController with the
// prefabs and HUD objects its code and the game scripts use, the main camera and the light.
// Blank placeholder sprites; only what the scripts on the plain path dereference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;

public static partial class GameScene {

	// Walls are auto tiles (Face.isSolidTileName: the name holds "tile"); the other tiles that
	// layouts name are prefabs in GameController.tilePrefs.
	public const string WALL = "wall_tile";

	// The six faces of a cube of side 10 around its centre: name, outward normal, the face's up.
	// A face's forward (+z) points into the cube: the camera and Exit look at it from its -z side.
	static readonly (string name, Vector3 normal, Vector3 up)[] FACES = {
		("front", new Vector3(0, 0, -1), Vector3.up), ("back", new Vector3(0, 0, 1), Vector3.up),
		("left", new Vector3(-1, 0, 0), Vector3.up), ("right", new Vector3(1, 0, 0), Vector3.up),
		("top", new Vector3(0, 1, 0), new Vector3(0, 0, 1)), ("bottom", new Vector3(0, -1, 0), new Vector3(0, 0, -1)) };

	static Transform assets;
	static GameObject[] tilePrefs, indentPrefs, cornerPrefs, edgePrefs;
	static GameObject face2d, playerClone, enemyClone, bossClone, shardTrail, framePref;
	static Particles particles;
	static Camera camera2D;
	static Sprite[] editorSprites;

	public static void register() {
		// Every prefab made here hangs under this asset root: no callbacks, no scene query.
		GameObject root = new GameObject("game prefabs");
		EngineHost.registerPrefab(root);
		assets = root.transform;

		GameObject settings = new GameObject("GlobalSettings");
		EngineHost.registerPrefab(settings);
		GlobalSettings gs = settings.AddComponent<GlobalSettings>();
		gs.level_data = new[] { "levelOrder", "AR_levelOrder" }
			.SelectMany(f => (string[])typeof(GlobalSettings).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gs))
			.Select(n => new GlobalSettings.LEVEL_DATA { level_pref = level(n), name = n, levelIcon = Build.sprite(n + " icon"), levelIconGrey = Build.sprite(n + " icon grey") })
			.ToArray();

		tilePrefs = new[] { characterStart(), character(), collectible("shard_gem", false), collectible("shard_gem_offset", false), collectible("star", true), exit(), smallMine() }
			.Concat(mechanicTiles()).Concat(enemyTiles()).Concat(boss1Tiles()).ToArray();
		// Every tile has an editor sprite of its name; the exit's is two tiles wide and high.
		editorSprites = new[] { WALL }.Concat(tilePrefs.Select(t => t.name)).Select(n => n == "exit" ? Sprite.Create(n, 32, 32) : Build.sprite(n)).ToArray();
		indentPrefs = Enum.GetNames(typeof(Face.INDENT_TYPE)).Select((n, i) => quad(assets, i == 0 ? "quarter quad" : n.ToLower(), i == 0 ? 1f : 0.5f)).ToArray();
		cornerPrefs = Enumerable.Range(0, 4).Select(i => spritePrefab("background corner " + i)).ToArray();
		edgePrefs = Enumerable.Range(0, 5).Select(i => spritePrefab("background edge " + i)).ToArray();
		face2d = Build.child(assets, "face2d");
		playerClone = clone("player clone", null);
		enemyClone = enemyClonePrefab();
		bossClone = clone("boss clone", typeof(BossCloneObject));
		shardTrail = Build.child(assets, "shard trail");
		shardTrail.AddComponent<ShardTrail>().sprites = Build.sprites("shard trail", 3);
		camera2D = Build.child<Camera>(assets, "camera 2d");
		camera2D.orthographic = true;
		particles = particlesPrefab();
		framePref = Build.image(assets, "popup frame").gameObject;

		EngineHost.registerScene("game", buildGame);
	}

	static GameObject spriteChild(Transform parent, string name, string sprite = null) {
		GameObject go = Build.child(parent, name);
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite(sprite ?? name);
		return go;
	}

	static GameObject spritePrefab(string name) { return spriteChild(assets, name); }

	// A face quad: a unit mesh (half size for the indent pieces, which are placed at full scale in
	// a quarter) and a flat box collider on the "cube" layer, which the editor's ray meets.
	static GameObject quad(Transform parent, string name, float size) {
		GameObject go = Build.child(parent, name);
		go.layer = LayerMask.NameToLayer("cube");
		float h = size / 2;
		go.AddComponent<MeshFilter>().mesh = new Mesh { name = name, vertices = new[] { new Vector3(-h, -h, 0), new Vector3(h, h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0) } };
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>().size = new Vector3(size, size, 0);
		return go;
	}

	static GameObject level(string name) {
		GameObject go = Build.child(assets, name);
		LevelController level = go.AddComponent<LevelController>();
		level.music = SoundManager.MUSIC.MAIN_1;
		polyhedron(go.transform, "cube");
		introLevel(go, name);
		mechanicLevel(go, name);
		gravitySwitchLevel(go, name);
		if(name == "rotating tower") rotatingTower(go);
		chessBoardLevel(go, name);
		slidePuzzleLevel(go, name);
		cannonLevel(go, name);
		boss1Level(go, name);
		boss2Level(go, name);
		return go;
	}

	public static GameObject polyhedron(Transform level, string name) {
		GameObject cube = Build.child(level, name);
		cube.AddComponent<Polyhedron>();
		foreach(var f in FACES) {
			GameObject faceGo = Build.child(cube.transform, f.name);
			faceGo.transform.localPosition = f.normal * 5;
			faceGo.transform.localRotation = Quaternion.LookRotation(-f.normal, f.up);
			Face face = faceGo.AddComponent<Face>();
			face.quad = quad(faceGo.transform, "quad", 1f);
			face.quad.transform.localScale = new Vector3(10, 10, 10);
		}
		return cube;
	}

	// The gate the character appears from: GateStart shows frame 50 when it lets the character go.
	static GameObject characterStart() {
		GameObject go = Build.child(assets, "character_start");
		go.AddComponent<GateStart>().startSprites = Build.sprites("gate start", 60);
		spriteChild(go.transform, "sprite", "gate start 0");
		return go;
	}

	static Transform probe(GameObject parent, string name, float x, float y) {
		Transform t = Build.child(parent.transform, name).transform;
		t.localPosition = new Vector3(x, y, 0);
		return t;
	}

	// The thief: body and colliders, the ground and wall probes just outside its colliders, and a
	// sprite child that the animation and the clones read.
	static GameObject character() {
		GameObject go = Build.child(assets, "character");
		go.tag = "character";
		go.layer = LayerMask.NameToLayer("character");
		Rigidbody2D body = go.AddComponent<Rigidbody2D>();
		PolygonCollider2D poly = go.AddComponent<PolygonCollider2D>();
		poly.points = new[] { new Vector2(-0.45f, -0.6f), new Vector2(0.45f, -0.6f), new Vector2(0.45f, 0.5f), new Vector2(-0.45f, 0.5f) };
		CircleCollider2D c1 = go.AddComponent<CircleCollider2D>(), c2 = go.AddComponent<CircleCollider2D>();
		c1.radius = c2.radius = 0.45f;
		c1.offset = new Vector2(0, -0.15f);
		c2.offset = new Vector2(0, 0.15f);
		go.AddComponent<MovingObject>();
		go.AddComponent<PlayerControls>();
		Character ch = go.AddComponent<Character>();
		GameObject sprite = spriteChild(go.transform, "sprite", "thief idle 0");
		ch.sr = sprite.GetComponent<SpriteRenderer>();
		ch.body = body;
		ch.spriteObj = ch.spriteObject = sprite;
		ch.polygonCollider = poly;
		ch.sphereCollider1 = c1;
		ch.sphereCollider2 = c2;
		ch.groundMiddle = probe(go, "ground middle", 0, -0.74f);
		ch.groundLeft = probe(go, "ground left", -0.35f, -0.74f);
		ch.groundRight = probe(go, "ground right", 0.35f, -0.74f);
		ch.leftTop = probe(go, "left top", -0.55f, 0.3f);
		ch.leftBottom = probe(go, "left bottom", -0.55f, -0.3f);
		ch.rightTop = probe(go, "right top", 0.55f, 0.3f);
		ch.rightBottom = probe(go, "right bottom", 0.55f, -0.3f);
		ch.landPuffPos = probe(go, "land puff", 0, -0.6f);
		ch.collisionMask = LayerMask.GetMask("Default");
		ch.walkingSprites = Build.sprites("thief walk", 20);
		ch.jumpSprites = Build.sprites("thief jump", 4);
		ch.jumpWindUpSprites = Build.sprites("thief jump wind up", 3);
		ch.fallSprites = Build.sprites("thief fall", 4);
		ch.hoverSprites = Build.sprites("thief hover", 6);
		ch.hoverWindDownSprites = Build.sprites("thief hover wind down", 4);
		ch.landSprites = Build.sprites("thief land", 4);
		ch.idleSprites = Build.sprites("thief idle", 8);
		ch.turnSprites = Build.sprites("thief turn", 4);
		ch.facePlantSprites = Build.sprites("thief face plant", 10);
		ch.spinSprites = Build.sprites("thief spin", 8);
		ch.deathImpactSprites = Build.sprites("death impact", 17);
		ch.deathCrushSprites = Build.sprites("thief crushed", 2);
		ch.deathSprite = Build.sprite("thief dead");
		ch.walkSprite = Build.sprite("thief walk");
		ch.flySprite = Build.sprite("thief fly");
		ch.fallSprite = Build.sprite("thief fall");
		return go;
	}

	// A pickup's trigger, on a layer that the character's ground and wall probes leave out.
	static GameObject trigger(string name) {
		GameObject go = Build.child(assets, name);
		go.layer = LayerMask.NameToLayer("Ignore Raycast");
		return go;
	}

	// A shard or the star: a trigger tagged "gem" that rides its face (MovingObject), with a
	// sprite and a glow child.
	static GameObject collectible(string name, bool star) {
		GameObject go = trigger(name);
		go.tag = "gem";
		CircleCollider2D col = go.AddComponent<CircleCollider2D>();
		col.isTrigger = true;
		go.AddComponent<MovingObject>();
		Collectible c = go.AddComponent<Collectible>();
		string look = star ? "star" : "shard";
		c.spriteObject = spriteChild(go.transform, "sprite", look + " 0");
		c.glowObject = spriteChild(go.transform, "glow", look + " glow 0");
		c.sprites = Build.sprites(look, 8);
		c.glowSprites = Build.sprites(look + " glow", 4);
		c.collectSprites = Build.sprites(look + " collect", 5);
		c.glowCollectSprites = Build.sprites(look + " glow collect", 5);
		c.greySprite = Build.sprite(look + " grey");
		if(star) go.AddComponent<Star>();
		return go;
	}

	// The exit gate, two tiles wide: its trigger is switched on when six shards activate it.
	static GameObject exit() {
		GameObject go = trigger("exit");
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("exit inactive");
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(2.5f, 2.5f);
		box.isTrigger = true;
		box.enabled = false;
		go.AddComponent<MovingObject>();
		Exit e = go.AddComponent<Exit>();
		e.inactiveSprite = Build.sprite("exit inactive");
		e.impactSprites = Build.sprites("exit impact", 6);
		e.activatedSprites = Build.sprites("exit activated", 6);
		e.glowSprites = Build.sprites("exit glow", 6);
		e.exitSprites = Build.sprites("exit leave", 12);
		e.lightningSprites = Build.sprites("exit lightning", 12);
		e.glow = spriteChild(go.transform, "glow", "exit glow 0");
		e.impact = spriteChild(go.transform, "impact", "exit impact 0");
		return go;
	}

	// A deadly mine; every face also takes its background material from its sprite.
	static GameObject smallMine() {
		GameObject go = Build.child(assets, "small_mine");
		go.tag = "deadly";
		go.AddComponent<CircleCollider2D>().radius = 0.4f;
		spriteChild(go.transform, "sprite", "small mine").GetComponent<SpriteRenderer>().sharedMaterial = new Material("sprites");
		return go;
	}

	static GameObject clone(string name, Type kind) {
		GameObject go = Build.child(assets, name);
		go.AddComponent<CloneObject>().spriteObj = spriteChild(go.transform, "sprite", name);
		if(kind != null) go.AddComponent(kind);
		return go;
	}

	static GameObject particle(string name, int frames, bool ui = false) {
		GameObject go = ui ? Build.image(assets, name).gameObject : spritePrefab(name);
		AnimatedParticle p = go.AddComponent<AnimatedParticle>();
		p.sprites = Build.sprites(name, frames);
		p.destroyOnEnd = true;
		return go;
	}

	// The particle pools that the plain path uses: gate sparks, shard trail segments and their
	// impact on the counter, landing puffs, the thief's death fling and face-plant impact.
	static Particles particlesPrefab() {
		Particles p = Build.child(assets, "particles").AddComponent<Particles>();
		p.gatePrefs = new[] { particle("gate particle", 6) };
		p.gatePrefs[0].GetComponent<AnimatedParticle>().velocity = 0.05f;
		p.shardTrailPrefs = new[] { Build.image(assets, "shard trail segment").gameObject };
		p.hexagonalImpactPrefs = new[] { particle("hexagonal impact", 6, true) };
		p.landingPuffPrefs = new[] { particle("landing puff left", 5), particle("landing puff", 5) };
		p.genericImpactPrefs = new[] { particle("impact", 5) };
		GameObject death = spritePrefab("thief death");
		death.layer = LayerMask.NameToLayer("rendering_character");
		death.AddComponent<FallingParticle>();
		p.thiefDeathPrefs = new[] { death };
		mechanicParticles(p);
		enemyParticles(p);
		boss1Particles(p);
		boss2Particles(p);
		return p;
	}

	static SimpleButton button(Transform parent, string name, float x = 0, float y = 0) {
		Image image = Build.image(parent, name);
		image.transform.localPosition = new Vector3(x, y, 0);
		SimpleButton b = image.gameObject.AddComponent<SimpleButton>();
		b.upSprite = image.sprite;
		b.downSprite = Build.sprite(name + " down");
		return b;
	}

	static GAFMovieClip clip(Transform parent, string name, uint frames, bool loop = false) {
		GAFMovieClip c = Build.child<GAFMovieClip>(parent, name);
		c.totalFrames = frames;
		c.loop = loop;
		return c;
	}

	// A popup window (closed): a centre of 10 x 7 frame tiles, its frame pieces and an overlay.
	static PopupWindow popup(Transform parent, string name, bool pauseEffect) {
		GameObject overlay = Build.image(parent, name + " overlay").gameObject;
		overlay.SetActive(false);
		GameObject go = Build.child(parent, name);
		go.AddComponent<RectTransform>();
		PopupWindow w = go.AddComponent<PopupWindow>();
		w.pauseMenuEffect = pauseEffect;
		w.overlay = overlay;
		w.center = Build.image(go.transform, "center").gameObject;
		w.center.transform.localScale = new Vector3(30, 21, 1);
		w.TL_pref = w.TR_pref = w.BL_pref = w.BR_pref = framePref;
		w.T_nextToCorner_pref = w.B_nextToCorner_pref = w.L_nextToCorner_pref = w.R_nextToCorner_pref = framePref;
		w.T_pref = w.B_pref = w.L_pref = w.R_pref = Enumerable.Repeat(framePref, 4).ToArray();
		go.SetActive(false);
		return w;
	}

	static void buildGame() {
		// First in the scene, so its Awake (which instantiates the level) runs before the others.
		GameController gc = new GameObject("game controller").AddComponent<GameController>();

		GameObject camera = new GameObject("main camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -25);
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();
		camera.AddComponent<UnityARVideo>();
		camera.AddComponent<UnityARCameraNearFar>();
		gc.cameraForGafAnims = new GameObject("gaf camera").AddComponent<Camera>();
		gc.cameraForGafAnims.orthographic = true;
		gc.theLight = new GameObject("light").AddComponent<Light>();
		gc.unityARCameraManager = new GameObject("ar camera manager").AddComponent<UnityARCameraManager>();

		// The scrolling cubes behind the level, on a canvas of their own.
		Transform back = Build.child<Canvas>(null, "background canvas").transform;
		gc.background = Build.child(back, "background").AddComponent<Background>();
		gc.background.smallCubesSprites = Build.sprites("small cube", 10);
		gc.background.bigCubesSprites = Build.sprites("big cube", 10);
		gc.background.smallCube_pref = Build.image(gc.background.transform, "cube small").gameObject;
		gc.background.bigCube_pref = Build.image(gc.background.transform, "cube big").gameObject;
		gc.background.TOTAL_SMALL_CUBES = 4;
		gc.background.TOTAL_BIG_CUBES = 2;

		gc.canvas = Build.child<Canvas>(null, "canvas");
		Transform ui = gc.canvas.transform;

		ShardCounter counter = Build.image(ui, "shard counter").gameObject.AddComponent<ShardCounter>();
		counter.transform.localPosition = new Vector3(-240, 480, 0);
		counter.sprites = Build.sprites("shard counter", 43);
		counter.completedSprites = Build.sprites("shard counter completed", 8);
		counter.facePositions = Enumerable.Range(0, 6).Select(i => Build.child(counter.transform, "face " + i)).ToArray();
		for(int i = 0; i < 6; i++) counter.facePositions[i].transform.localPosition = new Vector3(-10 + 10 * (i % 3), i < 3 ? 6 : -6, 0);
		counter.finalGlow = Build.image(counter.transform, "final glow").gameObject;
		counter.finalGlowSprites = Build.sprites("final glow", 4);
		counter.whiteTop = Enumerable.Range(0, 3).Select(i => Build.image(counter.transform, "white top " + i).gameObject).ToArray();
		foreach(GameObject w in counter.whiteTop) w.SetActive(false);
		gc.UI_shardCounter = counter;

		gc.UI_star = Build.image(ui, "star ui").gameObject.AddComponent<StarUI>();
		gc.UI_star.transform.localPosition = new Vector3(240, 480, 0);
		gc.UI_star.gameObject.SetActive(false);

		gc.levelName = Build.child(ui, "level name").AddComponent<TextComponent>();
		gc.levelName.font = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Select(c => Build.sprite(c.ToString())).ToArray();
		gc.levelName.gameObject.AddComponent<TextArcadeEffect>();

		gc.ingameButtons = Build.child(ui, "ingame buttons").AddComponent<InGameButtons>();
		GameObject slide = Build.child(gc.ingameButtons.transform, "slide buttons");
		slide.AddComponent<RectTransform>();
		gc.ingameButtons.slideButtons = slide;
		gc.ingameButtons.removeAdsButton = button(slide.transform, "remove ads button", -200);
		gc.ingameButtons.ralnozoButton = button(slide.transform, "more games button");
		gc.ingameButtons.googlePlayButton = button(slide.transform, "google play button", 200);

		// AR mode is forced off: its button and positioning menu stay hidden.
		gc.arSettingsButton = button(ui, "AR settings button", 260, 480);
		gc.arSettingsButton.gameObject.SetActive(false);
		gc.arPositioningMenu = Build.child(ui, "ar positioning menu");
		ARPositioningMenu arMenu = gc.arPositioningMenu.AddComponent<ARPositioningMenu>();
		arMenu.tap = Build.image(gc.arPositioningMenu.transform, "tap").gameObject;
		arMenu.tapAnimSprites = Build.sprites("tap", 2);
		gc.arPositioningMenu.SetActive(false);

		gc.menu = Build.child(ui, "menu");
		PopupWindow pause = popup(gc.menu.transform, "pause menu", true);
		gc.pauseMenu = pause.gameObject.AddComponent<PauseMenu>();
		gc.pauseMenu.continueButton = button(pause.transform, "continue button", 0, 90);
		gc.pauseMenu.restartButton = button(pause.transform, "restart button", 0, 30);
		gc.pauseMenu.levelSelectButton = button(pause.transform, "level select button", 0, -30);
		gc.pauseMenu.exitButton = button(pause.transform, "exit button", 0, -90);
		PopupWindow complete = popup(gc.menu.transform, "level complete popup", false);
		gc.levelCompletePopup = complete.gameObject.AddComponent<LevelCompletePopup>();
		gc.levelCompletePopup.restartButton = button(complete.transform, "complete restart button", -90, -90);
		gc.levelCompletePopup.continueButton = button(complete.transform, "complete continue button", 90, -90);
		gc.levelCompletePopup.star = Build.image(complete.transform, "complete star").gameObject;
		gc.levelCompletePopup.starSprites = Build.sprites("complete star", 6);

		gc.tutorial = Build.child(ui, "tutorial").AddComponent<Tutorial>();
		gc.tutorial.walkingAnim = clip(gc.tutorial.transform, "walking tutorial", 160, true);
		gc.tutorial.jumpingAnim = clip(gc.tutorial.transform, "jumping tutorial", 100, true);
		gc.tutorial.exitAnim = clip(gc.tutorial.transform, "exit tutorial", 60, true);
		gc.tutorial.gravitySwitchGo = Build.image(gc.tutorial.transform, "gravity switch tutorial").gameObject;
		gc.tutorial.gravitySwitchSprites = Build.sprites("gravity switch tutorial", 8);

		// The level editor, off until E: its tile panel, indent buttons and their backgrounds.
		GameObject container = Build.child(ui, "editor panel");
		container.AddComponent<RectTransform>();
		container.SetActive(false);
		GameObject editorBack = Build.image(ui, "editor background").gameObject;
		editorBack.SetActive(false);
		gc.editor = Build.child(ui, "editor").AddComponent<EditorController>();
		gc.editor.collisionMask = LayerMask.GetMask("cube");
		gc.editor.container = container;
		gc.editor.background = editorBack;
		gc.editor.indentButtons = Enum.GetNames(typeof(Face.INDENT_TYPE)).Select(n => button(ui, "indent " + n.ToLower() + " button").gameObject).ToArray();
		gc.editor.indentBackground = button(ui, "indent background").gameObject;
		foreach(GameObject b in gc.editor.indentButtons.Append(gc.editor.indentBackground)) b.SetActive(false);
		gc.editor.gameObject.SetActive(false);

		// Last on the canvas: the fade and logo transition over everything.
		Image fade = Build.image(ui, "transition");
		gc.transition = fade.gameObject.AddComponent<TransitionController>();
		gc.transition.anim = clip(fade.transform, "logo", 100);
		gc.transition.uiElements = new[] { counter.GetComponent<Image>() };
		gc.transition.loadingAnim = Build.image(fade.transform, "loading").gameObject;
		gc.transition.loadingAnim.SetActive(false);
		gc.transition.loadingSprites = Build.sprites("loading", 4);

		gc.faceMaterial = new Material("face");
		gc.faceMaterialForIndentEdit = new Material("face indent edit");
		gc.ARPreviewMaterial = new Material("ar preview");
		gc.pinkTutorialTintMaterial = new Material("pink tutorial tint");
		gc.wallColliderMaterial = new PhysicsMaterial2D { name = "wall" };
		gc.face2d_pref = face2d;
		gc.player_clone_pref = playerClone;
		gc.enemy_clone_pref = enemyClone;
		gc.boss_clone_pref = bossClone;
		gc.tilePrefs = tilePrefs;
		gc.indent_pref = indentPrefs;
		gc.backgroundTileSprites = Build.sprites("background tile", 3);
		gc.smallBackgroundTileSprites = Build.sprites("small background tile", 2);
		gc.mediumBackgroundTileSprites = Build.sprites("medium background tile", 2);
		gc.backgroundCornerTiles_prefs = cornerPrefs;
		gc.backgroundEdgeTiles_prefs = edgePrefs;
		gc.foregroundWearsAndTearsSprites = Build.sprites("wear and tear", 4);
		gc.editorSprites = editorSprites;
		gc.particles_pref = particles;
		gc.camera2D_pref = camera2D;
		gc.shardTrail_pref = shardTrail;
	}
}
