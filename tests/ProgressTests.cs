// GlobalSettings' progress rules, through its prefab as the game loads it.
using UnityEngine;
using Xunit;

public class ProgressTests {

	[Fact]
	public void unlockStatesOnlyRiseAndClampAtTheEnds () {
		TestGame.start();
		GlobalSettings settings = GlobalSettings.getInstance();
		int last = settings.getTotalLevels() - 1;

		// A fresh game starts with level 0 open (1) and every other level locked (0), and an index
		// past the end also reads as locked.
		Assert.Equal(1, settings.getLevelUnlocked(0));
		Assert.Equal(0, settings.getLevelUnlocked(1));
		Assert.Equal(0, settings.getLevelUnlocked(last + 1));

		// Raising level 1 to 2 returns true; asking to lower it back to 1 returns false and leaves
		// the 2 in place.
		Assert.True(settings.setLevelUnlocked(1, 2));
		Assert.False(settings.setLevelUnlocked(1, 1));
		Assert.Equal(2, settings.getLevelUnlocked(1));

		// Indexes are clamped rather than rejected: last + 5 writes to the last level and -3
		// writes to level 0.
		Assert.True(settings.setLevelUnlocked(last + 5, 1));
		Assert.Equal(1, settings.getLevelUnlocked(last));
		Assert.True(settings.setLevelUnlocked(-3, 2));
		Assert.Equal(2, settings.getLevelUnlocked(0));

		// The next and previous level moves stop at the ends, so the saved level number stays at
		// the last level and the current level stays at 0.
		settings.setCurrentLevel(last);
		settings.nextLevel();
		Assert.Equal(last, PlayerPrefs.GetInt("level number"));
		settings.setCurrentLevel(0);
		settings.previousLevel();
		Assert.Equal(0, settings.readCurrentLevel());
	}

	[Fact]
	public void awakeUnlocksTheLevelAfterEachCompletedOne () {
		TestGame.start();
		PlayerPrefs.SetInt("lvl0", 2);
		PlayerPrefs.SetInt("lvl3", 2);
		PlayerPrefs.Save();
		// Restarting with true reloads the game with the saved marks, so GlobalSettings wakes up
		// over lvl0 and lvl3 set to 2.
		TestGame.start(true);

		GlobalSettings settings = GlobalSettings.getInstance();
		// Each completed level opens the one after it (1 and 4), while level 2, which follows no
		// completed level, stays locked.
		Assert.Equal(1, settings.getLevelUnlocked(1));
		Assert.Equal(0, settings.getLevelUnlocked(2));
		Assert.Equal(1, settings.getLevelUnlocked(4));
	}
}
