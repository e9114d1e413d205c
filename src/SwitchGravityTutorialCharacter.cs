/*
 * Drives a pink-tinted tutorial figure that walks back and forth along world y, 80 steps at 0.03
 * per step each way, showing the main character's walking sprites.
 */
using UnityEngine;

public class SwitchGravityTutorialCharacter : MonoBehaviour
{
		public GameObject spriteObject;

		int timer;
		int animTimer = 0;
		int phase;

		Face startFace;

		Vector3 startPos;

		// Use this for initialization
		void Start ()
		{
				spriteObject.GetComponent<SpriteRenderer>().material = GameController.instance.pinkTutorialTintMaterial;
				GetComponent<MovingObject>().velocity = new Vector3(0,0.03f,0);
				startFace = GetComponent<MovingObject>().currentFace;
				// The offset is applied before saving startPos, so startPos is the shifted
				// position.
				transform.localPosition += new Vector3(-0.25f,-0.4f,0);
				startPos = transform.localPosition;
		}
		
		void FixedUpdate ()
		{
			if(EditorController.editorMode) {
				return;
			}

			// Two 80-frame phases, 0.03 up and then as far back down, each with its own horizontal
			// flip of the sprite.
			if(phase==0) {
				timer++;
				if(timer==80) {
					phase = 1;
					timer = 0;
					GetComponent<MovingObject>().velocity = new Vector3(0,-0.03f,0);
					transform.localScale = new Vector3(1,1,1);
				}
				// The frame index is timer modulo the sprite count, so each phase restarts at
				// frame 0.
				spriteObject.GetComponent<SpriteRenderer>().sprite = GameController.instance.character.walkingSprites[timer%GameController.instance.character.walkingSprites.Length];
			} else if(phase==1) {
				timer++;
				if(timer==80) {
					phase = 0;
					timer = 0;
					GetComponent<MovingObject>().velocity = new Vector3(0,0.03f,0);
					// scale.x is -1 while moving up and 1 while moving down; the first upward
					// phase keeps the scene's scale.
					transform.localScale = new Vector3(-1,1,1);
				}
				spriteObject.GetComponent<SpriteRenderer>().sprite = GameController.instance.character.walkingSprites[timer%GameController.instance.character.walkingSprites.Length];
			}



				// Movement is in world space: 80 × 0.03 gives 2.4 units per phase.
				transform.position += GetComponent<MovingObject> ().velocity;
		}
}
