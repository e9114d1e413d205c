// The screens, menus and services around the levels, typed into the player as a
// user would, then the rules they rest on.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreensTests {

	/// <summary>
	/// From a fresh start, 400 frames pass the intro and 150 frames cover the fade after the play
	/// tap; later tests drop the first step when they are already on the title.
	/// </summary>
	static readonly string[] TO_LEVEL_SELECT = { "frames 400", "tap \"play button\"", "frames 150" };
	static readonly string[] TO_GAME = TO_LEVEL_SELECT.Append("tap \"select button\"").Append("frames 110").ToArray();

	static GameObject find(string name) { return EngineHost.find(name); }
	static string look(string name) { return look(find(name)); }
	static string look(GameObject go) { return go.GetComponent<Image>().sprite.name; }
	/// <summary>
	/// The scroller's children are in level order, so child n is the node for level n.
	/// </summary>
	static Transform node(int level) { return find("level scroller").transform.GetChild(level); }
	static bool shown(Transform node, string part) { return node.Find(part).gameObject.activeSelf; }
	static string label() { return find("level name").GetComponent<TextComponent>().text; }
	static int count(string line) { return TestGame.printed.Count(l => l == line); }

	// Where the test builds a tile on the character's face, as a layout would.
	static void place(string tile) {
		// The star or mine is built at cell 1, 1 of the face the character is on, so later contact
		// commands have a tile to hit.
		GameController.instance.characterMovingObject.currentFace.createObject(tile, 1, 1);
	}

	[Fact]
	public void introPlaysItsTimedSoundsAndATapFadesToTheTitle () {
		TestGame.start();
		TestGame.run("frames 160");
		Assert.True(TestGame.saw("sound: face plant") && TestGame.saw("sound: level bounce"));
		// After 160 frames the intro has played two of its timed sounds but not this one.
		Assert.False(TestGame.saw("sound: ralnozo sound"));

		// A click anywhere during the intro skips it, and 40 frames are enough for the title scene
		// to load and start its music.
		TestGame.run("mousedown 100 100", "mouseup 100 100", "frames 40");
		Assert.Equal("title_screen", EngineHost.activeScene);
		Assert.True(TestGame.saw("sound: music intro"));
	}

	[Fact]
	public void titleOpensTheSettingsPopupAndPlayFadesToLevelSelect () {
		TestGame.start();
		TestGame.run("frames 400", "tap \"settings button\"", "frames 10");
		Assert.True(find("settings popup").activeSelf);

		TestGame.run("tap \"close button\"", "frames 2", "tap \"play button\"", "frames 150");
		Assert.Equal("level_select", EngineHost.activeScene);
		Assert.True(TestGame.saw("analytics: screen Title Screen"));
	}

	[Fact]
	public void settingsTogglesAreSavedAndObeyedAndMusicComesBackOnIntro () {
		TestGame.start();
		// Each toggle flips its saved flag from 1 to 0, and the sfx button shows its alt sprite
		// while it is off.
		TestGame.run("frames 400", "tap \"settings button\"", "frames 10", "tap \"music button\"", "tap \"sfx button\"");
		Assert.Equal(0, PlayerPrefs.GetInt("music enabled"));
		Assert.Equal(0, PlayerPrefs.GetInt("sfx enabled"));
		Assert.Equal("sfx button alt", look("sfx button"));

		int n = TestGame.printed.Count;
		// Turning music back on plays the intro track straight away; the more games button opens a
		// link, and Escape closes the popup.
		TestGame.run("tap \"music button\"", "tap \"more games button\"", "press Escape", "frames 2");
		Assert.Equal(new[] { "sound: music intro", "open url: https://www.ralnozo.com" },
			TestGame.printed.Skip(n).Where(l => !l.StartsWith("log:")));
		Assert.Equal(1, PlayerPrefs.GetInt("music enabled"));
		Assert.False(find("settings popup").activeSelf);

		// After the restart sfx is still off, so none of the timed sounds the first test heard by
		// frame 160 appear in 200 frames.
		TestGame.start(true);
		TestGame.run("frames 200");
		Assert.DoesNotContain(TestGame.printed, l => l.StartsWith("sound:"));
	}

	[Fact]
	public void resetDataWipesProgressAfterReportingTheFinishedGame () {
		TestGame.start();
		// lvl28 set to 2 marks the last level as finished, so the reset reports the finished game
		// before it deletes the progress.
		PlayerPrefs.SetInt("lvl28", 2);
		PlayerPrefs.SetInt("lvl3", 2);
		// Answering no closes only the confirmation and leaves the saved progress in place.
		TestGame.run("frames 400", "tap \"settings button\"", "frames 10", "tap \"reset data button\"", "frames 10", "tap \"no button\"", "frames 10");
		Assert.True(find("settings popup").activeSelf);
		Assert.True(PlayerPrefs.HasKey("lvl3"));

		TestGame.run("tap \"reset data button\"", "frames 10", "tap \"yes button\"", "frames 2");
		Assert.True(TestGame.saw("sound: reset data"));
		Assert.True(TestGame.saw("achievement: YOUR_ACHIEVEMENT_ID_12"));
		Assert.False(PlayerPrefs.HasKey("lvl3") || PlayerPrefs.HasKey("lvl28"));
		Assert.False(find("reset data popup").activeSelf);
		// After the reset the title animation plays again from near its first frame.
		GAF.Core.GAFMovieClip anim = find("title").GetComponent<TitleScreen>().anim;
		Assert.True(anim.isPlaying() && anim.currentFrameNumber < 10);
	}

	[Fact]
	public void levelSelectShowsProgressBrowsesAndStartsTheCentredLevel () {
		TestGame.start();
		PlayerPrefs.SetInt("lvl0", 2);
		PlayerPrefs.SetInt("star0", 1);
		TestGame.run(TO_LEVEL_SELECT);
		// lvl0 at 2 and star0 at 1 show both marks on node 0; level 1 is open through the
		// completed level 0 but has no tick.
		Assert.True(shown(node(0), "tick") && shown(node(0), "star"));
		Assert.False(shown(node(1), "tick"));
		Assert.Equal("gravity switch icon", look(node(1).Find("level img").gameObject));
		// Level 2 is still locked, so its icon is drawn grey.
		Assert.Equal("cube slam_new icon grey", look(node(2).Find("level img").gameObject));

		// Each right tap moves one level over and 60 frames let the scroller settle; the labels
		// for levels 1 to 3 are the level name, the unlock prompt and ???.
		TestGame.run("tap \"right button\"", "frames 60");
		Assert.Equal("GRAVITY SWITCH", label());
		TestGame.run("tap \"right button\"", "frames 60");
		Assert.Equal("UNLOCK/", label());
		TestGame.run("tap \"right button\"", "frames 60");
		Assert.Equal("???", label());

		// A drag of two levels' width, held still before the release, snaps to level 1.
		TestGame.run("mousedown 100 568", "frames 1", "mousemove 800 568", "frames 3", "mouseup 800 568", "frames 80");
		Assert.Equal("GRAVITY SWITCH", label());
		Assert.Equal(-350, find("level scroller").transform.localPosition.x, 1);

		// A tap on the centred level's image while the scroller is held, with no movement, starts
		// that level and saves 1 as the level number.
		TestGame.run("mousedown 320 568", "tap \"level scroller/1/level img\"", "mouseup 320 568", "frames 150");
		Assert.Equal("game", EngineHost.activeScene);
		Assert.Equal(1, PlayerPrefs.GetInt("level number"));
		Assert.Equal("gravity switch", GameController.instance.level.name);
	}

	[Fact]
	public void nextLevelIsUnlockedByAVideoWatchedToItsEndOnly () {
		TestGame.start();
		// With no video ready, the button for the locked level 1 is greyed and a tap opens the
		// unavailable popup instead of an ad.
		TestGame.run(TO_LEVEL_SELECT.Concat(new[] { "tap \"right button\"", "frames 60", "tap \"select button\"", "frames 10" }).ToArray());
		Assert.Equal("watch ad greyed", look("select button"));
		Assert.True(find("unlock unavailable popup").activeSelf);

		// The ad network has a video ready: skipped, it leaves the level locked; watched, it unlocks it.
		TestGame.run("tap \"close button\"", "frames 2");
		foreach(string end in new[] { "Skipped", "Finished" }) {
			TestGame.run("ad rewardedVideo " + end, "press Escape", "frames 150");
			// Escape took the game back to the title, so the first step of the level select path,
			// the intro wait, is dropped.
			TestGame.run(TO_LEVEL_SELECT.Skip(1).Concat(new[] { "tap \"right button\"", "frames 60" }).ToArray());
			Assert.Equal("watch ad", look("select button"));
			TestGame.run("tap \"select button\"", "frames 60");
			// A skipped video leaves level 1 at 0 and a finished one sets it to 1; each pass makes
			// one video request, two in all.
			Assert.Equal(end == "Finished" ? 1 : 0, GlobalSettings.getInstance().getLevelUnlocked(1));
		}
		Assert.Equal(2, count("ad: rewardedVideo"));
		Assert.True(TestGame.saw("sound: level reveal"));
		TestGame.run("tap \"select button\"", "frames 110");
		Assert.Equal("gravity switch", GameController.instance.level.name);
	}

	[Fact]
	public void finishedLevelGetsItsTickAndStarThenTheNextIsRevealed () {
		TestGame.start();
		TestGame.run(TO_GAME);
		place("star");
		// Collecting six shard gems, then the star, then touching the exit completes the level
		// with its star.
		for(int i = 0; i < 6; i++) TestGame.run("contact character shard_gem", "frames 40");
		TestGame.run("contact character star", "contact character exit", "frames 225");
		Assert.Equal("level_select", EngineHost.activeScene);

		// The level select gets 200 frames to play the tick, star and reveal animations on node 0
		// and then centre on the next level.
		TestGame.run("frames 200");
		Assert.True(shown(node(0), "tick") && shown(node(0), "star"));
		Assert.True(TestGame.saw("sound: star popup land") && TestGame.saw("sound: level complete"));
		Assert.True(TestGame.saw("sound: level reveal"));
		Assert.Equal(1, PlayerPrefs.GetInt("level number"));
		Assert.Equal("GRAVITY SWITCH", label());
		Assert.False(TestGame.sawStart("review:"));

		// The last level asks for a review whenever the level select opens on it.
		PlayerPrefs.SetInt("level number", 28);
		PlayerPrefs.Save();
		TestGame.start(true);
		TestGame.run(TO_LEVEL_SELECT);
		Assert.True(TestGame.saw("review: in-app review requested"));
	}

	[Fact]
	public void signInButtonSignsOutAndInAndTheAchievementsButtonFollows () {
		TestGame.start();
		// The player starts signed in, so the first tap signs out and the achievements button
		// switches to its alt sprite.
		TestGame.run(TO_LEVEL_SELECT.Append("tap \"sign in button\"").Append("frames 2").ToArray());
		Assert.True(TestGame.saw("sign-in: sign out confirmed, answer to GoogleSignOutListener.SignOut"));
		Assert.Equal("achievements button alt", look("achievements button"));

		// Signing back in restores the normal sprite, and the achievements list opens.
		TestGame.run("tap \"sign in button\"", "tap \"achievements button\"", "frames 2");
		Assert.True(GameServices.IsPlayerSignedIn());
		Assert.Equal("achievements button", look("achievements button"));
		Assert.True(TestGame.sawStart("achievements: "));

		TestGame.run("tap \"back button\"", "frames 150");
		Assert.Equal("title_screen", EngineHost.activeScene);
	}

	[Fact]
	public void transitionFadesInWithTheLogoThenLoadsAndTheNextSceneFadesOut () {
		TestGame.start();
		// After 90 frames of fade the old scene is still loaded and the transition sound has
		// played; 10 frames later the next scene is in and the fade out has begun.
		TestGame.run("frames 400", "tap \"play button\"", "frames 90");
		Assert.Equal("title_screen", EngineHost.activeScene);
		Assert.True(TestGame.saw("sound: transition"));

		TestGame.run("frames 10");
		Assert.Equal("level_select", EngineHost.activeScene);
		TransitionController t = find("transition").GetComponent<TransitionController>();
		Assert.Equal(TransitionController.PHASE.FADE_OUT, t.phase);
		// After 40 more frames the fade out has ended and the overlay image is turned off.
		TestGame.run("frames 40");
		Assert.Equal(TransitionController.PHASE.NONE, t.phase);
		Assert.False(t.GetComponent<Image>().enabled);
	}

	[Fact]
	public void endingCountsTheStarsAndTakesAllOfThemToItsOwnEnding () {
		TestGame.start();
		// Stars 0 to 27 make 28 of the possible set; with these the counter reads 28, the question
		// mark stays, and the ending returns to the title.
		for(int i = 0; i < 28; i++) PlayerPrefs.SetInt("star" + i, 1);
		EngineHost.loadScene("ending");
		TestGame.run("frames 1250");
		Assert.True(TestGame.saw("sound: jingle win") && TestGame.saw("sound: boss ending die"));
		Assert.True(find("question mark").activeSelf);
		Assert.Equal("28", find("star counter").GetComponent<TextComponent>().text);
		TestGame.run("frames 100");
		Assert.Equal("title_screen", EngineHost.activeScene);

		// With star28 added every star is collected, so the counter shows A instead, the question
		// mark is hidden, and the game goes on to the all-stars ending before the title.
		PlayerPrefs.SetInt("star28", 1);
		EngineHost.loadScene("ending");
		TestGame.run("frames 1250");
		Assert.False(find("question mark").activeSelf);
		Assert.Equal("A", find("star counter").GetComponent<TextComponent>().text);
		TestGame.run("frames 100");
		Assert.Equal("ending_all_stars", EngineHost.activeScene);
		TestGame.run("frames 640");
		Assert.Equal("title_screen", EngineHost.activeScene);
		Assert.True(TestGame.saw("sound: music main 2"));
	}

	[Fact]
	public void achievementIsReportedOnceThoughAskedEveryFrame () {
		TestGame.start();
		// The settings popup stays open for 620 frames, and the achievement is printed only once
		// in all that time.
		TestGame.run("frames 400", "tap \"settings button\"", "frames 620");
		Assert.Equal(1, count("achievement: YOUR_ACHIEVEMENT_ID_13"));
		Assert.Contains("YOUR_ACHIEVEMENT_ID_13", PlatformServices.Achievements.unlocked);
	}

	[Fact]
	public void everyFifthDeathShowsAnInterstitialAndTheReloadWaitsForIt () {
		TestGame.start();
		// The ad outcome is queued before the game starts, so the interstitial can open later.
		TestGame.run(TO_GAME.Prepend("ad video Finished open").ToArray());
		// Four games have ended before this one.
		for(int i = 0; i < 4; i++) AdsManager.instance.EndOfGame();
		Assert.False(TestGame.saw("ad: video"));

		place("small_mine");
		TestGame.run("contact character small_mine", "frames 200");
		Assert.True(TestGame.saw("ad: video"));
		// While the ad is open the game scene has been loaded only once, and closing the ad lets
		// the reload go ahead.
		Assert.Equal(1, count("scene: game"));
		TestGame.run("ad close", "frames 10");
		Assert.Equal(2, count("scene: game"));
	}

	[Fact]
	public void inGameButtonsSlideInWithThePauseMenuAndRemoveAdsStaysUnpaid () {
		TestGame.start();
		TestGame.run(TO_GAME.Append("press Escape").Append("frames 20").ToArray());
		Transform slide = find("slide buttons").transform;
		Assert.True(slide.gameObject.activeSelf);
		// After 20 frames the pause menu's side buttons have slid in to a y of -523.
		Assert.Equal(-523, slide.localPosition.y, 1);

		// The store reports remove ads as unpaid, so the purchase fails and ads stay on; continue
		// slides the buttons out within 35 frames.
		TestGame.run("tap \"remove ads button\"", "tap \"more games button\"", "tap \"continue button\"", "frames 35");
		Assert.True(TestGame.saw("store: remove ads unpaid, purchase failed") && TestGame.saw("open url: https://www.ralnozo.com"));
		Assert.False(AdsManager.instance.AreAdsRemoved());
		Assert.False(slide.gameObject.activeSelf);
	}

	[Fact]
	public void pauseMenuStopsTheGameAndLeadsOnToEachScreen () {
		TestGame.start();
		TestGame.run(TO_GAME.Append("press Escape").Append("frames 20").ToArray());
		Assert.True(GameController.instance.isPaused() && find("pause menu").activeSelf);
		// While paused, holding right arrow leaves the character still; in the start test the same
		// input does move it.
		TestGame.run("keydown RightArrow", "frames 10", "keyup RightArrow");
		Assert.Equal(0, GameController.instance.character.body.velocity.x);

		TestGame.run("tap \"continue button\"", "frames 20");
		Assert.False(GameController.instance.isPaused() || find("pause menu").activeSelf);
		// Restart reloads the game scene, level select leaves it, and the select button there
		// starts a level again so that exit can be checked from the game.
		TestGame.run("press Escape", "frames 20", "tap \"restart button\"", "frames 105");
		Assert.Equal(2, count("scene: game"));
		TestGame.run("press Escape", "frames 40", "tap \"level select button\"", "frames 105");
		Assert.Equal("level_select", EngineHost.activeScene);
		TestGame.run("frames 40", "tap \"select button\"", "frames 105", "press Escape", "frames 40", "tap \"exit button\"", "frames 105");
		Assert.Equal("title_screen", EngineHost.activeScene);
	}

	// Rules the screens rest on.

	[Fact]
	public void hourlyUnlockWaitsAnHourCountedFromAnEpochAt0800 () {
		TestGame.start();
		// With the store set to paid, the locked level offers a timed unlock in place of the ad.
		PlatformServices.Store.setPaidForTest(true);
		// The time is counted in seconds from 08:00 UTC on 1 January 1970, so the timer values
		// below use the same base.
		int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		// 3500 seconds is 100 short of the 3600 in an hour, so the unlock is still greyed and a
		// tap leaves level 1 locked.
		PlayerPrefs.SetInt("unlock timer", now - 3500);
		TestGame.run(TO_LEVEL_SELECT.Concat(new[] { "tap \"right button\"", "frames 60" }).ToArray());
		Assert.Equal("unlock greyed", look("select button"));
		TestGame.run("tap \"select button\"", "frames 10");
		Assert.True(find("unlock unavailable popup").activeSelf);
		Assert.Equal(0, GlobalSettings.getInstance().getLevelUnlocked(1));

		// 3700 seconds is 100 past the hour, so the unlock becomes available, and using it starts
		// a new hour from about now.
		PlayerPrefs.SetInt("unlock timer", now - 3700);
		TestGame.run("tap \"close button\"", "frames 2", "press Escape", "frames 150");
		TestGame.run(TO_LEVEL_SELECT.Skip(1).Concat(new[] { "tap \"right button\"", "frames 60" }).ToArray());
		Assert.Equal("unlock", look("select button"));
		TestGame.run("tap \"select button\"", "frames 5");
		Assert.Equal(1, GlobalSettings.getInstance().getLevelUnlocked(1));
		Assert.InRange(PlayerPrefs.GetInt("unlock timer"), now, now + 60);
	}

	[Fact]
	public void soundsObeyTheirFlagsAndTheSameClipWaitsItsGap () {
		TestGame.start();
		SoundManager sm = SoundManager.getInstance();
		TestGame.run("frames 2");
		// The six beep calls fall at different frame distances, and three of them play, so the gap
		// drops the others; a different clip, button, is not held back by the beep's gap.
		sm.playSound("beep");
		sm.playSound("beep");
		TestGame.run("frames 5");
		sm.playSound("beep");
		TestGame.run("frames 4");
		sm.playSound("beep");
		sm.playSound("button");
		sm.playSound("beep");
		Assert.Equal(new[] { "sound: beep", "sound: beep", "sound: button", "sound: beep" }, TestGame.printed.Where(l => l.StartsWith("sound:")));

		// With sfx off the next beep prints nothing, and with music off playMusic returns false.
		sm.sfxEnabled = 0;
		sm.musicEnabled = 0;
		sm.playSound("beep");
		Assert.False(sm.playMusic("boss"));
		sm.musicEnabled = 1;
		Assert.True(sm.playMusic("boss"));
		// A second request for the same track returns false and plays nothing more, so boss music
		// is printed once.
		Assert.False(sm.playMusic("boss"));
		Assert.Equal(1, count("sound: music boss"));
		Assert.Equal(3, count("sound: beep"));
	}

	[Fact]
	public void popupIgnoresCloseWhileOpeningAndTransitionASecondFadeIn () {
		TestGame.start();
		// A close tapped in the same frame the popup opens is ignored, and the popup stays open.
		TestGame.run("frames 400", "tap \"settings button\"", "tap \"close button\"", "frames 10");
		PopupWindow popup = find("settings popup").GetComponent<PopupWindow>();
		Assert.True(popup.isOpen());
		TestGame.run("tap \"close button\"", "frames 1");
		Assert.False(popup.isOpen());

		TransitionController t = find("transition").GetComponent<TransitionController>();
		// The first fade in is the one that runs: after 40 frames the ending loads and the level
		// select request is dropped.
		t.fadeIn(TransitionController.SCENE.ENDING, false, false);
		t.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
		TestGame.run("frames 40");
		Assert.Equal("ending", EngineHost.activeScene);
	}
}
