/*
 * Runs the fade between scenes and starts the asynchronous scene load. Start fades the overlay out
 * from full opacity, and skipFadeOut can end that fade on its first frame. fadeIn records the
 * target scene and chooses one of two styles: a GAF logo animation with timed sounds that also
 * hides the in-game UI, or a plain Image fading to opaque. In either style the LoadLevel coroutine
 * is started once. The SCENE enum indexes the scenes array, so the two must stay in the same
 * order.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GAF.Core;

public class TransitionController : MonoBehaviour {

	/// <summary>
	/// While true, a fade-out ends on its first frame; fadeIn clears it, so the fade-out that
	/// follows a transition runs fully.
	/// </summary>
	public static bool skipFadeOut = true;
	
	/// <summary>
	/// Order must match the SCENE enum, because LoadLevel indexes this array with (int)nextScene.
	/// </summary>
	private string[] scenes = new string[] { "title_screen" , "game" , "level_select" ,"ending" , "ending_all_stars" };

	public enum PHASE { NONE , FADE_IN , FADE_OUT }

	private AsyncOperation asyncOp;
	private bool hasCalledCoroutine;

	private float opacity = 1.0f;

	public GAFMovieClip anim;

	public UnityEngine.UI.Image[] uiElements;
	private float uiOpacity = 1.0f;

	private bool withLogo = true;

	public GameObject loadingAnim;
	public Sprite[] loadingSprites;

	private bool withLoadingAnim = true;

	public enum SCENE { TITLE_SCREEN , GAME , LEVEL_SELECT , ENDING , ENDING_ALL_STARS}
	private SCENE nextScene = SCENE.GAME;

	public PHASE phase = PHASE.NONE;
	private int fadeInTimer;
	private int fadeOutTimer;
	
	// Use this for initialization
	void Start () {
		if(GameController.instance != null) GameController.instance.cameraForGafAnims.gameObject.SetActive(false);
		fadeOut();
	}
	
	// Update is called once per frame
	void Update () {

		if(phase == PHASE.FADE_OUT) {
			GetComponent<Image>().enabled = true;
			// Losing 0.03 per frame, the overlay takes about 34 frames to go from 1 to 0.
			opacity -= 0.03f;
			GetComponent<Image>().color = new Color(1,1,1, opacity);
			if(opacity <= 0.0f || skipFadeOut) {
				phase = PHASE.NONE;
				GetComponent<Image>().enabled = false;
			}
			fadeOutTimer++;
		}
		
		if(phase == PHASE.FADE_IN) {

			// In-game UI images lose 0.035 per frame and are fully transparent after about 29
			// frames; the value is clamped at 0.
			uiOpacity -= 0.035f;
			if(uiOpacity < 0.0f) uiOpacity = 0.0f;

			if(withLogo) {
				if(fadeInTimer == 24) {
					SoundManager.getInstance().playSound("unfold 1 1" , 0.44f);
					SoundManager.getInstance().playSound("unfold 2 1" , 0.37f);
				}
				if(fadeInTimer == 36) {
					SoundManager.getInstance().playSound("unfold 1 2" , 0.32f);
					SoundManager.getInstance().playSound("unfold 2 2" , 0.25f);
				}
				if(fadeInTimer == 46) {
					SoundManager.getInstance().playSound("unfold 1 1" , 0.32f);
					SoundManager.getInstance().playSound("unfold 2 3" , 0.25f);
				}
				if(fadeInTimer == 57) {
					SoundManager.getInstance().playSound("unfold 1 2" , 0.32f);
					SoundManager.getInstance().playSound("unfold 2 1" , 0.25f);
				}
				if(fadeInTimer == 55) {
					SoundManager.getInstance().playSound("transition");
				}


				for(int i = 0 ; i < uiElements.Length ; i++) uiElements[i].color = new Color(1,1,1, uiOpacity);

				if(GameController.instance != null) {
					GameController.instance.levelName.setVisible(false);
					GameController.instance.arPositioningMenu.SetActive(false);
					GameController.instance.ingameButtons.slideOut();
				}

				// The timer stops at 91 while an interstitial ad is displayed in the game scene,
				// holding the transition until the ad closes; outside the game scene or without an
				// ads manager it keeps counting.
				if(fadeInTimer < 91  || GameController.instance == null || AdsManager.instance == null || !AdsManager.instance.IsInterstitialDisplayed) fadeInTimer++;
				
				// These checks run after the increment: the logo clip starts at 30, the loading
				// animation appears at 87, and from 97 on the logo is held on frame 85 and the
				// load is started.
				if(fadeInTimer == 30) {
					anim.gameObject.SetActive(true);
					anim.gotoAndPlay(1);
				}
				
				if(fadeInTimer == 87 && withLoadingAnim) {
					loadingAnim.SetActive(true);
				}
				
				if(fadeInTimer >= 97) {
					anim.gotoAndStop(85);
					// hasCalledCoroutine ensures the scene load is started only once by this
					// controller.
					if(!hasCalledCoroutine) {
						StartCoroutine("LoadLevel");
						hasCalledCoroutine = true;
					}
				}
			}
			else {

				fadeInTimer++;

				// Without the logo, the overlay reaches full opacity after about 29 frames, and
				// only then does the load start.
				opacity += 0.035f;
				GetComponent<Image>().color = new Color(1,1,1, opacity);
				if(opacity >= 1.0f && !hasCalledCoroutine) {
					if(loadingAnim != null && withLoadingAnim) loadingAnim.SetActive(true);
					StartCoroutine("LoadLevel");
					hasCalledCoroutine = true;
				}

			}

			if(loadingAnim != null && loadingAnim.activeInHierarchy) {
				// The loading animation moves to the next sprite every 6 ticks and loops; for
				// example timer 40 with 4 sprites shows sprite (40/6)%4 = 2.
				loadingAnim.GetComponent<Image>().sprite = loadingSprites[(fadeInTimer/6) % loadingSprites.Length];
			}

			
		}
		
	}
	
	public void fadeIn(SCENE scene , bool logo = true, bool loading = true) {
		// Requests are ignored unless the controller is idle, including during a fade-out, so the
		// target scene cannot change mid-transition.
		if(phase == PHASE.NONE) {
			nextScene = scene;
			withLogo = logo;
			withLoadingAnim = loading;
			if(withLogo) {
				anim.gotoAndStop(1);
				anim.settings.animationColorMultiplier = new Color(1,1,1,1);
				// The GAF clip is reset to frame 1 at full opacity before the camera that renders
				// it is turned on.
				anim.reload();
				if(GameController.instance != null) GameController.instance.cameraForGafAnims.gameObject.SetActive(true);
			}
			else {
				GetComponent<Image>().enabled = true;
				GetComponent<Image>().color = new Color(1,1,1,0);
			}
			phase = PHASE.FADE_IN;
			fadeInTimer = 0;
			opacity = 0.0f;
			skipFadeOut = false;
		}
	}
	
	public void fadeOut() {
		if(anim != null) {
			anim.gameObject.SetActive(false);
			anim.gotoAndStop(1);
		}
		phase = PHASE.FADE_OUT;
		fadeOutTimer = 0;
		opacity = 1.0f;
		uiOpacity = 1.0f;
	}
	
	IEnumerator LoadLevel() {
		asyncOp = SceneManager.LoadSceneAsync(scenes[(int)nextScene]);
		yield return asyncOp;
	}
}
