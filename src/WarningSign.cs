/*
 * Fades a warning sprite in, pulses it and fades it out, with fadeOutTimer and fadeInTimer
 * choosing the state each step and show() and hide() switching it. With
 * showOnlyWhenCharacterIsInFace set, leaving the face forces a fade-out, and a finished fade-out
 * fades back in only if the character is on this face.
 */
using UnityEngine;

public class WarningSign : MonoBehaviour {
	private SpriteRenderer sr;
	public float opacity;
	float timer;

	public Face face;
	public int fadeInTimer;
	/// <summary>
	/// Starting at 1 makes the first step a fade-out from 0 that ends at once and then decides
	/// whether to fade in.
	/// </summary>
	public int fadeOutTimer=1;
	public bool active = true;
	public bool showOnlyWhenCharacterIsInFace = true;

	private float rotationSave;

	// Use this for initialization
	void Start () {
		sr = GetComponent<SpriteRenderer> ();
		sr.color = new Color (1, 1, 1, 0);
	}
	
	void FixedUpdate () {
		if(!active) {
			sr.enabled = false;
			return;
		}
		if(opacity>0) {
			sr.enabled = true;
		} else {
			sr.enabled = false;
		}
		if(fadeOutTimer>0) {

			fadeOutTimer++;

			opacity -= 0.015f;
			if(opacity<=0) {
				fadeOutTimer = 0;

				if(!showOnlyWhenCharacterIsInFace || face==GameController.instance.characterMovingObject.currentFace) {
						fadeInTimer = 1;
				}
				
				opacity = 0f;	

			}
		} else if(fadeInTimer>0) {

			fadeInTimer++;
			
			// At 0.015 per step, opacity reaches 0.25 in about 17 steps.
			opacity += 0.015f;
			if(opacity>=0.25f) {
				fadeInTimer = 0;
				if(face==GameController.instance.characterMovingObject.currentFace) {
					SoundManager.getInstance().playSound("warning",0.8f);
				}
			}
		} else {
				// The pulse (cos(timer/5)+2)/12 ranges from 1/12 to 0.25.
				opacity = Mathf.Cos(timer/5);
				opacity += 2;
				opacity /= 12;
				
				transform.localScale = new Vector3(1+opacity/6,1+opacity/6,1+opacity/6);
		}
		sr.color = new Color(1,1,1,opacity);
		
		if(showOnlyWhenCharacterIsInFace && face!=GameController.instance.characterMovingObject.currentFace) {
				fadeOutTimer = 1;
				fadeInTimer = 0;
		}


		timer++;

	}

	public void show() {
			if(fadeInTimer==0 && active) {
			fadeInTimer = 1;
				fadeOutTimer = 0;
		}
	}

	public void setSortingOrder(int order) {
			gameObject.GetComponent<SpriteRenderer>().sortingOrder = order;
	}

	public void hide() {
			if(fadeOutTimer==0) {
				fadeOutTimer = 1;
				fadeInTimer = 0;
		}
	}
}
