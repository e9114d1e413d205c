/*
 * Runs the level-select screen. It builds a horizontal row of level nodes under a scroller, lets
 * the player move through them with arrow buttons or a drag that has momentum and then snaps into
 * place, and starts a level, switches level pack or leaves through the transition controller.
 * Start reads static flags that outlive the scene load and arms frame-count timers. FixedUpdate
 * then advances those timers in a fixed order: tick pop, star flight, star landing, auto-scroll,
 * reveal and shake. Update ignores gameplay input while any of them runs, and an open popup takes
 * over both loops. A locked level that directly follows a level in state 1 can be unlocked by a
 * rewarded video, or directly when ads are removed, once more than 3600 seconds have passed since
 * a timestamp stored in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;

public class LevelSelect : MonoBehaviour {
	/// <summary>
	/// Records which alt state the achievements button shows, so Update calls setAltState only when
	/// the sign-in status flips. It starts true, so a signed-out player triggers the switch on the
	/// first frame.
	/// </summary>
	bool achievementsShowsSignedIn = true;

	public TransitionController transition;

	public Canvas canvas;

	[ContextMenu("Sort Frames by Name")]
	void DoSortFrames()
	{
		// Editor context-menu action that sorts the four frame arrays by asset name, because the
		// animation code picks frames by array position.
		System.Array.Sort (smallCubesSprites, delegate(Sprite a, Sprite b){ return a.name.CompareTo (b.name); });
		System.Array.Sort (bigCubesSprites, delegate(Sprite a, Sprite b){ return a.name.CompareTo (b.name); });
		System.Array.Sort (revealSprites, delegate(Sprite a, Sprite b){ return a.name.CompareTo (b.name); });
		System.Array.Sort (starLandingSprites, delegate(Sprite a, Sprite b){ return a.name.CompareTo (b.name); });

		Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
	}

	public SimpleButton leftButton;
	public SimpleButton rightButton;
	public SimpleButton selectButton;

	public SimpleButton AR_levelPackButton;
	public SimpleButton normalLevelPackButton;

	public SimpleButton googlePlayButton;

	public SimpleButton achievementsButton;

	public SimpleButton backButton;

	public GameObject normalLevelsText, ARLevelsText;
	public GameObject AR_corner;

	public PopupWindow ARPopup;
	public SimpleButton ARPopupYesButton;
	public SimpleButton ARPopupNoButton;

	public Sprite[] revealSprites;
	public Sprite[] ARButtonSprites;

	public Sprite[] starRotatingSprites;
	public GameObject travellingStar;

	public GameObject background;
	public GameObject topHeader, bottomHeader;

	public GameObject levelScroller;
	public GameObject levelNode_pef;

	public Sprite[] smallCubesSprites;
	public Sprite[] bigCubesSprites;

	public GameObject smallCube_pref;
	public GameObject bigCube_pref;

	/// <summary>
	/// One button per level, filled by createLevelNodes. The index equals the level number, and
	/// every animation looks nodes up through it.
	/// </summary>
	SimpleButton[] levelButtons;
	GameObject[] smallCubes = new GameObject[TOTAL_SMALL_CUBES];
	GameObject[] bigCubes = new GameObject[TOTAL_BIG_CUBES];

	public TextComponent levelName;

	/// <summary>
	/// Tick pop-in scale per fixed step, multiplied by 3 when applied. There are 12 entries, so the
	/// tick animates for 12 steps after completionTimer reaches 30.
	/// </summary>
	float[] tickScales = new float[] {0.5f, 0.65f, 0.8f, 0.95f, 1.1f, 1.1f, 1.1f, 1.04f, 0.97f, 0.9f, 0.95f, 1.0f};

	int selectedLevel;
	bool movingFromButton;

	const int TOTAL_SMALL_CUBES = 16;
	const int TOTAL_BIG_CUBES = 8;

	int timer;

	bool holdingMouse;
	float xMouseStart;

	/// <summary>
	/// True once the scroller sits exactly on selectedLevel. Arrow presses, drags and auto-scroll
	/// clear it so the snap code in FixedUpdate glides the row back.
	/// </summary>
	bool closeEnough = true;
	float scrollCurrentVel, scrollCurrentVel_last;
	/// <summary>
	/// Select bounce scales, read as scales[levelScaleTimer-1] while the timer runs from 1 to 8.
	/// </summary>
	float[] scales = new float[] {1.1f, 1.15f, 1.2f, 1.22f, 1.22f, 1.2f, 1.1f, 1.0f};
	/// <summary>
	/// Spacing between nodes, reassigned in createLevelNodes: 400 in AR mode, 350 otherwise. A
	/// scroller x of -selectedLevel*LEVEL_GAP centres that level.
	/// </summary>
	private float LEVEL_GAP = 350f;

	/// <summary>
	/// Set once the pointer has moved more than 12 units from where the touch began. It blocks
	/// level-button taps and keeps the name hidden during the drag.
	/// </summary>
	bool hasDetectedScroll;
	Vector2 touchPos_start;

	string levelName_last;

	int completionTimer;

	/// <summary>
	/// These flags are static, so they keep their values when the scene is reloaded. Start consumes
	/// levelToComplete and starToTravel, and FixedUpdate consumes levelToReveal at the end of the
	/// auto-scroll.
	/// </summary>
	public static bool levelToComplete = false;
	public static bool starToTravel;
	int starTravelTimer;
	Vector3 starTargetPos;
	float starTravelFactor;

	int starLandingTimer;
	public Sprite[] starLandingSprites;

	int autoScrollTimer;
	public static bool levelToReveal;
	int revealAnimTimer;
	GameObject revealObj;

	int levelShakeTimer;
	int levelToShake;

	int levelScaleTimer;

	/// <summary>
	/// Assigned in Start.
	/// </summary>
	public static LevelSelect instance;

	public GameObject unityArCameraManager;

	public GameObject ARPopupVideo;
	int ARPopupTimer;

	string placementId = "rewardedVideo";

	public Sprite watchAdSpriteUp;
	public Sprite watchAdSpriteDown;
	public Sprite watchAdGreyedSpriteUp;
	public Sprite watchAdGreyedSpriteDown;

	public Sprite unlockSpriteUp;
	public Sprite unlockSpriteDown;
	public Sprite unlockGreyedSpriteUp;
	public Sprite unlockGreyedSpriteDown;

	public PopupWindow unlockUnavailablePopup;
	public SimpleButton unlockUnavailableCloseButton;

	bool videoAdIsAvailable;
	bool unlockTimeHasPassed;

	// Use this for initialization
	void Start () 
	{
		// Ad readiness is sampled only here. After that, videoAdIsAvailable is only ever cleared,
		// when the ad is shown.
		instance = this;

		Debug.Log("isInitialized: " + Advertisement.isInitialized);
		Debug.Log("IsReady: " + Advertisement.IsReady(placementId));

		if(Advertisement.isInitialized && Advertisement.IsReady(placementId))
		{
			videoAdIsAvailable = true;
		}

		// Whole seconds since a fixed reference instant. resetUnlockTimer uses the same instant,
		// so stored and current values are comparable.
		DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		int t = (int) (DateTime.UtcNow - epochStart).TotalSeconds;

		// A missing key is seeded with 0, so on a first run t minus 0 is far above 3600 and an
		// unlock is available at once.
		if(!PlayerPrefs.HasKey("unlock timer"))
		{
			PlayerPrefs.SetInt("unlock timer", 0);
			PlayerPrefs.Save();
		}

		// Example: stored 1000 and now 4700 gives a gap of 3700, which is above 3600, so an unlock
		// is allowed. The check happens only when the scene starts.
		if(t - PlayerPrefs.GetInt("unlock timer") > 3600)
		{
			unlockTimeHasPassed = true;
		}else{
			unlockTimeHasPassed = false;
		}

		// Sized before createLevelNodes fills it and before any code indexes it.
		levelButtons = new SimpleButton[GlobalSettings.getInstance().getTotalLevels()];

		// FixedUpdate, which drives every animation on this screen, does not run while timeScale
		// is 0.
		Time.timeScale = 1;

		float BG_RATIO = 1.775f;
		// RATIO is height over width. For 1080x1920 it is about 1.778, RATIO_DIVIDE is about 0.998
		// and the size is about 189.3. For 1536x2048 it is about 1.333 and the size is about 142.
		float RATIO = 1.0f * Screen.height / Screen.width;
		float RATIO_DIVIDE = BG_RATIO / RATIO;
		Camera.main.orthographicSize = 189 / RATIO_DIVIDE;

		// Headers sit 80 units inside half of the 640-wide canvas height. At RATIO 1.775 this
		// gives 488. At RATIO 1.333 it gives about 346.7, which the clamp lifts to 390.
		float TOP_HEADER_POSITION = (640 * RATIO / 2) - 80;
		TOP_HEADER_POSITION = Mathf.Clamp (TOP_HEADER_POSITION, 390, 1000);
		float BOTTOM_HEADER_POSITION = -(640 * RATIO / 2) + 80;
		BOTTOM_HEADER_POSITION = Mathf.Clamp (BOTTOM_HEADER_POSITION, -1000, -390);

		topHeader.GetComponent<RectTransform>().localPosition = new Vector3(0, TOP_HEADER_POSITION, 0);
		bottomHeader.GetComponent<RectTransform>().localPosition = new Vector3(0, BOTTOM_HEADER_POSITION, 0);

		levelName.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0, TOP_HEADER_POSITION - 300, 0);

		selectedLevel = GlobalSettings.getInstance().readCurrentLevel();

		// Must run before the completion block below, which relies on the level number read before
		// previousLevel.
		createLevelNodes();

		SoundManager.getInstance().playMusic(SoundManager.MUSIC.INTRO, 0.9f, 0, true);

		// createLevelNodes has already run with the pre-completion level number. previousLevel
		// then moves the screen back to the completed level, and the auto-scroll later calls
		// nextLevel to advance again. completionTimer = 1 starts the tick animation in
		// FixedUpdate.
		if(levelToComplete)
		{
			completionTimer = 1;
			levelToComplete = false;
			GlobalSettings.getInstance().previousLevel();
			selectedLevel = GlobalSettings.getInstance().readCurrentLevel();

			if(selectedLevel == 1 || selectedLevel == 5 || selectedLevel == 13)
			{
				GameServices.requestInAppReview();
			}
		}

		if(selectedLevel == GlobalSettings.getInstance().getTotalLevels()-1)
		{
			GameServices.requestInAppReview();
		}

		// Runs before the scroller is moved below, so it captures level 0's star position while
		// the scroller is still where the scene placed it.
		if(starToTravel)
		{
			starStartsTravelling();
			starToTravel = false;
		}

		// Puts the scroller on the selected level immediately, so the screen opens already settled
		// with closeEnough true.
		float contentPosX = -selectedLevel * LEVEL_GAP;
		levelScroller.GetComponent<RectTransform>().localPosition = new Vector3(contentPosX, 0, 0);

		updateButtons();

		setLevelNameActive(selectedLevel, true);

		if(!GlobalSettings.AR_MODE)
		{
			createBackgroundCubes();
		}else{
			background.SetActive(false);
		}

		// With AR available, the button for the other pack is shown and a label for the current
		// pack. In normal mode the AR popup is scheduled once, remembered by a PlayerPrefs key.
		// ARPopupTimer = 1 starts its countdown in FixedUpdate, and Update ignores all input while
		// that countdown runs.
		if(GlobalSettings.AR_IS_SUPPORTED)
		{
			AR_levelPackButton.setActive(!GlobalSettings.AR_MODE);
			ARLevelsText.SetActive(GlobalSettings.AR_MODE);

			normalLevelPackButton.setActive(GlobalSettings.AR_MODE);
			normalLevelsText.SetActive(!GlobalSettings.AR_MODE);

			if(!GlobalSettings.AR_MODE && !PlayerPrefs.HasKey("seen AR popup"))
			{
				ARPopupTimer = 1;
				PlayerPrefs.SetInt("seen AR popup", 1);
				PlayerPrefs.Save();
			}
		}else{
			AR_levelPackButton.setActive(false);
			normalLevelPackButton.setActive(false);
			googlePlayButton.setActive(true);

			achievementsButton.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(79, -20, 0);
		}

		Camera.main.GetComponent<UnityEngine.XR.iOS.UnityARVideo>().enabled = GlobalSettings.AR_MODE;
		Camera.main.GetComponent<UnityARCameraNearFar>().enabled = GlobalSettings.AR_MODE;

		GlobalSettings.hasExitedLastLevel = true;

		if(GlobalSettings.AR_MODE)
			GameServices.TrackScreenView("Level Select: AR mode");
		else
			GameServices.TrackScreenView("Level Select: normal mode");

		// Called last, after both unlock flags have been computed.
		setUnlockStateButton();
	}

	/// <summary>
	/// Stores the current seconds value, which restarts the 3600-second wait that Start checks.
	/// </summary>
	void resetUnlockTimer()
	{
		DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		int t = (int) (DateTime.UtcNow - epochStart).TotalSeconds;

		PlayerPrefs.SetInt("unlock timer", t);
	}

	/// <summary>
	/// Picks the select button's alternate sprites. With ads removed it uses unlock art, greyed
	/// until the wait has passed. Otherwise it uses watch-ad art, greyed unless the wait has passed
	/// and an ad was ready. updateButtons switches the button to this alt state only for a locked
	/// level that follows a level in state 1.
	/// </summary>
	void setUnlockStateButton()
	{
		if(AdsManager.instance != null && AdsManager.instance.AreAdsRemoved())
		{
			if(unlockTimeHasPassed)
			{
				selectButton.setAltSprite(unlockSpriteUp, unlockSpriteDown);
			}else{
				selectButton.setAltSprite(unlockGreyedSpriteUp, unlockGreyedSpriteDown);
			}
		}else{
			if(unlockTimeHasPassed && videoAdIsAvailable)
			{
				selectButton.setAltSprite(watchAdSpriteUp, watchAdSpriteDown);
			}else{
				selectButton.setAltSprite(watchAdGreyedSpriteUp, watchAdGreyedSpriteDown);
			}
		}
	}

	/// <summary>
	/// Does nothing while the reveal animation plays. unlockSelectedLevel therefore hides the name
	/// before starting the reveal.
	/// </summary>
	void setLevelNameActive(int index, bool active)
	{
		if(revealAnimTimer > 0)return;

		GameObject level = levelButtons[index].gameObject;

		if(active)
		{
			// The displayed text comes from selectedLevel. A locked level after a level in state 1
			// shows "UNLOCK/", any other locked level shows "???", and every other level shows its
			// upper-cased name.
			string name = GlobalSettings.getInstance().getLevelData(selectedLevel).name.ToUpper();
			// FixedUpdate calls this every step while the row settles. Re-setting the text only
			// when the name changed or the effect isn't appearing keeps the effect from restarting
			// each step.
			if(name != levelName_last || !levelName.gameObject.GetComponent<TextArcadeEffect>().isAppearing())
			{
				if(GlobalSettings.getInstance().getLevelUnlocked(selectedLevel) == 0)
				{
					if(selectedLevel >= 1 && GlobalSettings.getInstance().getLevelUnlocked(selectedLevel-1) == 1)
					{
						levelName.setStringValue("UNLOCK/");
					}else{
						levelName.setStringValue("???");
					}
				}else{
					levelName.setStringValue(GlobalSettings.getInstance().getLevelData(selectedLevel).name.ToUpper());
				}
				levelName.gameObject.GetComponent<TextArcadeEffect>().appear();
			}
			// Records the real name even when a placeholder is shown. unlockSelectedLevel clears
			// it to force a refresh.
			levelName_last = name;
		}else{
			levelName.gameObject.GetComponent<TextArcadeEffect>().disappear();
		}
	}

	/// <summary>
	/// Instantiates one node per level at x = i*LEVEL_GAP and styles it by unlock state. State 0
	/// gets a grey icon that can't be clicked. State 1 gets a coloured icon without a tick. State 2
	/// gets a coloured icon with a tick. The children are found by the names "tick", "level img"
	/// and "star".
	/// </summary>
	void createLevelNodes()
	{

		if (GlobalSettings.AR_MODE) {
			LEVEL_GAP = 400;
		} else {
			LEVEL_GAP = 350;
		}

		for(int i = 0; i < GlobalSettings.getInstance().getTotalLevels(); i ++)
		{
			GameObject levelNode = GameObject.Instantiate(levelNode_pef);
			levelNode.SetActive(true);
			levelNode.transform.SetParent(levelScroller.transform);
			levelNode.GetComponent<RectTransform>().localPosition = new Vector3(i * LEVEL_GAP, 0, 0);
			levelNode.transform.localScale = new Vector3(1, 1, 1);

			GlobalSettings.LEVEL_DATA ld = GlobalSettings.getInstance().getLevelData(i);

			Transform tick = levelNode.transform.Find("tick");
			Transform level = levelNode.transform.Find("level img");
			Transform star = levelNode.transform.Find("star");

			if(GlobalSettings.getInstance().getLevelUnlocked(i) == 0)
			{
				level.GetComponent<Image>().sprite = ld.levelIconGrey;

				tick.gameObject.SetActive(false);
				star.gameObject.SetActive(false);

				level.gameObject.GetComponent<SimpleButton>().setClickable(false);
			}
			if(GlobalSettings.getInstance().getLevelUnlocked(i) == 1)
			{
				// The level waiting to be revealed stays grey with its button disabled. The shake
				// animation re-enables it when it ends.
				if(levelToReveal && i == selectedLevel)
				{
					level.GetComponent<Image>().sprite = ld.levelIconGrey;
					level.gameObject.GetComponent<SimpleButton>().enabled = false;
				}else
				{
					level.GetComponent<Image>().sprite = ld.levelIcon;
				}

				tick.gameObject.SetActive(false);
				star.gameObject.SetActive(GlobalSettings.getInstance().hasCollectedStar(i));
			}
			if(GlobalSettings.getInstance().getLevelUnlocked(i) == 2)
			{
				level.GetComponent<Image>().sprite = ld.levelIcon;

				// Hides the star that is about to fly in. When a completion is pending, the
				// completed level is selectedLevel-1. For example, if the current level reads 4,
				// node 3 is the one affected, and Start then moves selectedLevel back to 3.
				if(starToTravel && ((levelToComplete && i == selectedLevel-1) || (!levelToComplete && i == selectedLevel)))
				{
					star.gameObject.SetActive(false);
				}else{
					star.gameObject.SetActive(GlobalSettings.getInstance().hasCollectedStar(i));
				}

				// The completed level's tick is hidden so the completion animation can pop it in.
				if(levelToComplete && i == selectedLevel-1)
				{
					tick.gameObject.SetActive(false);
				}else{
					tick.gameObject.SetActive(true);
				}
			}
			levelButtons[i] = level.gameObject.GetComponent<SimpleButton>();

			level.GetComponent<Image>().SetNativeSize();
		}
	}

	/// <summary>
	/// Scatters the cubes at random within ±320 on both axes. They are parented to the scroller's
	/// parent so they don't scroll, and given sibling index 0 so they draw behind it.
	/// </summary>
	void createBackgroundCubes()
	{
		float RATIO = 1.0f * Screen.height / Screen.width;
		float TOP_HEADER_POSITION = 640 * RATIO;

		for(int i = 0; i < TOTAL_SMALL_CUBES; i ++)
		{
			smallCubes[i] = GameObject.Instantiate(smallCube_pref);
			smallCubes[i].name = "cube small";
			smallCubes[i].transform.SetParent(levelScroller.transform.parent);
			smallCubes[i].transform.rotation = transform.rotation;

			smallCubes[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-320f, 320f), UnityEngine.Random.Range (-320f, 320f), 0);

			smallCubes[i].transform.SetSiblingIndex(0);
			smallCubes[i].transform.localScale = new Vector3(1, 1, 1);
		}
		for(int i = 0; i < TOTAL_BIG_CUBES; i ++)
		{
			bigCubes[i] = GameObject.Instantiate(bigCube_pref);
			bigCubes[i].name = "cube big";
			bigCubes[i].transform.SetParent(levelScroller.transform.parent);
			bigCubes[i].transform.rotation = transform.rotation;

			bigCubes[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-320f, 320f), UnityEngine.Random.Range(-320f, 320f), 0);
			bigCubes[i].transform.SetSiblingIndex(0);
			bigCubes[i].transform.localScale = new Vector3(1, 1, 1);
		}
	}

	/// <summary>
	/// Per-frame input. Order matters: the AR popup countdown blocks everything, open popups take
	/// their own buttons only, running animations block the rest, and the bounce runs before the
	/// transition check so that check doesn't cut it off.
	/// </summary>
	public void Update()
	{
		if(ARPopupTimer > 0)return;

		if(ARPopup.isOpen())
		{
			if(ARPopupNoButton.isPressed())
			{
				ARPopup.close();
			}
			if(ARPopupYesButton.isPressed())
			{
				GlobalSettings.getInstance().setAREnabled(true);
				transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);

				ARPopup.close();
			}
			return;
		}

		if(unlockUnavailablePopup.isOpen())
		{
			if(unlockUnavailableCloseButton.isPressed())
			{
				unlockUnavailablePopup.close();
			}
			return;
		}

		if(revealAnimTimer > 0 || starTravelTimer > 0 || starLandingTimer > 0 || completionTimer > 0 || autoScrollTimer > 0)
			return;

		if(GameServices.IsPlayerSignedIn())
		{
			if(!achievementsShowsSignedIn)
			{
				achievementsButton.setAltState(false, true);
				achievementsShowsSignedIn = true;
			}
		}
		else
		{
			if(achievementsShowsSignedIn)
			{
				achievementsButton.setAltState(true, true);
				achievementsShowsSignedIn = false;
			}
		}

		if(levelScaleTimer > 0)
		{
			// Bounces the chosen level. The timer runs from 1 to 8 through scales, plays the sound
			// when it reaches 3 and resets at 9. It counts rendered frames, not fixed steps.
			GameObject level = levelButtons[selectedLevel].gameObject;
			float a = scales[levelScaleTimer-1] * 3;
			level.GetComponent<RectTransform>().localScale = new Vector3(a, a, a);
			levelScaleTimer++;
			if(levelScaleTimer == 3)
			{
				SoundManager.getInstance().playSound("level bounce", 0.5f, false, 8);
			}
			if(levelScaleTimer == 9)
			{
				levelScaleTimer = 0;
			}
		}

		if(transition.phase != TransitionController.PHASE.NONE)return;

		// Hide the current name, then step and clamp. movingFromButton makes FixedUpdate zero the
		// drag velocity so only the snap code moves the row.
		if(leftButton.isPressed())
		{
			setLevelNameActive(selectedLevel, false);
			selectedLevel --;
			if(selectedLevel < 0)selectedLevel = 0;
			closeEnough = false;
			movingFromButton = true;
			updateButtons();
		}
		if(rightButton.isPressed())
		{
			setLevelNameActive(selectedLevel, false);
			selectedLevel ++;
			if(selectedLevel > GlobalSettings.getInstance().getTotalLevels()-1)selectedLevel = GlobalSettings.getInstance().getTotalLevels()-1;
			closeEnough = false;
			movingFromButton = true;
			updateButtons();
		}
		// An unlocked level starts the game. A locked level that follows a level in state 1 is
		// unlocked directly when ads are removed, or through a rewarded video otherwise. In both
		// cases it is blocked by the popup until the wait has passed.
		if(selectButton.isPressed())
		{
			if(GlobalSettings.getInstance().getLevelUnlocked(selectedLevel) > 0)
			{
				GlobalSettings.getInstance().setCurrentLevel(selectedLevel);
				transition.fadeIn(TransitionController.SCENE.GAME, true, true);
				levelScaleTimer = 1;
			}else{
				if(selectedLevel >= 1 && GlobalSettings.getInstance().getLevelUnlocked(selectedLevel-1) == 1)
				{
					if(AdsManager.instance != null && AdsManager.instance.AreAdsRemoved())
					{
						if(unlockTimeHasPassed)
						{
							unlockSelectedLevel();
						}else{
							unlockUnavailablePopup.open();
						}
					}else{
						if(unlockTimeHasPassed && videoAdIsAvailable)
						{
							// Cleared before showing, so the button greys out and can't start a
							// second video. The outcome is passed to AdResult.
							videoAdIsAvailable = false;
							setUnlockStateButton();
							updateButtons();
							if(Advertisement.isInitialized && Advertisement.IsReady(placementId))
							{
								Advertisement.Show(placementId, new ShowOptions {
									resultCallback = result => {
										switch (result)
										{
										case ShowResult.Finished:
											AdResult.VideoWatched();
											break;
										case ShowResult.Skipped:
											AdResult.VideoNotWatched();
											break;
										case ShowResult.Failed:
											AdResult.VideoNotWatched();
											break;
										}
									}
								});
							}
						}else{
							unlockUnavailablePopup.open();
						}
					}
				}
			}
		}

		if(AR_levelPackButton.isPressed())
		{
			GlobalSettings.getInstance().setAREnabled(true);
			transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
			return;
		}
		if(normalLevelPackButton.isPressed())
		{
			GlobalSettings.getInstance().setAREnabled(false);
			transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
			return;
		}
		if(backButton.isPressed())
		{
			transition.fadeIn(TransitionController.SCENE.TITLE_SCREEN, true, true);
		}

		if(achievementsButton.isPressed())
		{
			GameServices.ShowAchievements();
		}

		if(googlePlayButton.isPressed())
		{
			if(GameServices.IsPlayerSignedIn())
			{
				GameServices.ShowSignOutConfirm("GoogleSignOutListener", "SignOut");
			}else{
				GameServices.ForceSignIn(null);
			}
		}

		// Taps on level icons are ignored once a drag is detected. Only a tap on the
		// already-centred, unlocked level starts it.
		if(!hasDetectedScroll)
		{
			for
			(
				int i = 0;
				i < GlobalSettings.getInstance().getTotalLevels();
				i ++
			)
			{
				if(levelButtons[i].isPressed())
				{
					if(selectedLevel == i && GlobalSettings.getInstance().getLevelUnlocked(i) > 0)
					{
						GlobalSettings.getInstance().setCurrentLevel(selectedLevel);
						transition.fadeIn(TransitionController.SCENE.GAME, true, true);
						levelScaleTimer = 1;
					}
				}
			}
		}

		if(Input.GetMouseButtonDown(0))
		{
			// Converts the press to canvas y on a 1136-high reference. At RATIO 1.775,
			// CANVAS_HEIGHT is 1136, RATIO_DIVIDE is 1 and y = mouseY - 568. A drag starts only in
			// the band between the two headers.
			float RATIO = 1.0f * Screen.height / Screen.width;
			float CANVAS_HEIGHT = 640 * RATIO;
			float RATIO_DIVIDE = 1136 / CANVAS_HEIGHT;
			float y = (getMouseScreen().y - (1136 / 2)) / RATIO_DIVIDE;
			if(y > bottomHeader.GetComponent<RectTransform>().localPosition.y + 164)
			{
				if(y < topHeader.GetComponent<RectTransform>().localPosition.y - 161)
				{
					holdingMouse = true;
					xMouseStart = getMouseScreen().x;
				}
			}
			hasDetectedScroll = false;
			touchPos_start = getMouseScreen();
		}
		if(Input.GetMouseButtonUp(0))
		{
			if(holdingMouse)
			{
				// Averages the last two per-step velocities to smooth the fling on release.
				scrollCurrentVel = (scrollCurrentVel + scrollCurrentVel_last) / 2;
			}
			holdingMouse = false;
			updateButtons();
		}

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			transition.fadeIn(TransitionController.SCENE.TITLE_SCREEN, true, true);
		}
	}

	public void unlockSelectedLevel()
	{
		// Clearing the cached name forces setLevelNameActive to refresh the label once the reveal
		// ends.
		levelName_last = String.Empty;

		setLevelNameActive(selectedLevel, false);
		// revealLevel assigns revealObj, so it must run before revealObj is activated.
		revealLevel(selectedLevel);
		revealAnimTimer = 1;
		levelShakeTimer = 1;
		revealObj.SetActive(true);
		levelToShake = selectedLevel;

		SoundManager.getInstance().playSound("level reveal", 0.9f, false, 8);

		// Marks the level as state 1 and restarts the 3600-second wait. The button is then greyed
		// until the next scene start.
		GlobalSettings.getInstance().setLevelUnlocked(selectedLevel, 1);
		updateButtons();
		resetUnlockTimer();

		unlockTimeHasPassed = false;
		setUnlockStateButton();
		updateButtons();
	}
	
	/// <summary>
	/// Arrows are disabled at either end of the row. The select button is enabled for any unlocked
	/// level, enabled in alt state for a level that can be unlocked, and disabled otherwise.
	/// </summary>
	void updateButtons()
	{
		Debug.Log("update buttons");
		if(selectedLevel == 0)
		{
			leftButton.setClickable(false);
		}else{
			leftButton.setClickable(true);
		}
		if(selectedLevel == GlobalSettings.getInstance().getTotalLevels()-1)
		{
			rightButton.setClickable(false);
		}else{
			rightButton.setClickable(true);
		}

		if(GlobalSettings.getInstance().getLevelUnlocked(selectedLevel) > 0)
		{
			selectButton.setAltState(false, true);
			selectButton.setClickable(true);
		}else if(selectedLevel >= 1 && GlobalSettings.getInstance().getLevelUnlocked(selectedLevel - 1) == 1)
		{
			selectButton.setAltState(true, true);
			selectButton.setClickable(true);
		}else{
			selectButton.setAltState(false, true);
			selectButton.setClickable(false);
		}
	}

	void updateCubes()
	{
		for(int i = 0; i < TOTAL_SMALL_CUBES; i ++)
		{
			// Moves to a new frame every 6 fixed steps and cycles indices 0–9, so each cube array
			// needs at least 10 sprites.
			smallCubes[i].GetComponent<Image>().sprite = smallCubesSprites[(timer/6)%10];
		}
		for(int i = 0; i < TOTAL_BIG_CUBES; i ++)
		{
			bigCubes[i].GetComponent<Image>().sprite = bigCubesSprites[(timer/6)%10];
		}
	}

	/// <summary>
	/// Swaps the icon to colour and caches the node's "reveal" child for the reveal animation.
	/// </summary>
	void revealLevel(int i)
	{
		GameObject level = levelButtons[i].gameObject;

		level.GetComponent<Image>().sprite = GlobalSettings.getInstance().getLevelData(i).levelIcon;

		GameObject levelNode = level.transform.parent.gameObject;

		revealObj = levelNode.transform.Find("reveal").gameObject;
	}

	/// <summary>
	/// Fixed-step animation and scrolling. The AR popup countdown activates the video at 20 and
	/// opens the popup at 40, and nothing else advances meanwhile. The completion tick leads into
	/// auto-scroll, star travel leads into landing, and auto-scroll waits for all three to finish.
	/// </summary>
	public void FixedUpdate()
	{
		if(ARPopupTimer > 0)
		{
			ARPopupTimer++;

			if(ARPopupTimer == 20)
			{
				ARPopupVideo.SetActive(true);
			}

			if(ARPopupTimer == 40)
			{
				ARPopup.open();
				ARPopupTimer = 0;
			}
			return;
		}

		if(ARPopup.isOpen())
		{
			return;
		}

		if(unlockUnavailablePopup.isOpen())
		{
			return;
		}

		if(transition.phase != TransitionController.PHASE.NONE)return;

		if(AR_levelPackButton.gameObject.activeInHierarchy && !AR_levelPackButton.isDown())
		{
			// Animates the AR pack button through ARButtonSprites unless it is held down.
			AR_levelPackButton.gameObject.GetComponent<Image>().sprite = ARButtonSprites[timer % ARButtonSprites.Length];
		}

		// Waits until the timer reaches 30, then shows the tick and scales it through tickScales.
		// At 30 it uses index 0, so scale 1.5. At 42 the table is exhausted, the sound plays and
		// auto-scroll starts.
		if(completionTimer > 0)
		{
			completionTimer ++;
			if(completionTimer>=30)
			{
				GameObject level = levelButtons[selectedLevel].gameObject;
				GameObject levelNode = level.transform.parent.gameObject;
				GameObject tick = levelNode.transform.Find("tick").gameObject;
				tick.SetActive(true);
				if(completionTimer-30 < tickScales.Length)
				{
					float a = tickScales[completionTimer-30] * 3;
					tick.transform.localScale = new Vector3(a, a, a);
				}else{
					completionTimer = 0;
					SoundManager.getInstance().playSound("level complete", 0.6f, false);
					autoScrollTimer = 1;
				}
			}
		}

		if(starTravelTimer > 0)
		{
			starTravelTimer ++;
			// After a 40-step wait the star moves 15 units per step toward its target. The x part
			// of the normalised direction is scaled by starTravelFactor, which grows by 18/960 =
			// 0.01875 per step, so the path starts vertical and reaches full sideways motion after
			// about 54 steps.
			if(starTravelTimer > 40)
			{
				Vector3 starVel = (starTargetPos-travellingStar.GetComponent<RectTransform>().position) / 12;
				starVel.Normalize();
				starVel.x *= starTravelFactor;
				starVel *= 15;

				travellingStar.GetComponent<RectTransform>().position += starVel;
				float dist = (starTargetPos-travellingStar.GetComponent<RectTransform>().position).sqrMagnitude;

				travellingStar.GetComponent<Image>().sprite = starRotatingSprites[starTravelTimer % starRotatingSprites.Length];

				// Within 8 units (squared distance below 64) the star snaps onto the target, the
				// flyer hides, the node's own star appears and the landing animation starts.
				if(dist < 8 * 8)
				{
					travellingStar.GetComponent<RectTransform>().position = starTargetPos;
					starTravelTimer = 0;

					starLandingTimer = 1;

					travellingStar.SetActive(false);

					GameObject level = levelButtons[selectedLevel].gameObject;
					GameObject levelNode = level.transform.parent.gameObject;
					GameObject star = levelNode.transform.Find("star").gameObject;
					star.SetActive(true);

					SoundManager.getInstance().playSound("star popup land", 0.7f, false);
				}
				starTravelFactor += 18.0f/(16*60);
				if(starTravelFactor > 1)starTravelFactor = 1;
			}
		}

		if(starLandingTimer > 0)
		{
			GameObject level = levelButtons[selectedLevel].gameObject;
			GameObject levelNode = level.transform.parent.gameObject;
			GameObject star = levelNode.transform.Find("star").gameObject;

			// Each landing frame shows for two steps. With 4 sprites the timer runs from 1 to 8
			// and stops at 9.
			star.GetComponent<Image>().sprite = starLandingSprites[(starLandingTimer-1) / 2];

			starLandingTimer ++;

			if((starLandingTimer-1) / 2 == starLandingSprites.Length)
			{
				starLandingTimer = 0;
			}
		}

		if(completionTimer == 0 && starTravelTimer == 0 && starLandingTimer == 0 && autoScrollTimer > 0)
		{
			autoScrollTimer ++;

			// At 20 the level advances through GlobalSettings and the row is marked unsettled, so
			// the snap code glides to the next node. At 60 any pending reveal starts.
			if(autoScrollTimer == 20)
			{
				closeEnough = false;
				movingFromButton = true;
				GlobalSettings.getInstance().nextLevel();
				selectedLevel = GlobalSettings.getInstance().levelNumber;
				setLevelNameActive(selectedLevel, false);
			}

			if(autoScrollTimer == 60)
			{
				autoScrollTimer = 0;

				if(levelToReveal)
				{
					levelToReveal = false;
					revealLevel(selectedLevel);
					revealAnimTimer = 1;
					levelShakeTimer = 1;
					revealObj.SetActive(true);
					levelToShake = selectedLevel;
					SoundManager.getInstance().playSound("level reveal", 0.9f, false, 8);
				}
			}
		}

		if(revealAnimTimer > 0)
		{
			// One reveal frame per step, then the overlay is hidden.
			if(revealAnimTimer - 1 < revealSprites.Length)
			{
				revealObj.GetComponent<Image>().sprite = revealSprites[revealAnimTimer - 1];

				revealAnimTimer ++;

			}else{
				revealAnimTimer = 0;
				revealObj.SetActive(false); 
			}
		}

		if(levelShakeTimer > 0)
		{
			GameObject level = levelButtons[levelToShake].gameObject;

			// The level circles with radius 22 - t/1.5 at t radians, so the radius shrinks to 0 at
			// t = 33. The level is then re-centred and its button re-enabled.
			float amp = 22 - levelShakeTimer/1.5f;
			float xVal = Mathf.Cos(levelShakeTimer/1) * amp;
			float yVal = Mathf.Sin(levelShakeTimer/1) * amp;

			level.GetComponent<RectTransform>().localPosition = new Vector3(xVal, yVal, 0);

			levelShakeTimer ++;

			if(amp <= 0)
			{
				levelShakeTimer = 0;
				level.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);

				levelButtons[levelToShake].setClickable(true);

				levelButtons[levelToShake].enabled = true;
			}
		}

		if(movingFromButton)
		{
			scrollCurrentVel = 0;
		}
		// While dragging, velocity is the pointer's x change since the last step. It is cut to a
		// quarter when the row is past either end, giving a rubber-band feel.
		if(holdingMouse)
		{
			scrollCurrentVel_last = scrollCurrentVel;
			scrollCurrentVel = getMouseScreen().x - xMouseStart;

			if((touchPos_start - getMouseScreen()).magnitude > 12)
			{
				hasDetectedScroll = true;
			}

			if(levelScroller.GetComponent<RectTransform>().localPosition.x > 0)
				scrollCurrentVel /= 4;
			if(levelScroller.GetComponent<RectTransform>().localPosition.x < ((GlobalSettings.getInstance().getTotalLevels()-1) * -LEVEL_GAP))
				scrollCurrentVel /= 4;

			xMouseStart = getMouseScreen().x;

			levelScroller.GetComponent<RectTransform>().localPosition += new Vector3(scrollCurrentVel, 0, 0);

			closeEnough = false;

			getClosestLevelFromScrollPosition();
			setLevelNameActive(selectedLevel, !hasDetectedScroll);
		}else{
			scrollCurrentVel_last = scrollCurrentVel;
			if(!movingFromButton)
			{
				// After release, velocity decays by 5% per step, with the same quarter cut past
				// the ends.
				scrollCurrentVel *= 0.95f;
				if(levelScroller.GetComponent<RectTransform>().localPosition.x > 0)
					scrollCurrentVel /= 4;
				if(levelScroller.GetComponent<RectTransform>().localPosition.x < ((GlobalSettings.getInstance().getTotalLevels()-1) * -LEVEL_GAP))
					scrollCurrentVel /= 4;

				levelScroller.GetComponent<RectTransform>().localPosition += new Vector3(scrollCurrentVel, 0, 0);

				getClosestLevelFromScrollPosition();
			}
			if(Mathf.Abs(scrollCurrentVel_last) >= 0.1f)
			{
				updateButtons();
			}
			// Below speed 4 the row glides to the selected node at a sixth of the remaining
			// distance per step, with a minimum of 1.5. For example, a target of -700 from -640
			// moves -10 this step. The name appears under 5, and the row settles exactly once
			// under 0.2 while velocity is under 2.5.
			if(Mathf.Abs(scrollCurrentVel) < 4)
			{
				if(Mathf.Abs(scrollCurrentVel_last) >= 4)
				{
					updateButtons();
				}
				float achievedXVel = ((-selectedLevel * LEVEL_GAP) - levelScroller.GetComponent<RectTransform>().localPosition.x) / 6;
				if(Mathf.Abs(achievedXVel) < 5)
				{
					setLevelNameActive(selectedLevel, true);
				}
				if(Mathf.Abs(achievedXVel) < 0.2f && Mathf.Abs(scrollCurrentVel) < 2.5f)
				{
					if(!closeEnough)
						updateButtons();
					closeEnough = true;
					movingFromButton = false;
				}

				float minVel = 1.5f;

				if(achievedXVel > 0 && achievedXVel < minVel)
				{
					achievedXVel = minVel;
				}else if(achievedXVel < 0 && achievedXVel > -minVel)
				{
					achievedXVel = -minVel;
				}

				if(!closeEnough)
					levelScroller.GetComponent<RectTransform>().localPosition += new Vector3(achievedXVel, 0, 0);
				else{
					levelScroller.GetComponent<RectTransform>().localPosition = new Vector3((-selectedLevel * LEVEL_GAP), levelScroller.GetComponent<RectTransform>().localPosition.y, levelScroller.GetComponent<RectTransform>().localPosition.z);
				}

			}else{
				// Still moving fast, so the name stays hidden.
				setLevelNameActive(0, false);
			}
		}

		timer ++;

		if(!GlobalSettings.AR_MODE)
		{
			updateCubes();
		}
	}

	void getClosestLevelFromScrollPosition()
	{
		// Rounds the scroller position to the nearest node and clamps it to the row. For example,
		// x = -520 with a gap of 350 gives 1.486, which selects level 1.
		float f = -levelScroller.GetComponent<RectTransform>().localPosition.x / LEVEL_GAP;
		selectedLevel = (int)Mathf.Round(f);
		if(selectedLevel < 0)selectedLevel = 0;
		if(selectedLevel > GlobalSettings.getInstance().getTotalLevels()-1)selectedLevel = GlobalSettings.getInstance().getTotalLevels()-1;
	}

	Vector2 getMouseScreen()
	{
		Vector2 result = Input.mousePosition;
		// Maps pixels onto a 640x1136 reference space, so drag distances are in the same units on
		// every screen.
		result.x *= (640f / Screen.width);
		result.y *= (1136f / Screen.height);
		return result;
	}

	/// <summary>
	/// Starts the star flight timer and fixes the target at level 0's star position. Start calls
	/// this before it moves the scroller.
	/// </summary>
	public void starStartsTravelling()
	{
		starTravelTimer = 1;

		GameObject level = levelButtons[0].gameObject;
		GameObject levelNode = level.transform.parent.gameObject;
		GameObject star = levelNode.transform.Find("star").gameObject;

		starTargetPos = star.GetComponent<RectTransform>().position;

		starTravelFactor = 0;
	}
}
