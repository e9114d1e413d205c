/*
 * Sets up and drives one game scene. Awake makes this object the shared instance, instantiates the
 * current level's prefab (its parent in AR mode) and finds its LevelController, then configures
 * the cameras and AR components, starts music and asks for an ad. Update handles the editor and
 * save keys, the level-name title timer, the AR settings button and Escape pausing. Pausing sets
 * Time.timeScale to 0 and normal speed is 1.2, so isPaused and unpause depend on that pair of
 * values. Static fields hold the per-run star flag and the AR level pose reused when placement is
 * skipped.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
using System;
using GAF;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {
	
	public TransitionController transition;
	
	public Camera cameraForGafAnims;
	
	public Tutorial tutorial;
	
	public Canvas canvas;
	public ShardCounter UI_shardCounter;
	public PauseMenu pauseMenu;
	public LevelCompletePopup levelCompletePopup;
	public InGameButtons ingameButtons;
	public SimpleButton arSettingsButton;
	public GameObject arPositioningMenu;
	public StarUI UI_star;
	public TextComponent levelName;
	
	public Material faceMaterial;
	public Material faceMaterialForIndentEdit;
	public Material ARPreviewMaterial;
	public Material pinkTutorialTintMaterial;
	
	public PhysicsMaterial2D wallColliderMaterial;
	
	public GameObject face2d_pref;
	public GameObject player_clone_pref;
	public GameObject boss_clone_pref;
	public GameObject enemy_clone_pref;
	public GameObject[] tilePrefs;
	
	public Sprite[] backgroundTileSprites;
	public Sprite[] smallBackgroundTileSprites;
	public Sprite[] mediumBackgroundTileSprites;
	public GameObject[] backgroundCornerTiles_prefs;
	public GameObject[] backgroundEdgeTiles_prefs;
	
	public Sprite[] foregroundWearsAndTearsSprites;
	
	public Sprite[] editorSprites;
	
	public Particles particles_pref;
	public Camera camera2D_pref;
	public GameObject shardTrail_pref;
	
	public GameObject menu;
	public LevelSelect levelSelect;

	public LevelController level;
	public Character character;
	public MovingObject characterMovingObject;
	public Background background;
	public Light theLight;
	
	public EditorController editor;
	
	public float xFace2D;
	public float yFace2D;
	public int indexFace;
	
	public bool hasWatchedVideo;
	
	private int levelNameTimer;
	
	private static bool collectedStarInThisRun;
	
	[Space(10)]
	public GameObject[] indent_pref;
	public GameObject stand;
	
	public UnityARGeneratePlane unityARGeneratePlane;
	public UnityARCameraManager unityARCameraManager;
	
	public PointCloudParticleExample pointCloudParticleExample;
	
	private static Vector3 AR_lastLevelPosition;
	private static Quaternion AR_lastLevelRotation;

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames() {
        // Sorts editorSprites in place by name; string.CompareTo orders them by the current
        // culture's rules.
        System.Array.Sort(editorSprites, (a, b) => a.name.CompareTo(b.name));
        Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
    }

	void Awake() {
		// When GlobalSettings.hasExitedLastLevel is set, the AR placement menu is forced on for
		// this scene; the same flag also starts the level-name timer and the boss intro below.
		if(GlobalSettings.hasExitedLastLevel) {
			ARPositioningMenu.AR_POSITIONNING = true;
		}

		// 1.2 is the normal game speed; unpause restores this same value, and isPaused treats
		// anything under 0.1 as paused.
		Time.timeScale = 1.2f;
		
		Application.targetFrameRate = 60;
		
		GlobalSettings.getInstance();
		
		if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer) {
			// Desktop players get a fixed 640x1136 portrait window.
			Screen.SetResolution(640 , 1136 , false);
		}

		// Unity's == treats a controller destroyed with a previous scene as null, so each new
		// scene's controller replaces it as the shared instance.
		if(GameController.instance == null) {
			GameController.instance = this;
		}

		if(GlobalSettings.hasExitedLastLevel) {
			// Setting the timer to 1 starts Update's frame counter, which shows the level name
			// once it reaches 60.
			levelNameTimer = 1;
			Boss3D.playIntro = true;
		}
		else {
			Boss3D.playIntro = false;
		}
		
		// A level already assigned in the scene is used as is; otherwise the current level's
		// prefab is instantiated here.
		if(level == null) {
			
			GameObject levelPref;
			if(GlobalSettings.AR_MODE) {
				// In AR mode the prefab's parent is instantiated, and the hit-test component on
				// the level prefab gets the main camera before the copy is made.
				levelPref = GlobalSettings.getInstance().getLevelData(GlobalSettings.getInstance().levelNumber).level_pref.transform.parent.gameObject;
				GlobalSettings.getInstance().getLevelData(GlobalSettings.getInstance().levelNumber).level_pref.GetComponent<UnityARHitTestExample>().camera = Camera.main.transform;
			}
			else {
				levelPref = GlobalSettings.getInstance().getLevelData(GlobalSettings.getInstance().levelNumber).level_pref;
			}
			
			GameObject temp = (GameObject)Instantiate(levelPref);
			// In normal mode the copy is the level object itself, and Tutorial recognises its
			// levels by that object's name, so the "(Clone)" suffix added by Instantiate is
			// removed.
			temp.name = levelPref.name;
			temp.SetActive(true);
			
			//Get component
			var sceneObjs = FindSceneObjectsOfType(typeof(GameObject));
			// Scans every scene GameObject for an active one with a LevelController; if several
			// match, the last one found is kept.
			foreach(var so in sceneObjs)
			{
				 GameObject g = (GameObject)so;
				 if(g.activeInHierarchy && g.GetComponent<LevelController>() != null)
				 {
					level = g.GetComponent<LevelController>();
				 }
			}
			
			if(GlobalSettings.AR_MODE) {
				
				// AR_SCALE comes from the level itself in AR mode, while normal mode forces it to
				// 1.
				level.gameObject.transform.localScale = new Vector3(level.AR_SCALE,level.AR_SCALE,level.AR_SCALE);
				
				Camera.main.farClipPlane = 30f;
				Camera.main.nearClipPlane = 0.1f;
				
				Camera.main.GetComponent<CameraController>().enabled = false;
				// Hides the canvas that holds the 2D background.
				background.transform.GetComponentInParent<Canvas>().gameObject.SetActive(false);
				
				unityARCameraManager.gameObject.SetActive(true);
				
				// With placement on, setARPositionning also pauses the game; without it, the
				// level's parent object is moved to the stored pose.
				setARPositionning(ARPositioningMenu.AR_POSITIONNING);
				
				if(!ARPositioningMenu.AR_POSITIONNING) {
					level.transform.parent.position = AR_lastLevelPosition;
					level.transform.parent.rotation = AR_lastLevelRotation;
				}
				
				Camera.main.GetComponent<UnityARVideo>().enabled = true;
				Camera.main.GetComponent<UnityARCameraNearFar>().enabled = true;
				
			}
			else {

				level.AR_SCALE = 1;

				unityARCameraManager.gameObject.SetActive(false);
				
				Camera.main.GetComponent<UnityARVideo>().enabled = false;
				Camera.main.GetComponent<UnityARCameraNearFar>().enabled = false;
				
			}
			
		}
		
		Particles.getSharedInstance();
		
		// Plays the level's own music when it names one, otherwise MAIN_1.
		if(instance.level.music != SoundManager.MUSIC.NONE) {
			SoundManager.getInstance().playMusic(instance.level.music , 0.9f ,0.0f,true);
		}
		else {
			SoundManager.getInstance().playMusic(SoundManager.MUSIC.MAIN_1 , 0.9f ,0.0f,true);
		}
		
		if(AdsManager.instance != null) AdsManager.instance.LoadAd();
		
		// The flag is static and would otherwise survive scene loads, so every game scene starts a
		// run without a collected star.
		collectedStarInThisRun = false;

		if(GlobalSettings.AR_MODE) {
			GameServices.TrackScreenView("Game: AR mode");
		}
		else {
			GameServices.TrackScreenView("Game: normal mode");
		}
		
	}
	
	// Update is called once per frame
	public void Update () {
	
		if(Input.GetKeyDown(KeyCode.E)) {
			editor.switchEditorMode();
		}
		if(Input.GetKeyDown(KeyCode.L)) {
			level.saveLevelAsXmlFaces();
		}

		// Once started, the counter rises by one per frame: the name appears at 60, starts waving
		// at 80 and disappears at 220, and counting continues afterwards.
		if(levelNameTimer > 0) levelNameTimer++;
		if(levelNameTimer == 60) {
			levelName.setStringValue(GlobalSettings.getInstance().getLevelData(GlobalSettings.getInstance().levelNumber).name.ToUpper());
			levelName.gameObject.GetComponent<TextArcadeEffect>().appear();
		}
		if(levelNameTimer == 80) {
			levelName.gameObject.GetComponent<TextArcadeEffect>().startWave();
		}
		if(levelNameTimer == 220) {
			levelName.gameObject.GetComponent<TextArcadeEffect>().disappear();
		}
		
		// The AR settings button reopens placement; setARPositionning hides this button while the
		// menu is open.
		if(arSettingsButton.isPressed()) {
			
			ARPositioningMenu.AR_POSITIONNING = true;
			setARPositionning(true);
			
		}

		// Escape toggles the pause popup, using the timeScale check to decide which way to go.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(instance.isPaused()) {
				instance.pauseMenu.gameObject.GetComponent<PopupWindow>().close();
				instance.unpause();
			}
			else {
				instance.pauseMenu.gameObject.GetComponent<PopupWindow>().open();
				instance.pause();
			}
		}

	}

	public void pause() {
		Time.timeScale = 0;
	}
	public void unpause() {
		Time.timeScale = 1.2f;
	}
	public bool isPaused() {
		return (Time.timeScale < 0.1f);
	}
		
	/// <summary>
	/// The level index is ignored; the flag covers whichever level runs in this scene.
	/// </summary>
	public static bool hasCollectedStarInThisRun(int indexLevel) {
		return collectedStarInThisRun;
	}

	public static void collectStar(int indexLevel) {
		collectedStarInThisRun = true;
	}
	
	/// <summary>
	/// Linear search by exact prefab name; returns null when none matches.
	/// </summary>
	public GameObject getPrefab(string name) {
		for(int i = 0 ; i < tilePrefs.Length ; i++) {
			if(tilePrefs[i].name == name) return tilePrefs[i];
		}
		return null;
	}
	
	/// <summary>
	/// Returns the pixel size of the editor sprite with this name, so a 32x16 sprite gives (32,16);
	/// an unknown name gives a 16x16 default.
	/// </summary>
	public static Vector2 getEditorTileDimensions(string tileName) {
		for(int i = 0 ; i < GameController.instance.editorSprites.Length ; i++) {
			if(GameController.instance.editorSprites[i].name == tileName) {
				float x = GameController.instance.editorSprites[i].rect.size.x;
				float y = GameController.instance.editorSprites[i].rect.size.y;
				return new Vector2(x,y);
			}
		}
		return new Vector2(16,16);
	}
	
	public static GameController instance = null;
	
	/// <summary>
	/// Called from Awake and from the settings button: it switches the level's preview material,
	/// shows or hides the placement menu, pauses while placing, and hides the settings button while
	/// the menu is open.
	/// </summary>
	public void setARPositionning(bool enabled) {

		Debug.Log("setARPositionning: "+enabled);
		level.turnARPreviewMaterial(enabled);
		
		arPositioningMenu.SetActive(enabled);
		if(enabled) {
			pause();
		}
		else {
			unpause();
		}
		
		arSettingsButton.setActive(!enabled);
		
	}
	
}
