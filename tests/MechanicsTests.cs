// The level mechanics on the levels whose layouts place them, as typed into the
// player, and the rules they rest on.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test enters a named level with play, drives it with TestGame command lines, and reads the
/// result from scene objects, from printed lines such as "sound: ..." and from static state.
/// </summary>
public class MechanicsTests {

	// Starts the player with the level unlocked and current, and takes the menu path into it.
	static void play(string level) {
		// The first start lets GlobalSettings turn the level name into its index; the prefs are
		// written and saved before the second start, which then runs the menu path.
		TestGame.start();
		// First throws if no level has the name, so a misspelt level fails here rather than
		// entering some other level.
		int n = Enumerable.Range(0, GlobalSettings.getInstance().getTotalLevels()).First(i => GlobalSettings.getInstance().getLevelData(i).name == level);
		PlayerPrefs.SetInt("level number", n);
		PlayerPrefs.SetInt("lvl" + n, 1);
		PlayerPrefs.Save();
		TestGame.start(true);
		TestGame.run("frames 400", "tap \"play button\"", "frames 150", "tap \"select button\"");
		// Polls one frame at a time for at most 300 frames; if the scene never becomes "game" the
		// loop ends and the assert below fails instead of hanging.
		for(int i = 0; i < 300 && EngineHost.activeScene != "game"; i++) TestGame.run("frames 1");
		Assert.Equal(level, GameController.instance.level.name);
		// Until the gate lets it go, the character is hidden and frozen in place.
		for(int i = 0; i < 300 && !character.sr.enabled; i++) TestGame.run("frames 1");
	}

	static GameObject find(string name) { return EngineHost.find(name); }

	static Face face(string cube, string name) { return GameController.instance.level.getPolyhedron(cube).getFace(name); }

	/// <summary>
	/// Invariant formatting keeps a dot as the decimal separator in any culture, and only x and y
	/// are sent, so (1.5, -2, 7) becomes move "character" 1.5 -2.
	/// </summary>
	static void move(string name, Vector3 p) {
		TestGame.run(FormattableString.Invariant($"move \"{name}\" {p.x} {p.y}"));
	}

	/// <summary>
	/// Read through GameController.instance on each use, so it follows the character of whichever
	/// level play last entered.
	/// </summary>
	static Character character { get { return GameController.instance.character; } }

	[Fact]
	public void blockSlamsOntoTheFrontFaceOnItsTimerCrushingTheCharacterThenGoesBack () {
		play("cube slam_new");
		Polyhedron block = GameController.instance.level.getPolyhedron("cube (1)");
		// END_WAIT is where the block sits after its slam; polling up to 300 frames keeps the test
		// from depending on the exact length of the block's timer.
		for(int i = 0; i < 300 && block.phase != Polyhedron.PHASE.END_WAIT; i++) TestGame.run("frames 1");
		Assert.Equal(new Vector3(0, 0, -10), block.transform.localPosition);
		Assert.True(TestGame.saw("sound: shape impact"));
		Assert.True(character.hasBeenCrushed);
		Assert.Equal(face("cube", "front"), character.crushFace);

		// 120 frames on, the block is back 10 further out at z -20, waiting in START_WAIT, and the
		// crush has played the fail music.
		TestGame.run("frames 120");
		Assert.Equal(new Vector3(0, 0, -20), block.transform.localPosition);
		Assert.Equal(Polyhedron.PHASE.START_WAIT, block.phase);
		Assert.True(TestGame.saw("sound: music fail"));
		Assert.DoesNotContain(TestGame.printed, l => l.StartsWith("exception:"));
	}

	[Fact]
	public void buttonOnTheCrusherLevelPushesTheCubeItIsOnOnceAndOnTheCannonLevelSlidesTheSmallCubes () {
		play("crusher and breakable");
		Transform cube = GameController.instance.level.getPolyhedron("cube").transform;
		GameObject button = find("button");

		// After the 30 frames the cube has gone to z 10 and the button's collider is off; the
		// second contact below leaves the cube at z 10.
		TestGame.run("contact character button", "frames 30");
		Assert.True(TestGame.saw("sound: button"));
		Assert.Equal(new Vector3(0, 0, 10), cube.localPosition);
		Assert.False(button.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal("button press 3", button.GetComponentInChildren<SpriteRenderer>().sprite.name);

		TestGame.run("contact character button", "frames 30");
		Assert.Equal(new Vector3(0, 0, 10), cube.localPosition);

		// On "cannon_new" the live button, on "small cube (16)", slides the three small cubes 15 to
		// the right and re-arms the one on "small cube (17)", which started pressed and slides them
		// back.
		play("cannon_new");
		// The order puts the two button cubes at indices 0 and 2 with the middle cube between
		// them, so the x lists read in rising order: each cube moves 15, from 5, 10, 15 to 20, 25,
		// 30 and back.
		string[] cubes = { "small cube (16)", "small cube (9)", "small cube (17)" };
		Button first = face(cubes[0], "front").button, second = face(cubes[2], "front").button;
		// position1 marks which button is pressed; after each of the two presses below the two
		// flags have swapped.
		Assert.False(second.position1);
		TestGame.run("contact character \"2d small cube (16): front/button\"", "frames 40");
		Assert.Equal(new[] { 20f, 25f, 30f }, cubes.Select(c => GameController.instance.level.getPolyhedron(c).transform.position.x));
		Assert.Equal(new[] { false, true }, new[] { first.position1, second.position1 });
		TestGame.run("contact character \"2d small cube (17): front/button\"", "frames 40");
		Assert.Equal(new[] { 5f, 10f, 15f }, cubes.Select(c => GameController.instance.level.getPolyhedron(c).transform.position.x));
		Assert.Equal(new[] { true, false }, new[] { first.position1, second.position1 });
	}

	[Fact]
	public void pressureSwitchHoldsItsBlockOutWhileStoodOnAndBringsItBack () {
		play("crusher");
		Transform block = GameController.instance.level.getPolyhedron("cube (1)").transform;

		// Twenty Stay contacts six frames apart keep the character on the switch for 120 frames,
		// by which time the block is out at x 10.
		for(int i = 0; i < 20; i++) TestGame.run("contact character pressure_switch Stay", "frames 6");
		Assert.True(TestGame.saw("sound: button"));
		Assert.Equal("pressure switch 3", find("pressure_switch").GetComponentInChildren<SpriteRenderer>().sprite.name);
		Assert.Equal(new Vector3(10, 0, 0), block.localPosition);

		// After the last Stay contact the block is still out 60 frames later and back at x 20
		// within 160, with the switch sprite back at frame 0.
		TestGame.run("frames 60");
		Assert.Equal(new Vector3(10, 0, 0), block.localPosition);
		TestGame.run("frames 100");
		Assert.Equal(new Vector3(20, 0, 0), block.localPosition);
		Assert.Equal("pressure switch 0", find("pressure_switch").GetComponentInChildren<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void crushTestPairsTheBlockFaceWithTheFaceItClosesOnAndFreesThemWhenItLeaves () {
		play("crusher");
		LevelController level = GameController.instance.level;
		// No face is crushed at the start, so the pairs found below come from the block's move.
		Assert.DoesNotContain(level.faces, f => f.isCrushed);

		TestGame.run("contact character pressure_switch", "frames 60");
		// OrderBy on the parent names puts "cube" before "cube (1)", since a prefix sorts first,
		// so the pair reads the still cube's right face, then the block's left face.
		Assert.Equal(new[] { face("cube", "right"), face("cube (1)", "left") }, level.faces.Where(f => f.isCrushed).OrderBy(f => f.transform.parent.name));
		// Being paired as crushed does not kill the character here: deadTimer stays 0.
		Assert.Equal(0, character.deadTimer);

		Polyhedron block = level.getPolyhedron("cube (1)");
		// Wait for MOVE_BACK, then 8 frames: x under 15 means the block has gone back less than
		// half of the 10-unit travel between x 10 and x 20 seen in the pressure switch test, yet
		// both faces are already freed.
		for(int i = 0; i < 200 && block.phase != Polyhedron.PHASE.MOVE_BACK; i++) TestGame.run("frames 1");
		TestGame.run("frames 8");
		Assert.True(block.transform.localPosition.x < 15);
		Assert.DoesNotContain(level.faces, f => f.isCrushed);
	}

	[Fact]
	public void tntBoxBlowsUpTheFootOfTheTowerAndTheCubesAboveFall () {
		play("blow up tower");
		LevelController level = GameController.instance.level;
		// 150 frames after the handle contact the foot is deactivated and the two cubes above sit
		// stacked at x 20, at y 0 and y 10, with the character still alive.
		TestGame.run("contact character \"tnt handle\"", "frames 150");

		Assert.True(TestGame.saw("sound: explosion"));
		Assert.Equal(2f, find("tnt handle").transform.localPosition.y);
		Assert.False(level.getPolyhedron("cube (1)").gameObject.activeSelf);
		Assert.Equal(new Vector3(20, 0, 0), level.getPolyhedron("cube (2)").transform.localPosition);
		Assert.Equal(new Vector3(20, 10, 0), level.getPolyhedron("cube (3)").transform.localPosition);
		Assert.Equal(0, character.deadTimer);
	}

	[Fact]
	public void spinnerDocksTheCharacterAndItsSpinsLiftTheCubeThatSinksBackToItsFloor () {
		play("cannon travelling");
		Spinner spinner = find("spinner").GetComponent<Spinner>();
		Transform cube = GameController.instance.level.getPolyhedron("cube").transform;

		// Put on the spinner's position, the character docks within 2 frames; the 8 UpArrow
		// presses made while docked lift the cube above y 0.3.
		move("character", spinner.transform.position);
		TestGame.run("frames 2");
		Assert.Same(spinner, character.spinnerDockedIn);
		for(int i = 0; i < 8; i++) TestGame.run("press UpArrow");
		Assert.True(cube.position.y > 0.3f);

		// Up to 200 frames for dockTimer to run out and undock the character, which is then moved
		// 3 units left of the spinner before the cube gets 150 frames to sink.
		for(int i = 0; i < 200 && character.dockTimer > 0; i++) TestGame.run("frames 1");
		Assert.Null(character.spinnerDockedIn);
		move("character", spinner.transform.position - new Vector3(3, 0, 0));
		// The bound below lets the cube end up to 5/290, about 0.017, under y 0, but never above
		// it.
		TestGame.run("frames 150");
		// The spinner's drift comes after the cube's clamp in each step.
		Assert.InRange(cube.position.y, -5f / 290, 0f);
	}

	[Fact]
	public void cloudPlatformIsSolidOnlyUnderACharacterAboveIt () {
		play("platformer");
		GameObject cloud = find("cloud_platform");
		// top is 0.625 above the cloud's centre; at 0.6 over it the collider is on and the
		// character stands, at 0.37 over it the collider is off and the character is airborne.
		Vector3 top = cloud.transform.position + new Vector3(0, 0.625f, 0);

		move("character", top + new Vector3(0, 0.6f, 0));
		TestGame.run("frames 3");
		Assert.True(cloud.GetComponent<BoxCollider2D>().enabled);
		Assert.True(character.isGrounded());

		move("character", top + new Vector3(0, 0.37f, 0));
		TestGame.run("frames 3");
		Assert.False(cloud.GetComponent<BoxCollider2D>().enabled);
		Assert.False(character.isGrounded());
	}

	[Fact]
	public void flapDoorOpensOnlyFromAboveAndClosesBehindTheCharacter () {
		play("platformer");
		GameObject door = find("flap_door");

		// From 1.5 below, touching the trigger neither plays the flap sound nor turns off the
		// door's collider; from the door's own position the door opens and its sprite runs to
		// frame 9.
		move("character", door.transform.position - new Vector3(0, 1.5f, 0));
		TestGame.run("frames 2", "contact character \"flap door trigger\"", "frames 2");
		Assert.True(door.GetComponent<BoxCollider2D>().enabled);
		Assert.False(TestGame.saw("sound: flap door"));

		move("character", door.transform.position);
		TestGame.run("frames 2", "contact character \"flap door trigger\"", "frames 20");
		Assert.True(TestGame.saw("sound: flap door"));
		Assert.Equal("flap door 9", door.GetComponentInChildren<SpriteRenderer>().sprite.name);

		// Moving 3 units to the side and waiting 20 frames closes it: the close sound plays and
		// the sprite returns to frame 1.
		move("character", door.transform.position + new Vector3(3, 0, 0));
		TestGame.run("frames 20");
		Assert.True(TestGame.saw("sound: flap door close"));
		Assert.Equal("flap door 1", door.GetComponentInChildren<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void beltCarriesTheCharacterAndTheExitRidingIt () {
		play("spiky conveyor belt");
		ConveyorBelt belt = find("conveyor_belt").GetComponent<ConveyorBelt>();
		Transform exit = find("exit_on_conveyor").transform;

		// One Stay contact hands the belt to the character, whose x speed becomes the belt's 4.7
		// within 2 frames.
		TestGame.run("contact character conveyor_belt Stay", "frames 2");
		Assert.Same(belt, character.conveyorBelt);
		Assert.Equal(4.7f, character.body.velocity.x, 3);

		Vector3 start = exit.position;
		// Two Stay contacts one frame apart, then 50 frames: the exit keeps its height and moves
		// right by more than 4.7 * 50 / 60, about 3.92, which is 4.7 a second over 50/60 of a
		// second.
		TestGame.run("contact conveyor_belt exit_on_conveyor Stay", "frames 1", "contact conveyor_belt exit_on_conveyor Stay", "frames 50");
		Assert.Equal(start.y, exit.position.y);
		Assert.True(exit.position.x - start.x > 4.7f * 50 / 60);

		// An Exit contact clears the character's belt within 2 frames.
		TestGame.run("contact character conveyor_belt Exit", "frames 2");
		Assert.Null(character.conveyorBelt);

		// The belts of "conveyor 2" run 1.6 times faster.
		play("conveyor 2");
		// On this level the belt gives 4.7 * 1.6, that is 7.52.
		TestGame.run("contact character conveyor_belt Stay", "frames 2");
		Assert.Equal(4.7f * 1.6f, character.body.velocity.x, 3);
	}

	[Fact]
	public void tntCountsItsStepsFromThePressToWarningCameraBlastAndFall () {
		play("blow up tower");
		// One physics step a frame.
		Time.timeScale = 1;
		WarningSign sign = face("cube (1)", "front").warningSign;
		CameraController.CAMERA_LEVEL_SETTINGS camera = Camera.main.GetComponent<CameraController>().cameraLevelSettings;
		Polyhedron foot = GameController.instance.level.getPolyhedron("cube (1)"), above = GameController.instance.level.getPolyhedron("cube (2)");

		// With one step a frame the times add up from the handle press: warning at frame 39,
		// camera forced at 59, explosion at 89, foot gone at 94 and the cube above moving out at
		// 119; each check also shows that the frame before, it had not yet happened.
		TestGame.run("contact character \"tnt handle\"", "frames 38");
		Assert.False(sign.active);
		// A second contact with the handle right after the warning appears; the single "sound:
		// button" at the end shows it plays no second button sound.
		TestGame.run("frames 1", "contact character \"tnt handle\"");
		Assert.True(sign.active);
		TestGame.run("frames 19");
		Assert.False(camera.useForcedPosition);
		TestGame.run("frames 1");
		Assert.True(camera.useForcedPosition);
		TestGame.run("frames 29");
		Assert.False(TestGame.saw("sound: explosion"));
		TestGame.run("frames 1");
		Assert.True(TestGame.saw("sound: explosion"));
		TestGame.run("frames 4");
		Assert.True(foot.gameObject.activeSelf);
		TestGame.run("frames 1");
		Assert.False(foot.gameObject.activeSelf);
		TestGame.run("frames 24");
		Assert.Equal(Polyhedron.PHASE.NONE, above.phase);
		TestGame.run("frames 1");
		Assert.Equal(Polyhedron.PHASE.MOVE_OUT, above.phase);
		Assert.Single(TestGame.printed, "sound: button");
	}

	[Fact]
	public void onABeltWalkingAddsItsSpeedAndAJumpSlowsFasterThanOffIt () {
		play("spiky conveyor belt");
		// One physics step a frame.
		Time.timeScale = 1;
		// Walking adds the key speed to the belt's: 4.5 + 4.7 is 9.2 to the right, -4.5 + 4.7 is
		// 0.2 to the left, and with no key the belt's 4.7 alone.
		TestGame.run("contact character conveyor_belt Stay", "keydown RightArrow", "frames 2");
		Assert.Equal(4.5f + 4.7f, character.body.velocity.x, 3);
		TestGame.run("keyup RightArrow", "keydown LeftArrow", "frames 2");
		Assert.Equal(-4.5f + 4.7f, character.body.velocity.x, 3);
		TestGame.run("keyup LeftArrow", "frames 2");
		Assert.Equal(4.7f, character.body.velocity.x, 3);
		// Standing, the fall speed closes 6 % a step on 3.6 below the belt's.
		Assert.Equal(-3.6f * (1 - Mathf.Pow(0.94f, 6)), character.body.velocity.y, 3);

		// Read right after the press, the jump speed 15.5 is scaled by 0.89 on the belt, giving
		// 13.795, and by 0.94 sixty frames after leaving it, giving 14.57.
		TestGame.run("press UpArrow");
		Assert.Equal(15.5f * 0.89f, character.body.velocity.y, 3);
		TestGame.run("contact character conveyor_belt Exit", "frames 60", "press UpArrow");
		Assert.Equal(15.5f * 0.94f, character.body.velocity.y, 3);
	}

	/// <summary>
	/// Places the character at an offset from the block, lets it settle for 6 frames, then jumps
	/// and touches the block.
	/// </summary>
	static void headHit(string block, Vector3 from) {
		move("character", find(block).transform.position + from);
		TestGame.run("frames 6", "press UpArrow", "contact character " + block);
	}

	[Fact]
	public void breakableBlockCracksThreeTimesAndBreaksOnTheFourthHeadHit () {
		play("crusher and breakable");
		Time.timeScale = 1;
		GameObject block = find("breakable_block");
		SpriteRenderer sr = block.GetComponentInChildren<SpriteRenderer>();
		Vector3 under = new Vector3(0, -1.8f, 0);

		move("character", block.transform.position + under);
		// A touch without a jump leaves the sprite at frame 0; only a jumping hit cracks it.
		TestGame.run("frames 20", "contact character breakable_block");
		Assert.Equal("breakable block 0", sr.sprite.name);
		headHit("breakable_block", under);
		Assert.Equal("breakable block 1", sr.sprite.name);
		// After the hit the character moves down at 2, with no sideways speed.
		Assert.Equal(new Vector2(0, -2), character.body.velocity);
		// The dust flies along this hit's shake: down the face's gravity.
		GameObject dust = Particles.instance.breakableDustParticles.Single(p => p.activeSelf);
		Assert.Equal(new Vector3(0, -0.2f, 0), dust.GetComponent<MovingObject>().targetVelocity);
		// A jump and hit straight after the first, without the 6 settling frames of headHit,
		// leaves the crack at 1.
		TestGame.run("press UpArrow", "contact character breakable_block");
		Assert.Equal("breakable block 1", sr.sprite.name);

		// Of these three hits, from under, from 1.5 to the side and from 1.8 above, the crack
		// moves on just once, to frame 2.
		headHit("breakable_block", under);
		headHit("breakable_block", under + new Vector3(1.5f, 0, 0));
		headHit("breakable_block", new Vector3(0, 1.8f, 0));
		Assert.Equal("breakable block 2", sr.sprite.name);
		headHit("breakable_block", under);
		Assert.Equal("breakable block 3", sr.sprite.name);
		// At crack 3 the block is still solid; the next hit breaks it.
		Assert.True(block.GetComponent<BoxCollider2D>().enabled);

		headHit("breakable_block", under);
		Assert.True(TestGame.saw("sound: breakable destroy"));
		Assert.False(sr.enabled);
		Assert.False(block.GetComponent<BoxCollider2D>().enabled);
		// The break shows five debris particles and hides the sprite and collider; the block
		// object itself goes inactive within 50 frames.
		Assert.Equal(5, Particles.instance.breakableDebrisParticles.Count(p => p.activeSelf));
		TestGame.run("frames 50");
		Assert.False(block.activeSelf);
	}

	// Only on "gravity switch", and once all its blocks are broken: the first, when it is gone,
	// leaves the name to the second.
	[Fact]
	public void breakingEveryBlockOnGravitySwitchReportsTheAchievementOnce () {
		play("gravity switch");
		// The expected line is built from the Achievements name table, so it follows that table's
		// text.
		string line = "achievement: " + Achievements.achievements[(int)Achievements.ACHIEVEMENTS.break_all_breakables];
		for(int i = 0; i < 4; i++) headHit("breakable_block", new Vector3(0, -1.8f, 0));
		TestGame.run("frames 50");
		Assert.False(TestGame.sawStart("achievement:"));
		for(int i = 0; i < 4; i++) headHit("breakable_block", new Vector3(0, -1.8f, 0));
		TestGame.run("frames 50");
		// Equal on the filtered lines checks both that the line appears and that no other
		// achievement line, and no second copy, was printed.
		Assert.Equal(new[] { line }, TestGame.printed.Where(l => l.StartsWith("achievement:")));
	}

	[Fact]
	public void starBlockHoldsJumpsWhileItShakesAndFreesTheStarOnItsFourthHit () {
		play("crusher and breakable");
		GameObject star = find("star");
		// The block holds a reference to the level's star object.
		Assert.Same(star.GetComponent<Star>(), find("breakable_block_with_star").GetComponent<BreakableBlock>().star);

		// One hit turns jumping off; 15 frames later it is on again.
		headHit("breakable_block_with_star", new Vector3(0, -1.8f, 0));
		Assert.True(character.GetComponent<PlayerControls>().disableJump);
		TestGame.run("frames 15");
		Assert.False(character.GetComponent<PlayerControls>().disableJump);
		// With the first hit that makes four, and the star's glow shows it is free.
		for(int i = 0; i < 3; i++) headHit("breakable_block_with_star", new Vector3(0, -1.8f, 0));
		Assert.True(star.GetComponent<Collectible>().glowSr.enabled);

		// After 60 frames a contact collects the star: its sound plays and the UI star appears.
		TestGame.run("frames 60", "contact character star", "frames 30");
		Assert.True(TestGame.saw("sound: star collect"));
		Assert.True(GameController.instance.UI_star.gameObject.activeSelf);
	}
}
