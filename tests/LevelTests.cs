// The levels whose prefab holds several polyhedrons and a level component: each
// test plays the level as the player builds it, loading the game scene through the player's
// builders and running frames.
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

	// A new run of the player, with the level as the current level.
	static void level(string name) {
		TestGame.start();
		GlobalSettings settings = GlobalSettings.getInstance();
		settings.setCurrentLevel(Array.FindIndex(settings.level_data, d => d.name == name));
	}

	// Loads the game scene, entering the level as level select does or, with restart, as the
	// restart after a death does.
	static void play(bool restart = false) {
		GlobalSettings.hasExitedLastLevel = !restart;
		EngineHost.loadScene("game");
	}

	static Face face(string cube, string name) { return current.transform.Find(cube).Find(name).GetComponent<Face>(); }

	static GameObject named(string name) { return EngineHost.find(name); }

	static LevelController current { get { return GameController.instance.level; } }

	static Character character { get { return GameController.instance.character; } }

	static void run(params string[] commands) { TestGame.run(commands); }

	static Face characterFace { get { return GameController.instance.characterMovingObject.currentFace; } }

	// The physics engine moving the character to a point.
	static void moveCharacter(Vector3 p) { run(FormattableString.Invariant($"move character {p.x} {p.y}")); }

	static void moveOnFace(Face f, float x, float y, int frames = 2) { TestGame.moveOnFace(f, x, y, frames); }

	static void noException() {
		Assert.Equal("", string.Join("\n", TestGame.printed.Where(l => l.StartsWith("exception:"))));
	}

	static void near(Vector3 expected, Vector3 actual) {
		Assert.True((expected - actual).magnitude < 0.01f, expected + " expected, " + actual + " found");
	}

	// The chess board

	[Fact]
	public void chessBoardCubeRollsOntoTheCharacterItsCannonsFireAndTheExitEndsTheLevel () {
		level("chess board");
		play();
		run("frames 30");
		// the cannons on the rolling cube's front and back turn to the faces below them
		Assert.Equal(new[] { 90f, 90f }, EngineHost.findInScene<CannonCustomRotation>().Select(c => Mathf.Round(c.transform.localEulerAngles.z)));

		// from the back right corner it rolls down the right column, over the front edge and
		// along the board's front side onto the character's square, firing on its way
		run("frames 1070");
		near(new Vector3(0, 0, -5), current.getPolyhedron("rolling cube").transform.position);
		Assert.True(character.hasBeenCrushed);
		Assert.True(TestGame.saw("sound: fire cannon") && TestGame.saw("sound: fire hit"));

		// the level starts again; six shards open the exit, which leads back to level select
		run("frames 240");
		Assert.Equal(2, TestGame.printed.Count(l => l == "scene: game"));
		for(int i = 0; i < 6; i++) run("contact character shard_gem", "frames 40");
		run("contact character exit", "frames 250");
		Assert.Equal("level_select", EngineHost.activeScene);
		Assert.Equal(2, GlobalSettings.getInstance().getLevelUnlocked(11));
		noException();
	}

	[Fact]
	public void chessBoardFillCountsStepsRoundTheBoardAndEachCubeTakesTheLowestNeighbour () {
		// chess board 2: cells (1..5, 1..5) on top, the ring of side faces round them; the
		// rolling cubes stand on (5, 5) and (1, 3), the character on (3, 0), the front of the
		// first row's middle cube
		level("chess board 2");
		play();
		run("frames 2");
		ChessBoardLevel board = current.GetComponent<ChessBoardLevel>();
		RollingCubeEnemy first = board.enemyCubes[0].GetComponent<RollingCubeEnemy>(), second = board.enemyCubes[1].GetComponent<RollingCubeEnemy>();

		// from the character's square: up its side and over the top; the squares under the
		// cubes count, the corners have no face
		board.floodFill(3, 0);
		var cells = new[] { (3, 0), (2, 0), (3, 1), (0, 1), (1, 3), (5, 5), (6, 5), (0, 0), (6, 6) };
		Assert.Equal(new[] { 0, 1, 1, 4, 5, 7, 8, 1000, 1000 }, cells.Select(c => board.getPathValue(c.Item1, c.Item2)));

		// the character on (5, 3): the first cube goes down, the second right along its row
		GameController.instance.characterMovingObject.currentFace = face("small cube (14)", "top");
		Assert.True(first.findNextStep() && second.findNextStep());
		Assert.Equal(new[] { RollingCubeEnemy.DIRECTION.DOWN, RollingCubeEnemy.DIRECTION.RIGHT }, new[] { first.direction, second.direction });
		// with the character dead the cubes head for (1, 1): the first one's down and left tie,
		// down comes first
		character.die();
		Assert.True(first.findNextStep());
		Assert.Equal(RollingCubeEnemy.DIRECTION.DOWN, first.direction);
		// a character off the board, on a rolling cube, gives no step
		GameController.instance.characterMovingObject.currentFace = board.enemyCubes[0].faces[0];
		Assert.False(first.findNextStep());
		noException();
	}

	// The slide puzzle and the drop tower

	// The player's slide puzzle: "cube" at the origin, "cube (2)" behind it and "cube (3)" beside
	// that, the fourth cell of the square empty.
	static void slidePuzzle() {
		level("slide puzzle");
		play();
		run("frames 100");
	}

	static Button button(string cube, string side) { return face(cube, side).button; }

	// Docks the character in the tower's spinner and spins until the platform stops and lets it go.
	static void spinPlatform() {
		moveOnFace(face("cube", "front"), 0.625f, -0.625f);
		for(int i = 0; i < 200 && character.spinnerDockedIn != null; i++) run("press UpArrow");
	}

	[Fact]
	public void slidePuzzleButtonsSlideCubesIntoTheGapAndTheDropTowerRisesAsItsButtonsClearItsRows () {
		// the left button of "cube" slides it into the empty cell: the front of "cube (3)" is crushed
		// and the front of "cube (2)", crushed till then, comes round the corner from the left of
		// "cube"; the buttons up are those that can push next
		slidePuzzle();
		Button[] buttons = { button("cube", "left"), button("cube", "right"), button("cube (2)", "back"), button("cube (2)", "front") };
		Assert.True(face("cube (2)", "front").isCrushed);
		moveOnFace(face("cube", "front"), -5.2f, -3.1f);
		Assert.Same(face("cube", "left"), characterFace);
		run("contact character \"2d cube: left/button\"", "frames 40");
		near(new Vector3(10, 0, 0), current.getPolyhedron("cube").transform.position);
		Assert.True(TestGame.saw("sound: button"));
		Assert.Equal(new[] { false, true, true, false }, buttons.Select(b => b.position1));
		Assert.True(face("cube (3)", "front").isCrushed);
		moveOnFace(face("cube", "left"), -5.2f, -3.1f);
		Assert.Same(face("cube (2)", "front"), characterFace);

		// the second push opens the left of "cube (3)", where the exit stands
		moveOnFace(face("cube (2)", "front"), -5.2f, -3.1f);
		moveOnFace(face("cube (2)", "left"), -5.2f, -3.1f);
		run("contact character \"2d cube (2): back/button\"", "frames 40");
		near(new Vector3(0, 0, 0), current.getPolyhedron("cube (2)").transform.position);
		moveOnFace(face("cube (2)", "back"), -5.2f, -3.1f);
		Assert.Same(face("cube (3)", "left"), characterFace);
		Assert.Same(characterFace, current.exit.GetComponent<MovingObject>().currentFace);
		noException();

		// the drop tower: the spinner raises the platform under row 1, where it meets ledge 1; its
		// button moves row 1 aside, ledge 2's moves row 2, and the platform rises to 30, to ledge 3
		level("tube2");
		play();
		run("frames 100");
		DropTowerLevel tower = current.GetComponent<DropTowerLevel>();
		Transform platform = tower.movingCubes[0].transform;
		for(int row = 1; row <= 3; row++) {
			spinPlatform();
			Assert.Equal(10f * row, platform.position.y, 3);
			moveOnFace(face("cube", "front"), -2.7f, -0.6f);
			Assert.Same(face("ledge " + row, "front"), characterFace);
			if(row < 3) {
				run("contact character \"2d ledge " + row + ": front/button\"", "frames 40");
				moveOnFace(face("ledge " + row, "front"), 2.7f, -0.6f);
			}
		}
		Assert.Equal(new[] { 5f, 5f }, new[] { tower.blockingCubeRow1[0], tower.blockingCubeRow2[0] }.Select(p => p.transform.position.x));
		Assert.Same(characterFace, current.exit.GetComponent<MovingObject>().currentFace);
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

		// the back and front of "cube (2)" would push it along its line with "cube"; the right of
		// "cube" would leave it in no row or column with another; the left keeps every block in one
		SlidePuzzleLevel puzzle = current.GetComponent<SlidePuzzleLevel>();
		Assert.Equal(new[] { true, false, false, false }, new[] { button("cube", "left"), button("cube", "right"), button("cube (2)", "back"), button("cube (2)", "front") }.Select(puzzle.buttonCanPushCube));
		noException();
	}

	// Boss 1

	[Fact]
	public void bossOneShootsTheCharacterThenTheLuredTargetAndLooksForTheCharacterAtTheExit () {
		level("boss 1");
		play();

		// the intro: the boss comes down to its place and gives the controls back; its first bit
		// goes for the character
		run("frames 230");
		Assert.True((named("boss 3d").transform.position - new Vector3(0, 3, -15)).magnitude < 0.5f);
		Assert.False(character.GetComponent<PlayerControls>().disableControls);
		run("frames 110");
		Assert.True(character.deadTimer > 0);
		Assert.Equal(1, PlayerPrefs.GetInt("pierced"));

		// after the restart, the character stands on the front face's target and steps away: the
		// next bit is thrown at the target, and the cubes rise beside the cube
		for(int i = 0; i < 300 && (character.deadTimer > 0 || !character.sr.enabled); i++) run("frames 1");
		DrillTarget target = named("drill_target").GetComponent<DrillTarget>();
		moveCharacter(target.transform.position);
		run("contact character drill_target Stay", "frames 1", "contact character drill_target Stay", "frames 1");
		moveCharacter(target.transform.position - new Vector3(2.5f, 0, 0));
		run("frames 100");
		Assert.True(target.activated);
		Assert.True(TestGame.saw("sound: drill target activate"));
		run("frames 160");
		Assert.Equal(0, character.deadTimer);
		near(new Vector3(10, 0, 0), current.getPolyhedron("cube (4)").transform.position);

		// the risen cube's front carries on from the cube's; six shards, and through the exit the
		// boss comes to look for the character there
		moveOnFace(face("cube", "front"), 5.2f, -3.125f);
		Assert.Same(face("cube (4)", "front"), characterFace);
		for(int i = 0; i < 6; i++) run("contact character shard_gem", "frames 40");
		Transform boss = named("boss 3d").transform;
		Vector3 lookout = current.exit.getPosition3D() + new Vector3(0, 0, -8);
		float far = (boss.position - lookout).magnitude;
		run("contact character exit", "frames 200");
		Assert.True((boss.position - lookout).magnitude < far / 2);
		run("frames 300");
		Assert.Equal("level_select", EngineHost.activeScene);
		Assert.Equal(2, GlobalSettings.getInstance().getLevelUnlocked(13));
		noException();
	}

	// Boss 2

	// The boss 2 level as the player builds it, entered as after a death (no intro): the floor
	// slides in, then the boss lands on the back face.
	static Boss2D bossTwo() {
		level("boss 2");
		play(true);
		run("frames 230");
		return named("boss 2d").GetComponent<Boss2D>();
	}

	// The character moved to a point of a face of the cube, then one frame.
	static void moveTo(string side, float x, float y) { moveOnFace(face("cube", side), x, y, 1); }

	// Over the top face, which the layouts close to the boss: from the front face's floor to the
	// back face's ceiling, where the character stands the other way up, or back.
	static void overTheTop(bool toBack) {
		moveTo(toBack ? "front" : "back", toBack ? -4.375f : 4.375f, 5.2f);
		moveTo("top", -4.375f, toBack ? 5.2f : -5.2f);
		moveTo(toBack ? "back" : "front", toBack ? 1.875f : 0.625f, toBack ? 3.125f : -3.125f);
	}

	// A jump that meets the canopy 2.7 over the boss's centre, on the character's up.
	static void jumpIntoCanopy(Boss2D boss) {
		run("press UpArrow");
		moveCharacter(boss.transform.position - character.transform.up * 2.7f);
		run("contact character \"boss 2d\"");
	}

	// Out of the landing's blast: the corner of the character's floor, under the way over the top.
	static void intoTheCorner() {
		int side = Math.Sign(character.transform.localPosition.y);
		moveOnFace(characterFace, 4.375f * side, 3.125f * side, 1);
	}

	static MovingObject moving(Component c) { return c.GetComponent<MovingObject>(); }

	// Whether the warning signs of the back, left, right and top faces show their sprite.
	static bool[] warningSignsShown() {
		return new[] { "back", "left", "right", "top" }.Select(side => face("cube", side).warningSign.GetComponent<SpriteRenderer>().enabled).ToArray();
	}

	[Fact]
	public void bossTwoMovesTheFloorLandsAndLosesItsGlassUpToTheEnding () {
		// while the floor slides in, every face but the safe front, where the character stands,
		// shows its warning sign; the signs go when the boss charges
		level("boss 2");
		play(true);
		run("frames 100");
		Assert.Equal(new[] { true, true, true, true }, warningSignsShown());
		run("frames 130");
		Assert.Equal(new[] { false, false, false, false }, warningSignsShown());
		Boss2D boss = named("boss 2d").GetComponent<Boss2D>();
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
			Assert.Same(characterFace, moving(boss).currentFace);
			overTheTop(hit == 2);
			run("frames 360");
			Assert.Same(characterFace, moving(boss).currentFace);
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

	// The AR levels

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
