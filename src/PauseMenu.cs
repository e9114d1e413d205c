/*
 * Each frame this checks the four pause-menu buttons. A pressed button closes the popup on this
 * object, then fades to the title screen, the game scene or level select, or unpauses the game.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	public SimpleButton exitButton;
	public SimpleButton continueButton;
	public SimpleButton restartButton;
	public SimpleButton levelSelectButton;
	
	// Update is called once per frame
	void Update () {
		// All four checks run every frame with no else, so several buttons pressed in the same
		// frame each take effect in turn.
		if(exitButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			GameController.instance.transition.fadeIn(TransitionController.SCENE.TITLE_SCREEN, true, true);
		}
		
		if(restartButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			GameController.instance.transition.fadeIn(TransitionController.SCENE.GAME, true, true);
		}
		
		if(continueButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			GameController.instance.unpause();
		}
		
		if(levelSelectButton.isPressed()){
			gameObject.GetComponent<PopupWindow>().close();
			GameController.instance.transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
		}
	}
}
