// The whole path a new player takes, as typed into the player.
using UnityEngine;
using Xunit;

public class StartTests {

	[Fact]
	public void firstLevelIsFinishedFromTheIntroAndTheNextRunGoesOn () {
		TestGame.start();
		// For a new player the select button starts the intro level, and 300 frames cover the fade
		// into the game.
		TestGame.run("frames 400", "tap \"play button\"", "frames 150", "tap \"select button\"", "frames 300");
		Assert.Equal("game", EngineHost.activeScene);
		Assert.Equal("intro level", GameController.instance.level.name);

		TestGame.run("keydown RightArrow", "frames 10", "keyup RightArrow");
		// Holding right arrow for 10 frames gives the character sideways speed.
		Assert.True(GameController.instance.character.body.velocity.x != 0);
		for(int i = 0; i < 6; i++) TestGame.run("contact character shard_gem", "frames 40");
		// Six shard gems activate the gate, so the exit can end the level.
		Assert.True(TestGame.saw("sound: gate activate"));
		TestGame.run("contact character exit", "frames 400");

		Assert.Equal("level_select", EngineHost.activeScene);
		// The finished intro level is marked 2 and opens level 1 at 1, and no exception was
		// printed along the way.
		Assert.Equal(2, GlobalSettings.getInstance().getLevelUnlocked(0));
		Assert.Equal(1, GlobalSettings.getInstance().getLevelUnlocked(1));
		Assert.DoesNotContain(TestGame.printed, l => l.StartsWith("exception:"));

		// After the restart the saved progress remains, so the same taps now start the next level.
		TestGame.start(true);
		TestGame.run("frames 400", "tap \"play button\"", "frames 150", "tap \"select button\"", "frames 300");
		Assert.Equal("gravity switch", GameController.instance.level.name);
	}
}
