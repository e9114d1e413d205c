using UnityEngine;
using GAF.Core;

/// <summary>
/// Title screen over its GAF animation: play fades to level select, settings opens the credits
/// popup (which leads on to the reset data popup).
/// </summary>
public class TitleScreen : MonoBehaviour {
	public GAFMovieClip anim;
	public TransitionController transition;

	public SimpleButton playButton;
	public SimpleButton settingsButton;

	public PopupWindow credits;
	public PopupWindow resetData;

	// Use this for initialization
	void Start () {
		// The game may have been left while paused.
		Time.timeScale = 1.0f;

		// Same sizing as the other screens: 189 on a 1.775 screen, larger on taller ones.
		float targetOrthoSize = 1.775f / ((float) Screen.height / (float) Screen.width);
		Camera.main.orthographicSize = 189.0f/targetOrthoSize;

		SoundManager.getInstance().playMusic(SoundManager.MUSIC.INTRO, 0.9f, 0, true);

		GameServices.TrackScreenView("Title Screen");
	}

	// Update is called once per frame
	void Update () {
		// While a popup is open its own buttons take the taps.
		if(credits.isOpen() || resetData.isOpen())return;

		if(playButton.isPressed()){
			transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
		}

		if(settingsButton.isPressed()){
			credits.open();
		}
	}

	/// <summary>
	/// Plays the title animation again from its first frame, as after a data reset.
	/// </summary>
	public void restartAnim () {
		anim.gotoAndPlay(1);
	}
}
