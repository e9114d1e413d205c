/*
 * Shows tutorial hints on three levels, recognised by the level object's name; on any other level
 * the object disables itself in Start. For the intro levels, Start looks up faces by polyhedron
 * and face name. FixedUpdate then shows a walking hint after 200 ticks and switches to a jumping
 * hint when the character reaches the start-jump face. Each hint hides once its condition is met
 * and its GAF clip reaches a set frame, and an exit hint shows on certain faces until six gems are
 * collected. On the gravity switch level it fades an animated marker and pink tiles in while the
 * character stands on a listed face, until gravity has been switched on the first face. Everything
 * is read from GameController.instance, and nothing advances while AR placement is open.
 */
using UnityEngine;
using GAF.Core;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Tutorial : MonoBehaviour {

	public GAFMovieClip walkingAnim;
	public GAFMovieClip jumpingAnim;
	public GAFMovieClip exitAnim;

	private Face faceToStartJump;
	private List<Face> facesToStopJump = new List<Face>();
	private List<Face> facesToShowExit = new List<Face>();

	private int showTimer;
	private int hideTimer;

	public int walkingTimer;

	public bool hasSeenWalkingTutorial;
	public bool hasSeenJumpingTutorial;

	public Sprite[] gravitySwitchSprites;
	public GameObject gravitySwitchGo;
	public GameObject test;

	private Face gravitySwitchTutorialFirstFace;
	public List<Face> gravitySwitchTutorialFaces = new List<Face>();
	private bool[] gravitySwitchTutorialFacesVisited = new bool[3];
	public List<GameObject> pinkTiles = new List<GameObject>();

	private int timer;

	private bool introLevel;
	private bool AR_introLevel;
	private bool gravitySwitchLevel;

	private bool hasSeenGravityTutorial;

	private float gravityTutorialOpacity;
	
	// Use this for initialization
	void Start () {

		// The level is identified by its GameObject name, so renaming a level prefab turns its
		// tutorial off.
		introLevel = GameController.instance.level.gameObject.name == "intro level";
		AR_introLevel = GameController.instance.level.gameObject.name == "AR_level_1";
		gravitySwitchLevel = GameController.instance.level.gameObject.name == "gravity switch";

		if(!introLevel && !gravitySwitchLevel && !AR_introLevel) {
			gameObject.SetActive(false);
			return;
		}
		
		walkingAnim.gameObject.SetActive(false);
		jumpingAnim.gameObject.SetActive(false);
		exitAnim.gameObject.SetActive(false);
		
		gravitySwitchGo.SetActive(false);
		
		// The camera that renders GAF clips stays off until a hint needs it.
		GameController.instance.cameraForGafAnims.gameObject.SetActive(false);
		
		if(introLevel) {
			// On the intro level, jumping is taught from the back face of cube (4) and ends on any
			// side face of cube (12), and the exit hint appears on the tops of cubes (6) to (10).
			Polyhedron cube = GameController.instance.level.getPolyhedron("cube (4)");
			faceToStartJump = cube.getFace("back");
			Polyhedron cube12 = GameController.instance.level.getPolyhedron("cube (12)");
			facesToStopJump.Add(cube12.getFace("back"));
			facesToStopJump.Add(cube12.getFace("front"));
			facesToStopJump.Add(cube12.getFace("left"));
			facesToStopJump.Add(cube12.getFace("right"));

			cube = GameController.instance.level.getPolyhedron("cube (6)");
			facesToShowExit.Add(cube.getFace("top"));
			cube = GameController.instance.level.getPolyhedron("cube (7)");
			facesToShowExit.Add(cube.getFace("top"));
			cube = GameController.instance.level.getPolyhedron("cube (8)");
			facesToShowExit.Add(cube.getFace("top"));
			cube = GameController.instance.level.getPolyhedron("cube (9)");
			facesToShowExit.Add(cube.getFace("top"));
			cube = GameController.instance.level.getPolyhedron("cube (10)");
			facesToShowExit.Add(cube.getFace("top"));

		}

		// The AR intro level uses a single stop-jump face and a single exit-hint face.
		if(AR_introLevel) {
			Polyhedron cube = GameController.instance.level.getPolyhedron("cube (3)");
			faceToStartJump = cube.getFace("front");
			cube = GameController.instance.level.getPolyhedron("cube (3)");
			facesToStopJump.Add(cube.getFace("top"));

			cube = GameController.instance.level.getPolyhedron("cube");
			facesToShowExit.Add(cube.getFace("back"));
		}

		if(gravitySwitchLevel) {
			Polyhedron smallCube11 = GameController.instance.level.getPolyhedron("small cube (11)");
			// Only the first face is set here; gravitySwitchTutorialFaces and pinkTiles are public
			// and not filled in this class, and the gravity branch of FixedUpdate runs only while
			// the face list is non-empty.
			gravitySwitchTutorialFirstFace = smallCube11.getFace("left");
			
			gravitySwitchGo.SetActive(true);
		}
			
	}
	
	void FixedUpdate () {
	
		// Tutorial time is frozen while the AR level is being placed and while there is no
		// character.
		if(GlobalSettings.AR_MODE && ARPositioningMenu.AR_POSITIONNING) return;
		if(GameController.instance.character == null) return;
		
		// timer counts FixedUpdate ticks rather than frames, so the 200-tick delay depends on the
		// fixed timestep.
		timer++;
		
		if(introLevel || AR_introLevel) {

			//exit feedback
			bool canSeeExitFeedback = false;
			// The exit hint shows only while fewer than 6 gems are collected and the character
			// stands on one of facesToShowExit, and it follows the exit's screen position every
			// tick.
			if(GameController.instance.level.gemsCollected < 6) {
				bool isOnUncoveredFace = false;
				foreach(Face f in facesToShowExit) {
					if(GameController.instance.characterMovingObject.currentFace == f) {
						isOnUncoveredFace = true;
						break;
					}
				}
				if(isOnUncoveredFace) {
					canSeeExitFeedback = true;
				}
				else {
					canSeeExitFeedback = false;
				}
			}
			else {
				canSeeExitFeedback = false;
			}
			if(canSeeExitFeedback) {
				GameController.instance.cameraForGafAnims.gameObject.SetActive(true);
				exitAnim.gameObject.SetActive(true);

				exitAnim.transform.localPosition = GameController.instance.level.exit.getScreenPositionForGAF();
			}
			else {
				exitAnim.gameObject.SetActive(false);
			}

			if(timer == 200) {
				GameController.instance.cameraForGafAnims.gameObject.SetActive(true);
				walkingAnim.gameObject.SetActive(true);
			}
		
			// Walking must be held for 160 consecutive ticks; any tick without walking resets
			// walkingTimer to 0.
			if(timer > 200 && !hasSeenWalkingTutorial) {
				if(GameController.instance.character.gameObject.GetComponent<PlayerControls>().isWalking()) {
					walkingTimer++;
				}
				else {
					walkingTimer = 0;
				}
				
				if(walkingTimer == 160) {
					hasSeenWalkingTutorial = true;
				}
			}
			
			if(timer > 200 && !hasSeenJumpingTutorial) {
				
				// Reaching the start-jump face also counts as having learned to walk, and it swaps
				// the walking hint for the jumping hint at once.
				if(GameController.instance.characterMovingObject.currentFace == faceToStartJump) {
					hasSeenWalkingTutorial = true;
					walkingAnim.gameObject.SetActive(false);
					jumpingAnim.gameObject.SetActive(true);
				}
				
				// Touching any stop face marks jumping as learned.
				for(int i = 0 ; i < facesToStopJump.Count ; i++) {
					if(GameController.instance.characterMovingObject.currentFace == facesToStopJump[i]) hasSeenJumpingTutorial = true;
				}
				
			}
			
			// A learned hint disappears only when its clip is on that exact frame: 153 for
			// walking, 99 for jumping.
			if(hasSeenWalkingTutorial && walkingAnim.currentFrameNumber == 153) {
				walkingAnim.gameObject.SetActive(false);
			}
			
			if(hasSeenJumpingTutorial && jumpingAnim.currentFrameNumber == 99) {
				jumpingAnim.gameObject.SetActive(false);
			}
			
		}
		
		else if(gravitySwitchLevel && gravitySwitchTutorialFaces.Count > 0) {
			
			// The marker animation moves to the next sprite every 3 ticks and loops over
			// gravitySwitchSprites.
			gravitySwitchGo.GetComponent<Image>().sprite = gravitySwitchSprites[(timer/3) % gravitySwitchSprites.Length];
			gravitySwitchGo.GetComponent<RectTransform>().localPosition = getGravitySwitchScreenPosition();
			
			bool shouldShowGravityTutorial = false;
			
			// Standing on a listed face marks it visited and asks for the hint; the visited array
			// has 3 slots, so the list may hold at most three faces.
			for(int i = 0 ; i < gravitySwitchTutorialFaces.Count ; i++) {
				if(GameController.instance.characterMovingObject.currentFace == gravitySwitchTutorialFaces[i]) {
					gravitySwitchTutorialFacesVisited[i] = true;
					shouldShowGravityTutorial = true;
					break;
				}
			}
			
			// 3D gravity follows the current face: 2D gravity scaled by 1.2 is turned from the
			// face's local space into world space.
			Physics.gravity = GameController.instance.characterMovingObject.currentFace.transform.localToWorldMatrix.MultiplyVector(Physics2D.gravity * 1.2f);
			
			// When gravity on the first tutorial face has a near-zero world y, the hint is marked
			// as seen and stays hidden for the rest of the level.
			if(GameController.instance.characterMovingObject.currentFace == gravitySwitchTutorialFirstFace) {
				if(Mathf.Abs(Physics.gravity.y) < 0.1f) {
					hasSeenGravityTutorial = true;
				}
			}
			
			if(hasSeenGravityTutorial) shouldShowGravityTutorial = false;
			
			if(shouldShowGravityTutorial) {
				// Opacity changes by 0.05 per tick, so going from hidden to full takes 20 ticks;
				// it is clamped to 0..1.
				gravityTutorialOpacity = gravityTutorialOpacity + 0.05f;
				if(gravityTutorialOpacity > 1.0f) gravityTutorialOpacity = 1.0f;
			}
			else {
				gravityTutorialOpacity = gravityTutorialOpacity - 0.05f;
				if(gravityTutorialOpacity < 0.0f) gravityTutorialOpacity = 0.0f;
			}
			
			
			if(gravityTutorialOpacity <= 0.0f) {
				gravitySwitchGo.SetActive(false);
			}
			else {
				gravitySwitchGo.SetActive(true);
				gravitySwitchGo.GetComponent<Image>().color = new Color(1,1,1, gravityTutorialOpacity);
			}
				
			// The first three pinkTiles get the same tint strength as the marker, so pinkTiles
			// must hold at least three entries.
			for(int i = 0 ; i < 3 ; i++) {
				pinkTiles[i].GetComponent<SwitchGravityTutorialTile>().setPinkColor(gravityTutorialOpacity);
			}
			
		}
		
	}
	
	/// <summary>
	/// Maps the first pink tile into the UI's 640-wide reference space. Its position is transformed
	/// by the first tutorial face and then by the level, projected to screen pixels, moved so the
	/// origin is the screen centre, and scaled by screenHeightRef/Screen.height. For example, on a
	/// 1280x2272 screen the reference height is 1136, so pixel offsets are halved. A fixed 200-unit
	/// downward shift follows, and z is set to 10.
	/// </summary>
	public Vector3 getGravitySwitchScreenPosition() {
		
		float ratio = (float)Screen.height / (float)Screen.width;
		float screenHeightRef = 640 * ratio;
		
		Vector3 localPosition = gravitySwitchTutorialFaces[0].transform.TransformPoint(pinkTiles[0].transform.localPosition);
		Vector3 screenPosition = Camera.main.WorldToScreenPoint(GameController.instance.level.transform.TransformPoint(localPosition));
		screenPosition -= new Vector3(Screen.width/2f, Screen.height/2f, 0);
		screenPosition /= (1 * (Screen.height / screenHeightRef));
		
		screenPosition += new Vector3(0, -200, 0);//specific for this level
		
		screenPosition = new Vector3(screenPosition.x, screenPosition.y, 10);
		
		return screenPosition;
	}
}
