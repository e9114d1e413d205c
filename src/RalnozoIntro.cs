/*
 * Runs the intro scene. Start fixes the frame rate, time scale and camera size and creates the
 * sound manager. FixedUpdate plays sound cues at fixed step counts alongside the animation, and
 * either a click or the end of the animation fades to the title screen.
 */
using UnityEngine;

public class RalnozoIntro : MonoBehaviour {
	public GAF.Core.GAFMovieClip anim;
	public TransitionController transition;
	private int timer=0;
	
	// Use this for initialization
	void Start () {
		Application.targetFrameRate = 60;
		Time.timeScale=1.0f;
		float TARGET_ASPECT_RATIO = 1.775f;
		
		float currentAspectRatio = (float) Screen.height / (float) Screen.width;
		float ratioDivide = TARGET_ASPECT_RATIO / currentAspectRatio;
		// Compares screen height over width against a target of 1.775. For example, a 1536 by 2048
		// screen gives 1.333, a divisor of about 1.331 and an orthographic size of about 142.
		Camera.main.orthographicSize = 189.0f/ratioDivide;
		
		SoundManager.getInstance();
	}
	
	// Update is called once per frame
	void Update () {
	
		if(Input.GetMouseButtonDown(0)){
			transition.fadeIn(TransitionController.SCENE.TITLE_SCREEN, false, true);
		}
	}
	
	void FixedUpdate(){
		// Cues count fixed steps, so their timing follows the physics step rate rather than the
		// render frame rate.
		timer++;
		
		if(timer==  53){
			SoundManager.getInstance().playSound("face plant", 0.5f, false, 8);
		}
		
		if(timer==  107){
			SoundManager.getInstance().playSound("unfold 1 2", 0.5f, false, 8);
		}
		
		if(timer==  127){
			SoundManager.getInstance().playSound("unfold 1 1", 0.5f, false, 8);
		}
		
		if(timer==  152){
			SoundManager.getInstance().playSound("level bounce", 0.3f, false, 8);
		}
		
		if(timer==  192){
			SoundManager.getInstance().playSound("breakable destroy", 0.6f, false, 8);
		}
		
		if(timer==  255){
			SoundManager.getInstance().playSound("level bounce", 0.3f, false, 8);
		}
		
		if(timer==  295){
			SoundManager.getInstance().playSound("ralnozo sound", 0.85f, false, 8);
		}
		
		if(!anim.isPlaying()){
			transition.fadeIn(TransitionController.SCENE.TITLE_SCREEN, false, true);
		}
		
	}
	
}
