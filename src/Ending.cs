/*
 * Plays the end-of-game sequence in one of two modes, chosen by which clip is assigned, with anim1
 * checked first. With anim1 set, FixedUpdate runs a fixed timeline of sounds keyed to tick counts,
 * animates a star, then counts the collected stars up on starCounter. It then fades to the title
 * screen or, when the total is 29, to the all-stars ending. With only anim2 set, it waits for that
 * clip to stop and fades to the title screen. Start fits the camera to the screen and picks the
 * music for the mode.
 */
using UnityEngine;
using GAF.Core;

public class Ending : MonoBehaviour
{
	public GAFMovieClip anim1;
	public GAFMovieClip anim2;
	public GAFMovieClip starMagicAnim;
	public TransitionController transition;
	public GameObject star;
	public Sprite[] starFrames;
	public GameObject img30;
	public GameObject questionMark;
	
	public TextComponent starCounter;
	
	private int totalStars;
	private int changingStarCount;
	
	private int timer;
	private int startCountTimer;
	private int endCountTimer;
	private int starCompleteTimer;
	
	private bool transitionIsPlaying;
	
	// Use this for initialization
	void Start ()
	{
		Time.timeScale = 1.0f;
		
		float multiplier = 1.775f;
	    float unprojectedScreenRatio = (float)Screen.height / (float)Screen.width;
	    float deltaRatio = multiplier / unprojectedScreenRatio;
		// A height-to-width ratio of 1.775 maps to size 189, and taller screens get more: a
		// 2000x1000 screen gives ratio 2.0, deltaRatio 0.8875 and a size of about 213.
		Camera.main.orthographicSize = 189 / deltaRatio; 
		
		totalStars = GlobalSettings.getInstance().getTotalStarsCollected();
		
		if (anim1 != null)
		{
			SoundManager.getInstance().fadeOutMusic (0, 0.15f);
		}
		else if (anim2 != null)
		{
			SoundManager.getInstance().playMusic(SoundManager.MUSIC.MAIN_2, 0.9f, 0.0f, true);
		}
	    
	    GameServices.TrackScreenView("Ending");
	    GameServices.TrackEventWithValue("game", "complete with n stars:", totalStars);
	}
	
	void FixedUpdate ()
	{
		// Returning here freezes every timer once a fade has begun, so fadeIn is called only once.
		if (transitionIsPlaying)
			return;
		
		++timer;
		if (anim1 != null)
		{
			if (timer == 1)
				starCounter.setVisible (false);
			
			if (timer == 5 || timer == 30 || timer == 90 || timer == 130 || timer == 170)
			{
				SoundManager.getInstance().playSound("boss explosion", Random.Range (0.08f, 0.18f));
			}
			if (timer == 15 || timer == 22
				|| timer == 34 || timer == 66 || timer == 80 || timer == 90
				|| timer == 120 || timer == 150)
			{
				SoundManager.getInstance().playSound("breakable hit", 0.6f);
			}
			if (timer == 12 || timer == 26
				|| timer == 40 || timer == 60 || timer == 90
				|| timer == 120 || timer == 160)
			{
				SoundManager.getInstance().playSound("breakable destroy", 0.5f);
			}
			if (timer == 260)
			{
				SoundManager.getInstance().playSound("boss ending die", 0.25f);
			}
			if (timer == 560)
			{
				SoundManager.getInstance().playSound("boss explosion", 0.15f);
			}
			
			if (timer == 800 || timer == 815 || timer == 830)
			{
				SoundManager.getInstance().playSound("swish with extra", 0.12f);
			}
			if (timer == 880)
			{
				SoundManager.getInstance().playSound("jingle win", 0.7f);
			}
			
			if (timer == 950)
			{
				SoundManager.getInstance().playSound("shard 2", 0.9f);
			}
			
			if (timer >= 940)
			{
				star.SetActive (true);
				// From tick 940 the star frame advances every two ticks and then holds on the last
				// frame.
				int phase = (timer-940) / 2;
				phase = Mathf.Clamp((timer-940) / 2, 0, starFrames.Length-1);
				star.GetComponent<UnityEngine.UI.Image>().sprite = starFrames[phase];

				
				if (timer == 970)
				{
					img30.SetActive (true);
					starCounter.setVisible (true);
					startCountTimer = 1;
				}
				
				if (startCountTimer > 0)
				{
					int prevVal = changingStarCount;
					// One star is counted every five ticks; past totalStars the count is clamped
					// and endCountTimer measures how long the final number has stood.
					changingStarCount = startCountTimer / 5;
					if (changingStarCount > totalStars)
					{
						changingStarCount = totalStars;
						++endCountTimer;

						// Only a total of exactly 29 starts the magic animation; any other total
						// shows the question mark, and its sound plays once because the mark stays
						// active afterwards.
						if (totalStars == 29)
						{
							if (starCompleteTimer == 0)
							{
								starCompleteTimer = 1;
								starMagicAnim.gameObject.SetActive (true);
								starMagicAnim.play ();
							}
						}
						else if (!questionMark.activeInHierarchy)
						{
							questionMark.SetActive (true);
							SoundManager.getInstance().playSound("level bounce", 0.3f);
						}
					}
					
					if (changingStarCount > prevVal)
					{
						SoundManager.getInstance().playSound("beep", 0.4f, false, 0, false);
					}
					
					// Once starCompleteTimer runs, the counter shows "A" from its first step
					// instead of the number, with a shard sound every 11 steps.
					if (starCompleteTimer == 0)
					{
						starCounter.setStringValue (changingStarCount.ToString ().ToUpper ());
					}
					else
					{
						if (starCompleteTimer == 1)
						{
							starCounter.setStringValue ("A");
							SoundManager.getInstance().playSound("star popup land", 0.7f);
						}
						if (starCompleteTimer%11 == 0)
							SoundManager.getInstance().playSound("shard 2", 0.6f);
					}
					
					++startCountTimer;
					
					if (starCompleteTimer == 0)
					{
						// Both limits must pass: with 10 stars the count ends when startCountTimer
						// is 55, and endCountTimer passes 180 when startCountTimer becomes 236;
						// with 0 stars the 220 floor decides.
						if (startCountTimer > 220 && endCountTimer > 180)
						{
							transition.fadeIn (TransitionController.SCENE.TITLE_SCREEN, false, true);
							transitionIsPlaying = true;
						}
					}
					else
					{
						// In the all-stars case the fade starts 149 steps after the magic
						// animation began, whatever endCountTimer reads.
						++starCompleteTimer;
						if (starCompleteTimer == 150)
						{
							transition.fadeIn (TransitionController.SCENE.ENDING_ALL_STARS, false, true);
							transitionIsPlaying = true;
						}
					}
				}
				
			}
		}
		else if (anim2 != null)
		{
			if (!anim2.isPlaying ())
			{
				transition.fadeIn (TransitionController.SCENE.TITLE_SCREEN, false, false);
				transitionIsPlaying = true;
			}
		}
	}
}
