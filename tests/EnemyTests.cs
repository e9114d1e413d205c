// The enemies and traps, each on a level whose layout places it, as typed into
// the player; then the rules they rest on.
using System;
using UnityEngine;
using Xunit;

public class EnemyTests {

	// Starts the game scene on a level, as select does, and runs some frames (about 100 let the
	// gate free the character).
	static void play(string level, int frames) {
		TestGame.start();
		GlobalSettings settings = GlobalSettings.getInstance();
		settings.setCurrentLevel(Array.FindIndex(settings.level_data, d => d.name == level));
		EngineHost.loadScene("game");
		TestGame.run("frames " + frames);
		Assert.Equal(level, GameController.instance.level.name);
	}

	static Character character { get { return GameController.instance.character; } }

	static GameObject find(string name) { return EngineHost.find(name); }

	static Vector3 at(string name) { return find(name).transform.position; }

	static Face face(string name) { return GameController.instance.level.getPolyhedron("cube").getFace(name); }

	// The physics engine moving the character to an offset from an object.
	static void moveNear(string name, float dx, float dy) {
		Vector3 p = at(name);
		TestGame.run(FormattableString.Invariant($"move character {p.x + dx} {p.y + dy}"));
	}

	static void noException() { Assert.DoesNotContain(TestGame.printed, l => l.StartsWith("exception:")); }

	[Fact]
	public void walkerHitFromBelowInAJumpDiesAndDropsItsStarElseKills () {
		play("flying enemies_new", 100);
		Vector3 start = at("walker_enemy_with_star");
		TestGame.run("frames 10");
		Assert.NotEqual(start.x, at("walker_enemy_with_star").x);

		TestGame.run("press UpArrow");
		moveNear("walker_enemy_with_star", 0, -1);
		TestGame.run("contact character walker_enemy_with_star", "frames 2");
		Assert.False(find("walker_enemy_with_star").activeSelf);
		Assert.Equal(0, character.deadTimer);
		Assert.True((at("star(Clone)") - start).magnitude < 1);
		Assert.True(TestGame.saw("sound: enemy hit"));

		// Once the five steps after a kill are over, a touch from the side kills the character.
		TestGame.run("frames 6");
		moveNear("walker_enemy", -1, 0);
		TestGame.run("contact character walker_enemy", "frames 1");
		Assert.True(character.deadTimer > 0);
		Assert.True(find("walker_enemy").activeSelf);
		noException();
	}

	[Fact]
	public void flyerTurnsAtAWallAndAnEnemyCloneHitFromBelowKillsItsEnemy () {
		play("flying enemies_new", 100);
		// It set off right, met the wall and now flies back.
		Assert.True(find("flying_enemy").GetComponent<MovingObject>().velocity.x < 0);

		// The walker went round the edge onto the right face; its clone shows on the front.
		MovingObject walker = find("walker_enemy").GetComponent<MovingObject>();
		Assert.Equal(face("right"), walker.currentFace);
		CloneObject clone = walker.cloneObjects[face("front")];
		Assert.True(clone.isEnabled() && clone.GetComponent<BoxCollider2D>().enabled);

		TestGame.run("press UpArrow");
		moveNear("walker_enemy clone", 0, -1);
		EngineHost.contact(character.gameObject, clone.gameObject, "Enter");
		TestGame.run("frames 2");
		Assert.True(TestGame.saw("log: clone died"));
		Assert.False(walker.gameObject.activeSelf);
		Assert.Equal(0, character.deadTimer);
		noException();
	}

	[Fact]
	public void cannonFiresABulletThatBurnsTheCharacterAndBurstsOnAWall () {
		play("telemachus", 130);
		Assert.True(TestGame.saw("sound: fire cannon"));
		GameObject bullet = find("fire bullet(Clone)");
		Assert.True(bullet.GetComponent<MovingObject>().velocity.x < 0);
		Assert.True(bullet.transform.position.x < at("cannon").x);

		TestGame.run("contact character \"fire bullet(Clone)\"", "frames 1");
		Assert.True(character.deadTimer > 0);
		Assert.Equal(1, PlayerPrefs.GetInt("charred"));
		Assert.True(find("little flame(Clone)").activeSelf);
		noException();

		TestGame.run("frames 55");
		Assert.True(TestGame.saw("sound: fire hit"));
		Assert.True(bullet == null);
	}

	[Fact]
	public void launchCannonTakesTheCharacterOnItsTopAndShootsItOntoAnotherFace () {
		play("pyramid cruchers", 100);
		moveNear("launch_cannon", 0, 1.2f);
		TestGame.run("frames 185");
		Assert.True(TestGame.saw("sound: cannon enter") && TestGame.saw("sound: cannon"));
		Assert.True(character.hasBeenLaunchedByCannon);
		Assert.False(character.sr.enabled);
		Assert.Equal(new Vector3(0, 17, -41), character.launchedCharacter3D.GetComponent<Rigidbody>().velocity);

		GameObject wall = face("back").transform.Find("quarter quad(Clone)").gameObject;
		EngineHost.contact(character.launchedCharacter3D, wall, "Enter");
		TestGame.run("frames 2");
		Assert.Equal(face("back"), GameController.instance.characterMovingObject.currentFace);
		Assert.True(character.sr.enabled);
		Assert.False(character.hasBeenLaunchedByCannon);
		Assert.True(TestGame.saw("sound: face plant"));

		// The cannon of "cannon_new" shoots flatter and shorter.
		play("cannon_new", 100);
		moveNear("launch_cannon", 0, 1.2f);
		TestGame.run("frames 185");
		Assert.True(character.hasBeenLaunchedByCannon);
		Assert.Equal(new Vector3(0, 10, -38), character.launchedCharacter3D.GetComponent<Rigidbody>().velocity);
		noException();
	}

	[Fact]
	public void bladeRunsItsPathToTheEndAndBackAndSlices () {
		play("spike course", 2);
		GameObject blade = find("rotating_blade(Clone)");
		float top = blade.transform.position.y, bottom = top;
		for(int i = 0; i < 100; i++) {
			TestGame.run("frames 1");
			bottom = Math.Min(bottom, blade.transform.position.y);
			Assert.Equal(at("blade_path").x, blade.transform.position.x, 3);
		}
		// Four path tiles down from the middle of the first, then back up.
		Assert.Equal(top - 4.375f, bottom, 1);
		Assert.True(blade.transform.position.y > bottom + 0.1f);

		TestGame.run("contact character \"rotating_blade(Clone)\"", "frames 1");
		Assert.Equal(1, PlayerPrefs.GetInt("sliced"));
		noException();
	}

	[Fact]
	public void spikeTrapBurstsOutSomeStepsAfterTheCharacterStepsOnIt () {
		play("spike course", 2);
		BoxCollider2D spikes = find("spikes").GetComponent<BoxCollider2D>();
		TestGame.run("contact character spike_trap_3d", "frames 30");
		Assert.False(spikes.enabled);
		Assert.False(TestGame.saw("sound: spike 3d"));

		TestGame.run("frames 8");
		Assert.True(spikes.enabled && find("3D spike").activeSelf);
		Assert.True(TestGame.saw("sound: spike 3d"));
		TestGame.run("contact character spikes", "frames 1");
		Assert.True(character.hasDiedOn3DSpikes);
		noException();
	}

	[Fact]
	public void movingMineGoesToAndFroBetweenWallsAndKills () {
		play("spike course", 2);
		GameObject mine = find("moving_mine");
		float right = mine.transform.position.x;
		for(int i = 0; i < 80; i++) {
			TestGame.run("frames 1");
			right = Math.Max(right, mine.transform.position.x);
		}
		// Off the wall on its left first, it turned just short of the wall to its right.
		float wall = face("front").getTile(7, 1).transform.position.x - 0.625f;
		Assert.InRange(right, wall - 0.7f, wall - 0.55f);
		Assert.True(mine.GetComponent<MovingObject>().velocity.x < 0);

		TestGame.run("contact character moving_mine", "frames 1");
		Assert.True(character.deadTimer > 0);

		// Turned half round, a mine heads right first, and turns short of that wall too.
		play("spike course", 2);
		GameObject turned = face("front").createObject("moving_mine", 5, 1, 16, 16, 180);
		float high = turned.transform.position.x;
		for(int i = 0; i < 20; i++) {
			TestGame.run("frames 1");
			high = Math.Max(high, turned.transform.position.x);
		}
		Assert.InRange(high, wall - 0.7f, wall - 0.55f);
		noException();
	}

	[Fact]
	public void drillTrapShootsAtTheCharacterInLineAndItsBitSticksInTheWall () {
		play("arrows", 100);
		moveNear("drill_trap", -5, 0);
		TestGame.run("frames 8");
		GameObject bit = find("drill bit(Clone)");
		Assert.True(bit.activeSelf);
		moveNear("drill_trap", -5, -2.5f);
		TestGame.run("frames 10");
		// Backed out of the wall at the face's left side, it rests on its surface.
		Assert.True(bit.GetComponent<DrillBit>().hitWallTimer > 0);
		Assert.Equal(face("front").getTile(0, 4).transform.position.x + 0.625f + 0.3f, bit.transform.position.x, 1);
		Assert.True(TestGame.saw("sound: drill hit"));
		EngineHost.contact(character.gameObject, bit, "Enter");
		Assert.Equal(0, character.deadTimer);

		// Rearmed, it shoots again; the bit pierces the character.
		TestGame.run("frames 70");
		moveNear("drill_trap", -3, 0);
		TestGame.run("frames 8");
		GameObject second = find("drill bit(Clone)");
		Assert.NotSame(bit, second);
		EngineHost.contact(character.gameObject, second, "Enter");
		Assert.True(character.deadTimer > 0);
		Assert.Equal(1, PlayerPrefs.GetInt("pierced"));
		Assert.False(second.activeSelf);
		noException();
	}

	[Fact]
	public void gridBlockAlignsAJumpAndSceneryTurns () {
		play("rotating tower", 100);
		// The tower beside the cube has begun its quarter turn; the explosives sit on the 3D face.
		Assert.True(GameController.instance.level.getPolyhedron("tower").transform.eulerAngles.y > 1);
		Assert.Equal(-0.58f, find("explosives").transform.localPosition.z, 3);
		Assert.Same(face("front").transform, find("explosives").transform.parent);
		Assert.NotNull(find("0tile_029(Clone)"));

		// A jump into the block's left corner is pulled one tile left of it.
		TestGame.run("press UpArrow");
		moveNear("grid_block", -0.8f, -1.2f);
		TestGame.run("contact character grid_block", "frames 10");
		Assert.InRange(character.transform.position.x, at("grid_block").x - 1.3f, at("grid_block").x - 1.1f);

		// The sign on the top face turns with the screen when the character goes round the edge.
		Assert.Equal(0, find("arrow_sign").transform.localEulerAngles.z, 1);
		TestGame.run("move character -189.8 201.9", "frames 3");
		Assert.Equal(face("right"), GameController.instance.characterMovingObject.currentFace);
		Assert.Equal(90, find("arrow_sign").transform.localEulerAngles.z, 1);
		noException();
	}

	[Fact]
	public void pinkTilesTakeTheTutorialTintAndTheTutorialCharacterWalksUpAndBack () {
		play("gravity switch", 2);
		// The layout lays the pink wall and the figure on the face where the character starts.
		Face left = face("left");
		GameObject walker = find("tutorial_character");
		Assert.Equal(3, GameController.instance.tutorial.pinkTiles.Count);

		// Up for 80 steps, then as far back down, facing the other way.
		float low = walker.transform.position.y, high = low;
		bool turned = false;
		for(int i = 0; i < 160; i++) {
			TestGame.run("frames 1");
			low = Math.Min(low, walker.transform.position.y);
			high = Math.Max(high, walker.transform.position.y);
			turned |= walker.transform.localScale.x == 1;
		}
		Assert.Equal(2.4f, high - low, 1);
		Assert.True(turned);

		// The character is on their face: the tint has faded in.
		Material pink = left.getTile(0, 2).GetComponent<SpriteRenderer>().material;
		Assert.Equal(1, pink.GetFloat("_Intensity"), 3);

		// Through the hole in the front floor onto the bottom face and over its right edge: on
		// small cube (11)'s left face gravity is turned sideways, which ends the hint for good.
		Face front = face("front"), bottom = face("bottom");
		Face small = GameController.instance.level.getPolyhedron("small cube (11)").getFace("left");
		TestGame.moveOnFace(left, 5.2f, -3.125f);
		TestGame.moveOnFace(front, 4.375f, -5.2f);
		TestGame.moveOnFace(bottom, 4.375f, 3.125f);
		TestGame.moveOnFace(bottom, 5.2f, 3.125f);
		Assert.Same(small, GameController.instance.characterMovingObject.currentFace);
		Assert.Equal(0, Physics.gravity.y, 3);
		TestGame.moveOnFace(small, 3.125f, 5.2f);
		TestGame.moveOnFace(bottom, 4.375f, 5.2f);
		TestGame.moveOnFace(front, -5.2f, -3.125f);
		TestGame.run("frames 30");
		Assert.Same(left, GameController.instance.characterMovingObject.currentFace);
		Assert.Equal(0, pink.GetFloat("_Intensity"), 3);
		noException();
	}

	// The character meets an enemy that stands above it by a rise, at a jump step.
	static void meet(string enemy, float rise, int jumpStep) {
		character.jumpTimer = jumpStep;
		moveNear(enemy, 0, -rise);
		TestGame.run("contact character " + enemy);
	}

	// An enemy dies when the character rises into it: the enemy more than 0.1 above it in its
	// frame, at jump steps 1 to 39; for five steps after a kill, any enemy met dies too. Any
	// other meeting kills the character, falling onto the enemy too.
	[Fact]
	public void enemiesDieOnlyWhenMetFromBelowInTheJumpWindow () {
		play("flying enemies_new", 2);
		meet("flying_enemy", 1, 39);
		Assert.Equal(0, character.deadTimer);
		meet("walker_enemy_with_star", 0, 0);
		TestGame.run("frames 1");
		Assert.False(find("flying_enemy").activeSelf || find("walker_enemy_with_star").activeSelf);
		Assert.Equal(0, character.deadTimer);

		TestGame.run("frames 5");
		meet("walker_enemy", 1, 40);
		Assert.True(character.deadTimer > 0);
		Assert.True(find("walker_enemy").activeSelf);

		play("flying enemies_new", 2);
		meet("flying_enemy_with_star", 0.05f, 20);
		Assert.True(character.deadTimer > 0);
		play("flying enemies_new", 2);
		meet("walker_enemy", -1, 20);
		Assert.True(character.deadTimer > 0);
		Assert.True(find("walker_enemy").activeSelf);
	}

	// The chess board's cannon turns at most 6 degrees a step to aim at the character on its
	// face, and then fires of itself.
	[Fact]
	public void customCannonTurnsToTheCharacterOnItsFaceAndFires () {
		play("telemachus", 2);
		GameController.instance.level.gameObject.AddComponent<ChessBoardLevel>().enemyCubes = new[] { GameController.instance.level.getPolyhedron("cube") };
		// Four tiles right of the character and four up: it aims at 45 degrees.
		GameObject cannon = face("front").createObject("cannon_custom_rotation", 6, 2);
		TestGame.run("frames 2");
		float first = cannon.transform.eulerAngles.z;
		Assert.InRange(first, 5.9f, 12.1f);
		TestGame.run("frames 10");
		Assert.Equal(45, cannon.transform.eulerAngles.z, 1);
		TestGame.run("frames 40");
		// The bullet flies the way the cannon aims, down and left at the character.
		Vector3 velocity = find("fire bullet(Clone)").GetComponent<MovingObject>().velocity;
		Assert.Equal(-0.127f, velocity.x, 3);
		Assert.Equal(-0.127f, velocity.y, 3);
		noException();
	}
}
