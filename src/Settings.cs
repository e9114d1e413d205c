/*
 * Drives the settings popup. The music and sound toggles flip SoundManager's flags, save them to
 * PlayerPrefs and redraw the buttons through updateButtons. The reset and close buttons and Escape
 * close the popup, and the reset button also opens the reset confirmation popup.
 */
using UnityEngine;

public class Settings : MonoBehaviour
{
	public SimpleButton closeButton;
	public SimpleButton musicButton;
	public SimpleButton sfxButton;
	public SimpleButton restorePurchasesButton;
	public SimpleButton resetDataButton;
	public SimpleButton ralnozoButton;
	
	public TitleScreen titleScreen;
	
	int timer = 0;
	
	// Use this for initialization
	void Start () {
		updateButtons();
	}
	
	public void updateButtons () {
		Debug.Log("updateButtons");
		// A disabled setting shows the button's alternate state.
		if(SoundManager.getInstance().musicEnabled == 1){
			musicButton.setAltState(false);
		}else{
			musicButton.setAltState(true);
		}
		musicButton.reset();
		
		if(SoundManager.getInstance().sfxEnabled == 1){
			sfxButton.setAltState(false);
		}else{
			sfxButton.setAltState(true);
		}
		sfxButton.reset();
	}
	
	// Update is called once per frame
	void Update () {
		timer++;
		// timer counts Update calls, so once it passes 600 the report is made again on every later
		// frame.
		if(timer>600){
			Achievements.report(Achievements.ACHIEVEMENTS.thank_you);
		}
		
		if(musicButton.isPressed()){
			Debug.Log("music button pressed");
			if(SoundManager.getInstance().musicEnabled == 1){
				// Disabling stops the current music first. Enabling saves the flag and redraws the
				// buttons before starting the intro track.
				SoundManager.getInstance().stopMusic();
				SoundManager.getInstance().musicEnabled = 0;
				PlayerPrefs.SetInt("music enabled", 0);
				PlayerPrefs.Save();
				updateButtons();
				
			}else{
				SoundManager.getInstance().musicEnabled = 1;
				PlayerPrefs.SetInt("music enabled", 1);
				PlayerPrefs.Save();
				updateButtons();
				SoundManager.getInstance().playMusic("intro", 0.9f, 0.0f, true);
			}
		}
		
		if(sfxButton.isPressed()){
			Debug.Log("sfx button pressed");
			if(SoundManager.getInstance().sfxEnabled == 1){
				SoundManager.getInstance().sfxEnabled = 0;
				PlayerPrefs.SetInt("sfx enabled", 0);
				PlayerPrefs.Save();
				updateButtons();
			}else{
				SoundManager.getInstance().sfxEnabled = 1;
				PlayerPrefs.SetInt("sfx enabled", 1);
				PlayerPrefs.Save();
				updateButtons();
			}
		}
		
		if(resetDataButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			// In the confirmation popup, No and Escape reopen credits rather than this panel.
			titleScreen.resetData.open();
		}
		
		if(closeButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
		}

		if (ralnozoButton.isPressed()) {
			CrossPromotion.instance.OpenMoreRalnozo();
		}

		if(Input.GetKeyDown(KeyCode.Escape)){
			gameObject.GetComponent<PopupWindow>().close();
		}
	}
}
