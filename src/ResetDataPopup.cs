using UnityEngine;

/// <summary>
/// Confirmation popup for wiping progress; cancelling goes back to the credits popup.
/// </summary>
public class ResetDataPopup : MonoBehaviour
{
	public TitleScreen titleScreen;
	public SimpleButton yesButton;
	public SimpleButton noButton;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(noButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			titleScreen.credits.open();
		}
		
		if(yesButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			SoundManager.getInstance().playSound("reset data", 0.7f);
			
			// The achievement reads the saved state before resetData wipes it.
			if(PlayerPrefs.GetInt("lvl" + 28.ToString()) == 2){
				Achievements.report(Achievements.ACHIEVEMENTS.reset_data_after_finish);
			}
			GlobalSettings.getInstance().resetData();
			titleScreen.restartAnim();
		}
		
		if(Input.GetKeyDown(KeyCode.Escape)){
			gameObject.GetComponent<PopupWindow>().close();
			titleScreen.credits.open();
		}
	}
	
}
