// Jobs 43 to 47, the levels whose prefab holds several polyhedrons and a level component. Those
// prefabs are not part of this code: each test builds, on the player's plain level, the objects
// that the level's scripts look up, loads the game scene through the player's builders and runs
// frames.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : IDisposable {

	// The boss levels end through the exit or the ending: what they leave for level select and
	// the transitions is put back as a new run of the player has it.
	public void Dispose () {
		LevelSelect.levelToComplete = LevelSelect.levelToReveal = LevelSelect.starToTravel = false;
		TransitionController.skipFadeOut = true;
		GlobalSettings.hasExitedLastLevel = true;
	}

	// A tile that a layout would place: Face.createObject once the faces have started. A tile
	// that the player does not register comes with its prefab.
	public class Place : MonoBehaviour {
		public Face face;
		public string type;
		public GameObject prefab;
		public int x, y;
		public float rotation;

		void Start () {
			if(prefab != null && GameController.instance.getPrefab(type) == null) {
				GameController.instance.tilePrefs = GameController.instance.tilePrefs.Append(prefab).ToArray();
			}
			face.createObject(type, x, y, 16, 16, rotation);
			gameObject.SetActive(false);
		}
	}

	// The player's plain prefab of the level, the current level from now on.
	static Transform level(string name) {
		TestGame.start();
		GlobalSettings settings = GlobalSettings.getInstance();
		int n = Array.FindIndex(settings.level_data, d => d.name == name);
		settings.setCurrentLevel(n);
		return settings.level_data[n].level_pref.transform;
	}

	// Loads the game scene, entering the level as level select does or, with restart, as the
	// restart after a death does.
	static void play(bool restart = false) {
		GlobalSettings.hasExitedLastLevel = !restart;
		EngineHost.loadScene("game");
	}

	// A cube of side 5, as the board's small cubes are.
	static Polyhedron smallCube(Transform level, string name, float x, float y, float z) {
		GameObject cube = GameScene.polyhedron(level, name);
		cube.transform.localPosition = new Vector3(x, y, z);
		foreach(Face f in cube.GetComponentsInChildren<Face>()) {
			f.transform.localPosition /= 2;
			f.quad.transform.localScale /= 2;
		}
		return cube.GetComponent<Polyhedron>();
	}

	// A polyhedron that only moves: the scripts look it up by name.
	static Polyhedron block(Transform level, string name, float x, float y, float z) {
		Polyhedron p = Build.child<Polyhedron>(level, name);
		p.transform.localPosition = new Vector3(x, y, z);
		return p;
	}

	static Face face(Transform level, string cube, string name) {
		return level.Find(cube).Find(name).GetComponent<Face>();
	}

	static Face face(string cube, string name) { return face(current.transform, cube, name); }

	// tile: the name of a tile that the player registers, or a prefab of the test's own.
	static void place(Face face, object tile, int x, int y, float rotation = 0) {
		Place p = Build.child<Place>(face.transform.parent.parent, "place");
		p.face = face;
		p.prefab = tile as GameObject;
		p.type = p.prefab != null ? p.prefab.name : (string)tile;
		p.x = x;
		p.y = y;
		p.rotation = rotation;
	}

	// A prefab that the player does not register, under its asset root: a sprite and the
	// components.
	static GameObject prefab(string name, params Type[] components) {
		GameObject go = Build.child(((GameObject)Resources.Load("game prefabs")).transform, name);
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite(name);
		foreach(Type t in components) go.AddComponent(t);
		return go;
	}

	// A particle pool's prefabs: animated sprites.
	static GameObject[] pool(string name, int count = 1, params Type[] components) {
		return Enumerable.Range(0, count).Select(i => {
			GameObject go = prefab(name + " " + i, components.Append(typeof(AnimatedParticle)).ToArray());
			go.GetComponent<AnimatedParticle>().sprites = Build.sprites(name, 4);
			go.GetComponent<AnimatedParticle>().destroyOnEnd = true;
			return go;
		}).ToArray();
	}

	static Particles particles() {
		return ((GameObject)Resources.Load("game prefabs")).transform.Find("particles").GetComponent<Particles>();
	}

	static GameObject named(string name) { return EngineHost.find(name); }

	static LevelController current { get { return GameController.instance.level; } }

	static Character character { get { return GameController.instance.character; } }

	static void run(params string[] commands) { TestGame.run(commands); }

	static void noException() {
		Assert.Equal("", string.Join("\n", TestGame.printed.Where(l => l.StartsWith("exception:"))));
	}

	static void near(Vector3 expected, Vector3 actual) {
		Assert.True((expected - actual).magnitude < 0.01f, expected + " expected, " + actual + " found");
	}

	// Job 43

	// A board of small cubes in rows along x from the origin, the rolling enemy on top of the
	// cube at enemyX, the character on the top of the cube at characterX, z.
	static ChessBoardLevel chessBoard(int columns, int rows, float enemyX, float enemyZ, float characterX, float characterZ) {
		Transform lv = level("chess board");
		lv.Find("cube").gameObject.SetActive(false);
		ChessBoardLevel board = lv.gameObject.AddComponent<ChessBoardLevel>();
		board.w = columns + 2;
		board.h = rows + 2;
		for(int i = 0; i < columns * rows; i++) {
			smallCube(lv, "small cube (" + i + ")", 5 * (i % columns), 0, 5 * (i / columns));
		}
		Polyhedron enemy = smallCube(lv, "enemy cube", enemyX, 5, enemyZ);
		enemy.gameObject.AddComponent<RollingCubeEnemy>();
		foreach(Face f in enemy.GetComponentsInChildren<Face>()) f.allowHidden = false;
		board.enemyCubes = new[] { enemy };
		int under = (int)(characterX / 5 + characterZ / 5 * columns);
		place(face(lv, "small cube (" + under + ")", "top"), "character_start", 1, 2);
		Particles p = particles();
		p.chipPrefs = pool("chip");
		p.genericPuffPrefs = pool("puff");
		return board;
	}

	// A cannon that the rolling cube turns: it fires a bullet along its aim after each roll.
	static GameObject cannon() {
		GameObject bullet = prefab("fire bullet", typeof(MovingObject), typeof(FireBullet));
		bullet.GetComponent<FireBullet>().sprites = Build.sprites("fire bullet", 4);
		bullet.GetComponent<FireBullet>().explosionSprites = Build.sprites("fire explosion", 4);
		GameObject go = prefab("chess cannon", typeof(Cannon), typeof(CannonCustomRotation));
		Cannon c = go.GetComponent<Cannon>();
		c.shootSprites = Build.sprites("cannon shoot", 20);
		c.bulletPos = Build.child(go.transform, "bullet pos").transform;
		c.bullet_pref = bullet;
		return go;
	}

	[Fact]
	public void chessBoardCubeRollsOntoTheCharacterAndItsCannonAimsAtTheBoard () {
		ChessBoardLevel board = chessBoard(3, 1, 10, 0, 0, 0);
		place(board.enemyCubes[0].transform.Find("back").GetComponent<Face>(), cannon(), 1, 1);
		play();
		run("frames 30");
		Transform enemy = current.getPolyhedron("enemy cube").transform;
		// the cannon on the cube's back face turns to the board's back face below it
		Assert.Equal(90f, named("chess cannon").transform.localEulerAngles.z, 3);

		run("frames 170");
		near(new Vector3(5, 5, 0), enemy.position);
		run("frames 20");
		Assert.True(TestGame.saw("sound: fire cannon"));
		Assert.NotEmpty(EngineHost.findInScene<FireBullet>());

		run("frames 120");
		near(new Vector3(0, 5, 0), enemy.position);
		Assert.True(character.hasBeenCrushed);
		noException();
	}

	[Fact]
	public void chessBoardFillCountsStepsRoundTheBoardAndTheCubeTakesTheLowestNeighbour () {
		// two rows of three cubes: cells (1..3, 1..2) on top, the ring of side faces round them
		chessBoard(3, 2, 10, 5, 0, 5);
		play();
		run("frames 2");
		ChessBoardLevel board = current.GetComponent<ChessBoardLevel>();
		RollingCubeEnemy enemy = board.enemyCubes[0].GetComponent<RollingCubeEnemy>();

		// from the front of the first cube: up its side and over the top; corners have no face
		board.floodFill(1, 0);
		var cells = new[] { (1, 0), (2, 0), (1, 1), (0, 1), (1, 2), (2, 3), (4, 2), (0, 0), (4, 3) };
		Assert.Equal(new[] { 0, 1, 1, 2, 2, 4, 5, 1000, 1000 }, cells.Select(c => board.getPathValue(c.Item1, c.Item2)));

		// the cube on (3, 2) goes left, straight for the character on (1, 2)
		Assert.True(enemy.findNextStep());
		Assert.Equal(RollingCubeEnemy.DIRECTION.LEFT, enemy.direction);
		// with the character dead it heads for (1, 1): down and left tie, down comes first
		character.die();
		Assert.True(enemy.findNextStep());
		Assert.Equal(RollingCubeEnemy.DIRECTION.DOWN, enemy.direction);
		// a character off the board, on the rolling cube itself, gives no step
		GameController.instance.characterMovingObject.currentFace = board.enemyCubes[0].faces[0];
		Assert.False(enemy.findNextStep());
		noException();
	}

	// Job 44

	static GameObject button() {
		GameObject go = prefab("button", typeof(BoxCollider2D), typeof(Button));
		go.tag = "button switch";
		Button b = go.GetComponent<Button>();
		b.position1Srite = Build.sprite("button up");
		b.position2Srite = Build.sprite("button down");
		b.sprites = Build.sprites("button press", 4);
		return go;
	}

	static GameObject spinner() {
		GameObject go = prefab("spinner", typeof(BoxCollider2D), typeof(Spinner));
		Spinner s = go.GetComponent<Spinner>();
		s.spinningSprites = Build.sprites("spinner", 8);
		s.dockPoint = Build.child(go.transform, "dock point").transform;
		return go;
	}

	// Three blocks: the player's cube, one behind it along z and one beside that along x; a
	// button on each side face of the player's cube.
	static readonly string[] SIDES = { "left", "right", "front", "back" };

	static void slidePuzzle() {
		Transform lv = level("slide puzzle");
		lv.gameObject.AddComponent<SlidePuzzleLevel>();
		block(lv, "cube (2)", 0, 0, 10);
		block(lv, "cube (3)", 10, 0, 10);
		place(face(lv, "cube", "front"), "character_start", 1, 6);
		foreach(string side in SIDES) place(face(lv, "cube", side), button(), 5, 6);
		play();
		run("frames 3");
	}

	static Button button(string side) {
		return face("cube", side).button;
	}

	[Fact]
	public void slidePuzzleButtonPushesItsCubeAndTheDropTowerRisesUnderItsBlockingRows () {
		// the front button would push the cube into the one behind it: nothing moves; the left
		// one pushes it along x, after which only the right one can push it back
		slidePuzzle();
		Transform cube = current.getPolyhedron("cube").transform;
		EngineHost.contact(character.gameObject, button("front").gameObject, "Enter");
		run("frames 40");
		near(Vector3.zero, cube.position);
		EngineHost.contact(character.gameObject, button("left").gameObject, "Enter");
		run("frames 40");
		near(new Vector3(10, 0, 0), cube.position);
		Assert.True(TestGame.saw("sound: button"));
		Assert.Equal(new[] { false, true, false, false }, SIDES.Select(side => button(side).position1));
		noException();

		// the drop tower: the player's cube is the platform, its spinner lifts it up to the
		// blocking rows, and the button moves them out of the way one after the other
		Transform lv = level("tube2");
		DropTowerLevel tower = lv.gameObject.AddComponent<DropTowerLevel>();
		tower.movingCubes = new[] { lv.Find("cube").GetComponent<Polyhedron>() };
		tower.blockingCubeRow1 = new[] { block(lv, "row 1", 0, 5.3f, 0) };
		tower.blockingCubeRow2 = new[] { block(lv, "row 2", 0, 5.6f, 0) };
		place(face(lv, "cube", "front"), "character_start", 1, 6);
		place(face(lv, "cube", "front"), spinner(), 3, 6);
		place(face(lv, "cube", "front"), button(), 6, 6);
		particles().chipPrefs = pool("chip");
		play();
		run("frames 100");
		Transform platform = current.getPolyhedron("cube").transform;
		Vector3 dock = named("spinner").GetComponent<Spinner>().dockPoint.position;
		run(FormattableString.Invariant($"move character {dock.x} {dock.y}"), "frames 2");
		run("press UpArrow", "press UpArrow", "press UpArrow", "frames 30");
		Assert.Equal(0.3f, platform.position.y, 3);

		run("contact character button", "frames 30");
		Assert.Equal(5f, current.getPolyhedron("row 1").transform.position.x, 3);
		run("press UpArrow", "press UpArrow", "press UpArrow", "frames 60");
		Assert.Equal(0.6f, platform.position.y, 3);
		noException();
	}

	[Fact]
	public void slidePuzzlePushNeedsAnEmptyLineAndEveryBlockInARowOrColumnWithAnother () {
		slidePuzzle();
		Polyhedron a = current.getPolyhedron("cube"), b = current.getPolyhedron("cube (2)"), c = current.getPolyhedron("cube (3)");
		// the line along an axis: the blocks level with it on the two other axes, itself first
		Assert.Equal(new[] { a, b }, SlidePuzzleLevel.findOthersOnSameLine(a, Vector3.forward));
		Assert.Equal(new[] { a }, SlidePuzzleLevel.findOthersOnSameLine(a, Vector3.right));
		Assert.Equal(new[] { b, c }, SlidePuzzleLevel.findOthersOnSameLine(b, Vector3.right));
		Assert.Equal(new[] { c, b }, SlidePuzzleLevel.findOthersOnSameLine(c, -Vector3.right));
		Assert.Equal(new[] { c }, SlidePuzzleLevel.findOthersOnSameLine(c, Vector3.up));

		// front and back: another block in the line; right: the pushed cube would share no row or
		// column with another; left keeps every block in line with another
		Assert.Equal(new[] { true, false, false, false }, SIDES.Select(side => current.GetComponent<SlidePuzzleLevel>().buttonCanPushCube(button(side))));
		noException();
	}

	// Job 45

	static Boss3D boss3D(Transform lv, Vector3 position) {
		Boss3D boss = Build.child<Boss3D>(lv, "boss 3d");
		boss.transform.localPosition = position;
		boss.drillLaunchPoint = Build.child(boss.transform, "drill launch point").transform;
		return boss;
	}

	static GameObject drillTarget() {
		GameObject go = prefab("drill target", typeof(CircleCollider2D), typeof(DrillTarget));
		go.GetComponent<CircleCollider2D>().isTrigger = true;
		go.GetComponent<DrillTarget>().inactiveSprite = Build.sprite("drill target");
		go.GetComponent<DrillTarget>().activeSprite = Build.sprite("drill target active");
		return go;
	}

	// Bits that hit the character kill it: the thief's pierced falls, one for each direction.
	static void piercedThief() {
		particles().thiefPiercedPrefs = Enumerable.Range(0, 4).Select(i => prefab("thief pierced " + i, typeof(FallingParticle))).ToArray();
	}

	[Fact]
	public void bossOneShootsTheCharacterThenTheLuredTargetAndLooksForTheCharacterAtTheExit () {
		Transform lv = level("boss 1");
		Boss1Level boss1 = lv.gameObject.AddComponent<Boss1Level>();
		Boss3D boss = boss3D(lv, new Vector3(5, 5, -20));
		boss1.boss3D = lv.GetComponent<LevelController>().boss3D = boss;
		boss1.topCubeToLookAt = lv.Find("cube").gameObject;
		foreach(string n in new[] { "cube (4)", "cube (5)", "cube (11)", "cube (13)" }) {
			block(lv, n, 30, 0, 0).moveOffset = new Vector3(0, 10, 0);
		}
		Face front = face(lv, "cube", "front");
		place(front, "character_start", 1, 6);
		place(front, "exit", 5, 6);
		place(front, drillTarget(), 3, 3);
		Particles p = particles();
		DrillBit3D bit = prefab("drill bit 3d", typeof(DrillBit3D)).GetComponent<DrillBit3D>();
		bit.bottomPoint = Build.child(bit.transform, "bottom").transform;
		bit.bottomPoint.localPosition = new Vector3(0, 0, -1);
		bit.collider2DObject = Build.child(bit.transform, "drill bit 2d");
		p.drillBit3DPrefs = new[] { bit.gameObject };
		p.drillBitDebris3DPrefs = pool("drill debris", 4);
		p.drillWallDecalPrefs = pool("drill wall decal");
		piercedThief();
		play();

		// the intro: the boss comes down to its place and gives the controls back
		run("frames 230");
		Transform boss3d = named("boss 3d").transform;
		Assert.True((boss3d.position - new Vector3(5, 5, -20)).magnitude < 0.5f);
		Assert.False(character.GetComponent<PlayerControls>().disableControls);
		// its first bit goes for the character
		run("frames 110");
		Assert.True(character.deadTimer > 0);
		Assert.Equal(1, PlayerPrefs.GetInt("pierced"));

		// after the restart, the character stands on the target: the next bit is thrown at it
		run("frames 200");
		Assert.Equal(0, character.deadTimer);
		run("contact character \"drill target\" Stay", "frames 1", "contact character \"drill target\" Stay", "frames 100");
		Assert.True(named("drill target").GetComponent<DrillTarget>().activated);
		Assert.True(TestGame.saw("sound: drill target activate"));
		Assert.Equal(0, character.deadTimer);
		run("frames 100");
		near(new Vector3(30, 10, 0), current.getPolyhedron("cube (4)").transform.position);

		// through the exit, the boss comes to look for the character there
		boss3d = named("boss 3d").transform;
		Vector3 lookout = current.exit.getPosition3D() + new Vector3(0, 0, -8);
		float far = (boss3d.position - lookout).magnitude;
		run("press Q", "contact character exit", "frames 200");
		Assert.True((boss3d.position - lookout).magnitude < far / 2);
		run("frames 300");
		Assert.Equal("level_select", EngineHost.activeScene);
		Assert.Equal(2, GlobalSettings.getInstance().getLevelUnlocked(13));
		noException();
	}

	// Job 46

	// The boss 2 level as the player builds it, entered as after a death (no intro): the floor
	// slides in, then the boss lands on the back face.
	static Boss2D bossTwo() {
		level("boss 2");
		play(true);
		run("frames 230");
		return named("boss 2d").GetComponent<Boss2D>();
	}

	// The physics engine moving the character to a point of a face of the cube, in the face's
	// units; past an edge the character goes over to the face beyond.
	static void moveTo(string side, float x, float y) {
		Vector3 p = face("cube", side).face2d.transform.TransformPoint(new Vector3(x, y, 0));
		run(FormattableString.Invariant($"move character {p.x} {p.y}"), "frames 1");
	}

	// Over the top face, which the layouts close to the boss: from the front face's floor to the
	// back face's ceiling, where the character stands the other way up, or back.
	static void overTheTop(bool toBack) {
		moveTo(toBack ? "front" : "back", toBack ? -4.375f : 4.375f, 5.2f);
		moveTo("top", -4.375f, toBack ? 5.2f : -5.2f);
		moveTo(toBack ? "back" : "front", toBack ? 1.875f : 0.625f, toBack ? 3.125f : -3.125f);
	}

	// A jump that meets the canopy 2.7 over the boss's centre, on the character's up.
	static void jumpIntoCanopy(Boss2D boss) {
		Vector3 p = boss.transform.position - character.transform.up * 2.7f;
		run("press UpArrow", FormattableString.Invariant($"move character {p.x} {p.y}"), "contact character \"boss 2d\"");
	}

	// Out of the landing's blast: the corner of the character's floor, under the way over the top.
	static void intoTheCorner() {
		int side = Math.Sign(character.transform.localPosition.y);
		moveTo(moving(character).currentFace.name, 4.375f * side, 3.125f * side);
	}

	static MovingObject moving(Component c) { return c.GetComponent<MovingObject>(); }

	[Fact]
	public void bossTwoMovesTheFloorLandsAndLosesItsGlassUpToTheEnding () {
		Boss2D boss = bossTwo();
		near(new Vector3(0, -10, 0), current.getPolyhedron("bottom cube (4)").transform.position);
		Assert.Same(face("cube", "back"), moving(boss).currentFace);

		// each time the character comes over the top while the boss goes round the sides, the
		// boss is the other way up and a jump breaks its glass; it leaves and lands on the
		// character's face, out of reach of the blast in the corner
		overTheTop(true);
		for(int hit = 1; hit <= 3; hit++) {
			jumpIntoCanopy(boss);
			Assert.Equal(hit + 1, boss.phase);
			if(hit == 3) break;
			intoTheCorner();
			run("frames 300");
			Assert.Same(moving(character).currentFace, moving(boss).currentFace);
			overTheTop(hit == 2);
			run("frames 360");
			Assert.Same(moving(character).currentFace, moving(boss).currentFace);
		}
		Assert.Equal(0, character.deadTimer);
		run("frames 60");
		Assert.True(named("boss pilot").activeInHierarchy);
		run("frames 400");
		Assert.Equal("ending", EngineHost.activeScene);
		Assert.True(TestGame.saw("analytics: game / complete with n stars: / 0"));
		Assert.Equal(2, GlobalSettings.getInstance().getLevelUnlocked(28));
		noException();
	}

	[Fact]
	public void bossTwoFaceDistancesCountOnlyEdgesOpenOnBothSides () {
		// walls on one side of an edge close it: the top face is out of the boss's reach; the
		// right face's breakable block closes its edge to the back face
		bossTwo();
		string[] faces = { "front", "left", "right", "back", "top" };
		Assert.Equal(new[] { 0, 1, 1, 2, 1000 }, faces.Select(n => face("cube", n).pathValue));
		Boss2Level boss2 = current.GetComponent<Boss2Level>();
		Assert.Equal(1000, boss2.getPathValue(null));

		// a broken block lets the boss through
		Face right = face("cube", "right");
		Face.TRANSITION_INFO edge = right.transitionInfoRight;
		Assert.Same(face("cube", "back"), edge.destface);
		Assert.False(boss2.passageBetweenFaces(right, Face.EDGE.RIGHT, edge.destface, edge.side_destFace));
		right.getTile(7, 4).SetActive(false);
		Assert.True(boss2.passageBetweenFaces(right, Face.EDGE.RIGHT, edge.destface, edge.side_destFace));
		noException();
	}

	[Fact]
	public void bossTwoGlassBreaksOncePerLandingAndOnlyFromTheCanopySide () {
		Boss2D boss = bossTwo();
		SpriteRenderer sprite = boss.GetComponent<SpriteRenderer>();
		overTheTop(true);
		Assert.StartsWith("boss full glass ", sprite.sprite.name);

		// a jump into the canopy breaks the glass once; the glass flies off, the boss shakes
		jumpIntoCanopy(boss);
		Assert.Equal(2, boss.phase);
		Assert.True(TestGame.saw("sound: boss glass hit"));
		Assert.Contains(Particles.instance.glassDebrisParticles, g => g.activeSelf);
		run("frames 10");
		jumpIntoCanopy(boss);
		Assert.Equal(2, boss.phase);
		Assert.Equal(0, character.deadTimer);
		// then it turns back with the half glass and leaves the face
		run("frames 45");
		Assert.StartsWith("boss half glass turn ", sprite.sprite.name);
		Assert.False(boss.arm.activeSelf);
		run("frames 15");
		Assert.False(boss.gameObject.activeInHierarchy);

		// it lands on the character's face the character's way up: a jump into it then kills
		intoTheCorner();
		run("frames 240");
		Assert.True(boss.gameObject.activeInHierarchy);
		Assert.Equal(0, character.deadTimer);
		jumpIntoCanopy(boss);
		Assert.Equal(2, boss.phase);
		Assert.True(character.deadTimer > 0);
		noException();
	}

	[Fact]
	public void drillBitsOfTheBossBreakABlockStickInAWallAndPierceTheCharacterAlongTheirFlight () {
		// the character upside down on the back face, on the boss's right; the boss's arm still
		// points along its -x: its first bit breaks the block in the right face's edge next to the
		// back face and is used up, the next flies over the right face and sticks in the front
		// face's ledge
		Boss2D boss = bossTwo();
		overTheTop(true);
		moveTo("back", 3.5f, 0);
		boss.prepareShoot();
		run("frames 90");
		Assert.True(face("cube", "right").getTile(7, 4).GetComponent<BreakableBlock>().brokenTimer > 0);
		Assert.DoesNotContain(Particles.instance.drillBitParticles, b => b.activeSelf);
		boss.prepareShoot();
		run("frames 70");
		GameObject stuck = Particles.instance.drillBitParticles.Single(b => b.activeSelf);
		Assert.Same(face("cube", "front"), moving(stuck.transform).currentFace);
		Assert.True(stuck.GetComponent<DrillBit>().hitWallTimer > 0);
		Assert.Equal(21, stuck.GetComponent<SpriteRenderer>().sortingOrder);
		Vector3 at = stuck.transform.position;
		run("frames 10");
		Assert.Equal(at, stuck.transform.position);

		// the arm turns to the character: the bit it throws flies along the world's +x, which is
		// the character's -x, and pierces it on its left
		while(!Particles.instance.drillBitParticles.Any(b => b.activeSelf && b != stuck)) run("frames 1");
		GameObject bit = Particles.instance.drillBitParticles.First(b => b.activeSelf && b != stuck);
		while(bit.transform.position.x < character.transform.position.x - 0.5f) run("frames 1");
		EngineHost.contact(character.gameObject, bit, "Enter");
		Assert.True(character.deadTimer > 0);
		Assert.True(Particles.instance.thiefPiercedParticles[3].activeSelf);
		noException();
	}

	// Job 47

	[Fact]
	public void arModeStaysOffEvenWhenTheSavedChoiceSaysOn () {
		TestGame.start();
		PlayerPrefs.SetInt("AR enabled", 1);
		PlayerPrefs.Save();
		TestGame.start(true);
		run("frames 2", "mousedown 320 500", "mouseup 320 500", "frames 100", "tap \"play button\"", "frames 100");
		Assert.Equal("level_select", EngineHost.activeScene);
		Assert.False(GlobalSettings.AR_MODE);
		Assert.Equal(0, PlayerPrefs.GetInt("AR enabled"));
		Assert.False(named("AR levels button").activeSelf);
		Assert.False(named("normal levels button").activeSelf);
		run("tap \"AR levels button\"", "frames 100");
		Assert.False(GlobalSettings.AR_MODE);

		run("tap \"select button\"", "frames 150");
		Assert.Equal("game", EngineHost.activeScene);
		Assert.DoesNotContain("AR_", current.name);
		Assert.False(named("AR settings button").activeSelf);
		Assert.False(named("ar camera manager").activeSelf);
		Assert.False(Camera.main.GetComponent<UnityEngine.XR.iOS.UnityARVideo>().enabled);
		run("tap \"AR settings button\"", "frames 10");
		Assert.False(named("ar positioning menu").activeSelf);
		Assert.False(GameController.instance.isPaused());
		noException();
	}
}
