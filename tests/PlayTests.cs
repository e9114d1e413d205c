// Playing a level and the editor, typed into the player, and the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts the player afresh and checks the rules of play, of the editor and of face
/// geometry on the level that play enters.
/// </summary>
public class PlayTests : IDisposable {

	// No script's callback throws on any of these paths.
	public void Dispose () {
		// xUnit calls Dispose after each test on its own instance, so an exception line printed at
		// any point fails the test that caused it even when all its asserts passed.
		Assert.DoesNotContain(TestGame.printed, l => l.StartsWith("exception:"));
	}

	// Starts the player and enters the first level as level select leaves it (StartTests takes the
	// whole way there), then lets the gate release the character.
	static void play(int frames = 100) {
		TestGame.start();
		GlobalSettings.hasExitedLastLevel = true;
		EditorController.editorMode = false;
		EngineHost.loadScene("game");
		// Callers pass 1 or 2 frames to look at the level before the gate lets the character go;
		// by the default 100 the character is shown.
		TestGame.run("frames " + frames);
	}

	static Character character { get { return GameController.instance.character; } }

	static Face face(string name, string cube = "cube") { return GameController.instance.level.getPolyhedron(cube).getFace(name); }

	static void near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.02f, expected + " != " + actual); }

	// Lets frames run until a scene has loaded (as many times as asked) and started.
	static void loaded(string scene, int times = 1) {
		// printed keeps every line since start, so a reload waits for the second or third "scene:
		// " line rather than the first; the loop gives up after 400 frames and the assert below
		// fails.
		for(int i = 0; i < 400 && TestGame.printed.Count(l => l == "scene: " + scene) < times; i++) TestGame.run("frames 1");
		// Two more frames let the loaded scene's objects start before it is read.
		TestGame.run("frames 2");
		Assert.Equal(scene, EngineHost.activeScene);
	}

	/// <summary>
	/// Stars are also Collectibles, so shards are the ones without a Star component.
	/// </summary>
	static IEnumerable<Collectible> shards() { return EngineHost.findInScene<Collectible>().Where(c => c.GetComponent<Star>() == null); }

	// A click on a face's tile where the camera shows it.
	static void click(Face f, int x, int y) {
		// Tiles are 1.25 apart on an 8 by 8 grid whose centres run from -4.375 to 4.375, x
		// rightward and y downward; tile (3, 3) is at (-0.625, 0.625) on the face before the move
		// to world and then screen points.
		Vector3 p = Camera.main.WorldToScreenPoint(f.transform.TransformPoint(new Vector3(x * 1.25f - 4.375f, 4.375f - y * 1.25f, 0)));
		// Press, hold 2 frames, release at the same point, then one more frame for the click to be
		// handled.
		TestGame.run(FormattableString.Invariant($"mousedown {p.x} {p.y}"), "frames 2", FormattableString.Invariant($"mouseup {p.x} {p.y}"), "frames 1");
	}

	// Copies the layouts to a scratch folder and works there, so what L writes goes there.
	static string copyLayouts() {
		// One folder per process; a folder left from an earlier run with the same id is removed
		// first.
		string dir = Path.Combine(Path.GetTempPath(), "play-tests-" + Environment.ProcessId);
		if(Directory.Exists(dir)) Directory.Delete(dir, true);
		foreach(string file in Directory.GetFiles("Assets/Resources/levels", "*.xml", SearchOption.AllDirectories)) {
			// The file names are relative paths, so each copy keeps its place under the folder,
			// e.g. Assets/Resources/levels/intro level/cube_top.xml.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
			File.Copy(file, Path.Combine(dir, file));
		}
		// The working directory is process-wide; every relative path, including the layout path
		// the tests read back, now resolves in the copy until leave restores it.
		Directory.SetCurrentDirectory(dir);
		return dir;
	}

	static void leave(string root, string dir) {
		// The original directory is restored before the copy, with whatever was written to it, is
		// deleted.
		Directory.SetCurrentDirectory(root);
		Directory.Delete(dir, true);
	}

	[Fact]
	public void theLevelStartsAtItsGateWithItsLayoutMusicAndName () {
		play(2);
		Face front = face("front");
		Assert.Equal("intro level", GameController.instance.level.name);
		// Row 6, just above a floor row 7 made all of wall tiles, holds the start at x 1, a shard
		// at x 3 and the exit at x 5.
		Assert.Equal(new[] { "character_start", "shard_gem", "exit" }, new[] { 1, 3, 5 }.Select(x => front.getTile(x, 6).name));
		Assert.All(Enumerable.Range(0, 8), x => Assert.Equal("wall_tile", front.getTile(x, 7).name));
		// At 2 frames the character is on the front at the start tile's position, but not yet
		// drawn.
		Assert.Same(front, GameController.instance.characterMovingObject.currentFace);
		near(front.getTile(1, 6).transform.position, character.transform.position);
		Assert.False(character.sr.enabled);

		// After 100 more frames it is drawn, the start tile is inactive, and the level name is
		// shown in capitals.
		TestGame.run("frames 100");
		Assert.True(character.sr.enabled);
		Assert.False(front.getTile(1, 6).activeSelf);
		Assert.Equal("INTRO LEVEL", GameController.instance.levelName.text);
		Assert.True(TestGame.saw("sound: music main 1"));
		Assert.True(TestGame.saw("sound: gate appear"));
	}

	[Fact]
	public void theCharacterWalksAndJumpsFromKeysAndTouchesAndLandsOnItsProbes () {
		play();
		Character c = character;
		Assert.True(c.isGrounded());
		// Three frames of RightArrow give the full walk speed of 4.5; three frames after release
		// the speed has dropped under 4.5 * 0.77, about 3.47, but not to 0.1.
		TestGame.run("keydown RightArrow", "frames 3");
		Assert.Equal(4.5f, c.body.velocity.x, 3);
		TestGame.run("keyup RightArrow", "frames 3");
		Assert.InRange(c.body.velocity.x, 0.1f, 4.5f * 0.77f);

		// A touch dragged 60 pixels left walks left at -4.5 and flips the sprite's x scale to -1.
		TestGame.run("mousedown 320 600", "frames 1", "mousemove 310 600", "frames 1", "mousemove 260 600", "frames 2");
		Assert.Equal(-4.5f, c.body.velocity.x, 3);
		Assert.Equal(-1, c.spriteObj.transform.localScale.x);
		// Releasing a drag does not jump, but a tap in place does, upward at more than 10.
		TestGame.run("mouseup 260 600", "frames 1");
		Assert.Equal(0, c.jumpTimer);
		TestGame.run("mousedown 320 600", "frames 1", "mouseup 320 600", "frames 1");
		Assert.True(c.jumpTimer > 0 && c.body.velocity.y > 10);
		TestGame.run("frames 60");

		// Against a wall on its right, a walk into it stops.
		Vector3 start = c.transform.position;
		// A wall at tile (2, 6) stands beside the start tile (1, 6); from half a unit right of the
		// start, walking into it gives no speed.
		face("front").createObject(GameScene.WALL, 2, 6);
		TestGame.run(FormattableString.Invariant($"move character {start.x + 0.5f} {start.y}"), "keydown RightArrow", "frames 2");
		Assert.Equal(0, c.body.velocity.x);
		TestGame.run("keyup RightArrow");

		// Off the ground the fall is capped; back on it after a fall, the landing puffs.
		TestGame.run(FormattableString.Invariant($"move character {start.x} {start.y + 3}"), "frames 12");
		Assert.False(c.isGrounded());
		c.body.velocity = new Vector2(0, -30);
		TestGame.run("frames 1");
		Assert.Equal(-c.maxFallingSpeed, c.body.velocity.y, 3);
		// Moved back to the start, it is grounded within a frame and a line starting "sound:
		// impact" is printed.
		TestGame.run(FormattableString.Invariant($"move character {start.x} {start.y}"), "frames 1");
		Assert.True(c.isGrounded());
		Assert.True(TestGame.sawStart("sound: impact"));
	}

	[Fact]
	public void crossingAnEdgeTakesTheCharacterOntoTheNextFaceWithItsGravityAndTheCamera () {
		play();
		Face front = face("front"), right = face("right"), top = face("top");
		MovingObject mo = GameController.instance.characterMovingObject;
		// The face runs from -5 to 5, so x 5.2 is just past the front's right edge; y -3.125 is
		// row 6's centre.
		TestGame.moveOnFace(front, 5.2f, -3.125f, 1);
		Assert.Same(right, mo.currentFace);
		Assert.Same(right.face2d.transform, character.transform.parent);
		// The front keeps a clone of the character after it crosses.
		Assert.True(mo.cloneObjects.ContainsKey(front));
		// The front's wall in the corner stands, unseen, just outside the new face.
		GameObject wall = Assert.Single(front.outsideTilesInOtherFaces);
		Assert.Same(right.face2d.transform, wall.transform.parent);
		Assert.False(wall.GetComponent<SpriteRenderer>().enabled);
		// Gravity is (0, -25) on the right face and becomes (25, 0) on the top.
		near(new Vector2(0, -25), Physics2D.gravity);

		TestGame.moveOnFace(right, 0, 5.2f, 40);
		Assert.Same(top, mo.currentFace);
		near(new Vector2(25, 0), Physics2D.gravity);
		// The camera looks down on the top, its up turned against the new gravity.
		Assert.True(Vector3.Dot(Camera.main.transform.forward, Vector3.down) > 0.7f);
		Assert.True(Vector3.Dot(Camera.main.transform.up, Vector3.left) > 0.7f);
	}

	[Fact]
	public void aShardFliesToTheCounterAndStaysGreyAfterARestartButNotANewEntry () {
		play();
		// 40 frames let the shard reach the counter; one shard sets the counter sprite to frame 7,
		// two set it to 14.
		TestGame.run("contact character shard_gem", "frames 40");
		string key = Assert.Single(LevelController.collectedShardKeys);
		Assert.True(TestGame.saw("sound: shard 2"));
		Assert.Equal(1, GameController.instance.level.gemsCollected);
		Assert.Equal("shard counter 7", GameController.instance.UI_shardCounter.GetComponent<Image>().sprite.name);

		// Restart reloads the scene, the second "scene: game"; the collected shard is now grey and
		// still counted.
		TestGame.run("press Escape", "tap \"restart button\"");
		loaded("game", 2);
		Assert.Equal("shard grey", shards().Single(c => c.getKey() == key).spriteObject.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(1, GameController.instance.level.gemsCollected);

		// Leaving through level select and coming back is the third load, and it clears the keys:
		// nothing counted and six shards not grey.
		TestGame.run("frames 35", "press Escape", "tap \"level select button\"");
		loaded("level_select");
		TestGame.run("frames 100", "tap \"select button\"");
		loaded("game", 3);
		Assert.Empty(LevelController.collectedShardKeys);
		Assert.Equal(0, GameController.instance.level.gemsCollected);
		Assert.Equal(6, shards().Count(c => c.spriteObject.GetComponent<SpriteRenderer>().sprite.name != "shard grey"));

		// A shard that reaches the counter while the last one's animation runs counts too.
		TestGame.run("contact character \"2d cube: front/shard_gem\"", "frames 5", "contact character \"2d cube: right/shard_gem\"", "frames 60");
		Assert.Equal(2, GameController.instance.level.gemsCollected);
		Assert.Equal("shard counter 14", GameController.instance.UI_shardCounter.GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void theStarFliesToTheCornerAndIsSavedWhenTheLevelIsLeftThroughTheExit () {
		play();
		// 40 frames let the star fly to (240, 480) in the UI, but it is not yet saved for level 0.
		TestGame.run("contact character star", "frames 40");
		Assert.True(TestGame.saw("sound: star collect"));
		Assert.True(TestGame.saw("sound: star popup land"));
		Assert.Equal(new Vector3(240, 480, 0), GameController.instance.UI_star.transform.localPosition);
		Assert.False(GlobalSettings.getInstance().hasCollectedStar(0));

		// Q activates the exit; after 20 frames the exit contact saves the star within a frame and
		// marks it to travel on level select.
		TestGame.run("press Q", "frames 20", "contact character exit", "frames 1");
		Assert.True(GlobalSettings.getInstance().hasCollectedStar(0));
		Assert.True(LevelSelect.starToTravel);
	}

	[Fact]
	public void theExitTakesTheCharacterOutToLevelSelectOnlyOnceActivated () {
		play();
		// Before Q the exit does nothing: the disappear timer stays 0.
		TestGame.run("contact character exit", "frames 1");
		Assert.Equal(0, character.disappearTimer);
		TestGame.run("press Q", "frames 20");
		Assert.True(TestGame.saw("sound: gate activate"));

		// Through the active exit the character is hidden within 50 frames, the saved level number
		// is 1, and level select is set to complete and reveal a level but to send no star.
		TestGame.run("contact character exit", "frames 50");
		Assert.False(character.sr.enabled);
		Assert.Equal(1, PlayerPrefs.GetInt("level number"));
		Assert.True(LevelSelect.levelToComplete && LevelSelect.levelToReveal);
		Assert.False(LevelSelect.starToTravel);
		loaded("level_select");
		Assert.True(TestGame.saw("sound: music win"));
	}

	[Fact]
	public void aDeadlyTouchKillsRRevivesAndOtherwiseTheLevelReloadsKeepingItsShards () {
		play();
		// The mine goes at (2, 6), beside the start tile.
		face("front").createObject("small_mine", 2, 6);
		// One shard is collected first so the reload can show it is kept.
		TestGame.run("contact character shard_gem", "frames 20", "contact character small_mine", "frames 1");
		Assert.True(character.deadTimer > 0);
		Assert.True(TestGame.saw("sound: enemy hit"));
		// A death adds 1 to the "normal death" count; R clears deadTimer at once and the character
		// is drawn again within 160 frames.
		Assert.Equal(1, PlayerPrefs.GetInt("normal death"));
		TestGame.run("press R");
		Assert.Equal(0, character.deadTimer);
		TestGame.run("frames 160");
		Assert.True(character.sr.enabled);

		// Without R, the fail music plays within 40 frames and the level reloads with the short
		// gate sound, still holding its one shard.
		TestGame.run("contact character small_mine", "frames 40");
		Assert.True(TestGame.saw("sound: music fail"));
		loaded("game", 2);
		Assert.True(TestGame.saw("sound: gate appear_short"));
		Assert.Single(LevelController.collectedShardKeys);
		Assert.Equal(1, GameController.instance.level.gemsCollected);
	}

	[Fact]
	public void theEditorPlacesTurnsAndDeletesTilesAndLSavesWhatTheRestartedLevelLoads () {
		play();
		// The root is kept before copyLayouts changes the directory, and finally puts it back even
		// when an assert throws.
		string root = Directory.GetCurrentDirectory(), dir = copyLayouts();
		try {
			Face front = face("front");
			// E opens the editor; tapping a tile name picks it and a click places it on the grid.
			TestGame.run("press E", "tap small_mine");
			click(front, 3, 3);
			TestGame.run("press X", "tap wall_tile");
			click(front, 4, 3);
			Assert.Equal(GameScene.WALL, front.getTile(4, 3).name);
			// A half-tile shift there and back, in x (H) and in y (J), gives the name back.
			TestGame.run("press H");
			// A half-tile shifted tile carries an "_h" suffix on its name.
			Assert.Equal(GameScene.WALL + "_h", front.getTile(4, 3).name);
			TestGame.run("press H", "press J", "press J");
			Assert.Equal(GameScene.WALL, front.getTile(4, 3).name);
			// After Delete, (4, 3) is empty, as the reload below shows.
			TestGame.run("press Delete");
			// Grabbing an empty cell takes nothing; indent mode lets go of the face, so Delete and
			// the indent keys wait for one.
			TestGame.run("keydown G");
			click(front, 2, 2);
			TestGame.run("keyup G", "press I", "press Delete", "press Z", "press X", "press C", "press I");
			// L saves the layout into the copy and E leaves the editor; the restart loads it, with
			// the mine at (3, 3) turned to 270.
			TestGame.run("press L", "press E");
			Assert.True(TestGame.saw("log: *** LEVEL SAVED ***"));

			TestGame.run("press Escape", "tap \"restart button\"");
			loaded("game", 2);
			front = face("front");
			Assert.Equal("small_mine", front.getTile(3, 3).name);
			Assert.Equal(270, front.getTile(3, 3).transform.eulerAngles.z, 1);
			Assert.Null(front.getTile(4, 3));
		}
		finally {
			leave(root, dir);
		}
	}

	[Fact]
	public void theIntroLevelHintsWalkingJumpingAndTheExitAndHidesEachOnceSeen () {
		play(1);
		Tutorial t = GameController.instance.tutorial;
		TestGame.run("frames 170");
		Assert.True(t.walkingAnim.gameObject.activeSelf);
		TestGame.run("keydown RightArrow", "frames 140", "keyup RightArrow");
		Assert.True(t.hasSeenWalkingTutorial);
		// The hint plays on round its loop to frame 153, where it hides.
		TestGame.run("frames 160");
		Assert.False(t.walkingAnim.gameObject.activeSelf);

		// Round the cube from the front to the back of "cube (4)" beside it, up its stairs to the
		// back of "cube (12)" above, over its top and on to the row of tops beyond.
		Face back4 = face("back", "cube (4)"), back12 = face("back", "cube (12)"), top12 = face("top", "cube (12)");
		foreach(Face f in new[] { face("front"), face("right"), face("back") }) TestGame.moveOnFace(f, 5.2f, -3.125f);
		Assert.Same(back4, GameController.instance.characterMovingObject.currentFace);
		Assert.True(t.jumpingAnim.gameObject.activeSelf);
		TestGame.moveOnFace(back4, 4.375f, 5.2f, 0);
		TestGame.run("press UpArrow");
		Assert.Same(back12, GameController.instance.characterMovingObject.currentFace);
		Assert.True(t.hasSeenJumpingTutorial);
		TestGame.moveOnFace(back12, -4.375f, 5.2f);
		TestGame.moveOnFace(top12, -5.2f, 3.125f);
		Assert.Same(face("top", "cube (6)"), GameController.instance.characterMovingObject.currentFace);
		Assert.True(t.exitAnim.gameObject.activeSelf);

		TestGame.run("frames 100");
		Assert.False(t.jumpingAnim.gameObject.activeSelf);
	}

	[Fact]
	public void aSavedFaceLoadsBackItsTilesTurnsFlipsAndIndents () {
		play(2);
		string root = Directory.GetCurrentDirectory(), dir = copyLayouts();
		try {
			Face top = face("top");
			// The trailing flags on the third object bring it back after the reload as the
			// half-shifted wall_tile_h.
			top.createObject(GameScene.WALL, 0, 0, 16, 16, 90);
			top.createObject("small_mine", 1, 0, 16, 16, 180, true);
			top.createObject(GameScene.WALL, 2, 0, 16, 16, -90, false, true, true);
			top.createObject("shard_gem_offset", 3, 0);
			top.setQuarterIndent(Face.QUARTER.TOP_RIGHT, Face.INDENT_TYPE.BIG_HOLE, 90, -1);
			top.saveXml();
			// Ids count from 1 in the order of first use; the turn and the flip are the top bits.
			Assert.Contains(">2147483649,1342177282,536870915,4,0,", File.ReadAllText("Assets/Resources/levels/intro level/cube_top.xml"));

			// The reload reads the layout that saveXml wrote into the copy.
			EngineHost.loadScene("game");
			TestGame.run("frames 2");
			top = face("top");
			Assert.Equal(new[] { "wall_tile", "small_mine", "wall_tile_h", "shard_gem_offset" }, Enumerable.Range(0, 4).Select(x => top.getTile(x, 0).name));
			Assert.Equal(new[] { 90f, 180, 270, 0 }, Enumerable.Range(0, 4).Select(x => Mathf.Round(top.getTile(x, 0).transform.eulerAngles.z)));
			Assert.Equal(-1, top.getTile(1, 0).transform.localScale.x);
			// Tile 2's centre is x -1.875; the half shift puts the wall at -1.25, on row 0's y of
			// 4.375.
			near(new Vector3(-5 + 3 * 1.25f, 5 - 0.625f, 0), top.getTile(2, 0).transform.localPosition);
			// The offset shard sits 0.5625 right of and above tile 3's centre at (-0.625, 4.375).
			near(new Vector3(-5 + 3.5f * 1.25f + 0.5625f, 5 - 0.625f + 0.5625f, 0), top.getTile(3, 0).transform.localPosition);
			Assert.Equal(Face.INDENT_TYPE.BIG_HOLE, top.INDENT_TR.type);
			Assert.Equal((90f, -1f), (top.INDENT_TR.rotation, top.INDENT_TR.xScale));
		}
		finally {
			leave(root, dir);
		}
	}

	[Fact]
	public void eachFaceOfACubeMeetsItsFourNeighboursAlongTheSharedEdge () {
		play(2);
		// Right of the front is the right face's left edge, top of the right face is the top's
		// right edge, and top of the back is the top's top edge.
		Assert.Equal((face("right"), Face.EDGE.LEFT), (face("front").transitionInfoRight.destface, face("front").transitionInfoRight.side_destFace));
		Assert.Equal((face("top"), Face.EDGE.RIGHT), (face("right").transitionInfoTop.destface, face("right").transitionInfoTop.side_destFace));
		Assert.Equal((face("top"), Face.EDGE.TOP), (face("back").transitionInfoTop.destface, face("back").transitionInfoTop.side_destFace));
		// Where the tutorial's cubes stand beside "cube", the faces pressed together are hidden and
		// a face goes on into the other cube's face in its plane, or into the face that rises from
		// its edge.
		Assert.Equal((face("front", "cube (4)"), Face.EDGE.RIGHT), (face("front").transitionInfoLeft.destface, face("front").transitionInfoLeft.side_destFace));
		Assert.Same(face("right", "cube (12)"), face("top").transitionInfoLeft.destface);
		// For every face and each of its edges: the neighbour's matching side leads back to it,
		// both ends of the edge meet in world space, and a step from the edge's middle along the
		// transition vector lands inside.
		foreach(Face f in GameController.instance.level.faces) {
			foreach(Face.EDGE edge in new[] { Face.EDGE.LEFT, Face.EDGE.TOP, Face.EDGE.RIGHT, Face.EDGE.BOTTOM }) {
				Face.TRANSITION_INFO t = f.getTransitionInfoForFace(f.getAdjacentFace(edge));
				Assert.Equal(edge, t.side_srcFace);
				Assert.Same(f, t.destface.getAdjacentFace(t.side_destFace));
				near(f.transform.TransformPoint(t.v1_srcFace), t.destface.transform.TransformPoint(t.v1_destFace));
				near(f.transform.TransformPoint(t.v2_srcFace), t.destface.transform.TransformPoint(t.v2_destFace));
				// A step across the edge along the transition vector lands inside the neighbour.
				Vector3 mid = (t.v1_destFace + t.v2_destFace) / 2 + t.transitionVector_destFace;
				Assert.Equal(Face.EDGE.NONE, t.destface.isInside(mid));
			}
		}
	}

	[Fact]
	public void switchFaceKeepsThePointAndTurnsTheCharacterItsSpeedAndGravityByTheEdgePair () {
		play();
		MovingObject mo = GameController.instance.characterMovingObject;
		Character c = character;
		// Each tuple starts from the face the last one left the character on, so the path is front
		// to right, right to top, top to back, with the turn expected for each edge pair.
		foreach((string to, float x, float y, float turn) in new[] { ("right", 5f, -2f, 0f), ("top", 1f, 5f, 90f), ("back", -3f, 5f, 180f) }) {
			Face from = mo.currentFace, dest = face(to);
			// z 0.3 is set, but only x and y are compared below.
			c.transform.localPosition = new Vector3(x, y, 0.3f);
			c.setRelativeVelocity(new Vector3(4.5f, 2, 0));
			float angle = c.transform.localEulerAngles.z;
			mo.switchFace(dest);
			Assert.Same(dest.face2d.transform, c.transform.parent);
			Vector3 p = c.transform.localPosition;
			near(from.transform.TransformPoint(new Vector3(x, y, 0)), dest.transform.TransformPoint(new Vector3(p.x, p.y, 0)));
			// The modulo keeps sums past 360 in range, e.g. 270 + 180 gives 90.
			Assert.Equal((angle + turn) % 360, c.transform.localEulerAngles.z, 2);
			// The speed relative to the character is kept, and gravity follows its new down,
			// scaled by gravityValue.
			near(new Vector3(4.5f, 2, 0), c.getRelativeVelocity());
			near(c.transform.up * -c.gravityValue, Physics2D.gravity);
		}
		// Any other object goes over with its point kept and leaves gravity as it is.
		Vector2 gravity = Physics2D.gravity;
		// Tile (3, 6) is the shard the first test finds there.
		MovingObject shard = face("front").getTile(3, 6).GetComponent<MovingObject>();
		shard.transform.localPosition = new Vector3(2, -5, 0);
		shard.switchFace(face("bottom"));
		Assert.Same(face("bottom").face2d.transform, shard.transform.parent);
		// After the switch the shard's local z comes out 0.3, so that is taken off before
		// comparing.
		near(face("front").transform.TransformPoint(new Vector3(2, -5, 0)), face("bottom").transform.TransformPoint(shard.transform.localPosition - new Vector3(0, 0, 0.3f)));
		Assert.Equal(gravity, Physics2D.gravity);
	}

	[Fact]
	public void facesThatMeetAreHiddenOrBothCrushedWhenEitherMustShow () {
		TestGame.start();
		// The level prefab is changed in memory before the scene loads, so that the bottom of
		// "cube (12)" may not hide.
		Transform prefab = ((GameObject)Resources.Load("GlobalSettings")).GetComponent<GlobalSettings>().level_data[0].level_pref.transform;
		prefab.Find("cube (12)/bottom").GetComponent<Face>().allowHidden = false;
		GlobalSettings.hasExitedLastLevel = true;
		EngineHost.loadScene("game");
		TestGame.run("frames 2");

		List<Face> faces = GameController.instance.level.faces;
		Face left = face("left"), right4 = face("right", "cube (4)"), top4 = face("top", "cube (4)"), bottom12 = face("bottom", "cube (12)");
		// Left of "cube" and right of "cube (4)" still hide and leave the faces list; top of "cube
		// (4)" and bottom of "cube (12)", one of which must show, are both marked crushed instead.
		Assert.False(left.gameObject.activeSelf || right4.gameObject.activeSelf);
		Assert.DoesNotContain(left, faces);
		Assert.DoesNotContain(right4, faces);
		Assert.Equal(new[] { top4, bottom12 }, faces.Where(f => f.isCrushed));
		// Beside "cube (4)" and "cube (12)" and along the row of tops, six pairs are hidden.
		Assert.Equal(8 * 6 - 2 * 6, faces.Count);
	}

	[Fact]
	public void aJumpRisesHoversTillStep54AndAPressInTheRiseJumpsAgainAtStep14 () {
		play();
		Character c = character;
		TestGame.run("press UpArrow");
		List<(int step, float speed)> seen = new List<(int, float)>();
		// Records the jump timer and upward speed every frame until the timer drops back to 0.
		for(; c.jumpTimer > 0; TestGame.run("frames 1")) seen.Add((c.jumpTimer, c.getRelativeVelocity().y));
		List<float> rise = seen.Where(s => s.step <= 17).Select(s => s.speed).ToList();
		// Up to step 17 each speed is below the one before and still above 0; after that the speed
		// is 0, the hover, and the timer's last value is 52 or 53.
		Assert.True(rise.Count > 5 && rise.Zip(rise.Skip(1)).All(p => p.First > p.Second && p.Second > 0));
		Assert.All(seen.Where(s => s.step > 17), s => Assert.Equal(0, s.speed));
		Assert.InRange(seen.Max(s => s.step), 52, 53);

		// A second press 3 frames into a new jump finds the timer between 6 and 13.
		TestGame.run("press UpArrow", "frames 3", "press UpArrow");
		int step = c.jumpTimer;
		Assert.InRange(step, 6, 13);
		// Runs frames while the timer keeps rising; its last value, 13 or 14, is where it jumps
		// again, after which the timer is back at 3 or less with speed over 14.
		for(; c.jumpTimer >= step; TestGame.run("frames 1")) step = c.jumpTimer;
		Assert.InRange(step, 13, 14);
		Assert.True(c.jumpTimer <= 3 && c.getRelativeVelocity().y > 14);
		// In the hover a press jumps at once.
		TestGame.run("frames 20", "keydown UpArrow", "frames 1", "keyup UpArrow");
		Assert.Equal(1, c.jumpTimer);
		Assert.Equal(15.5f, c.getRelativeVelocity().y, 3);
	}
}
