/*
 * Arms a TNT box when pressed in line with its face's screen direction, then plays a timed
 * sequence off triggerTimer. Frames advance every two steps, warning signs show on
 * linkedPolyhedron at step 40, the camera can lock onto the explosion at face.TNT_BOX_TIME, the
 * explosion fires 30 steps later and, in levels with BlowUpTower, the cubes above move down 60
 * steps after that mark.
 */
using UnityEngine;
using System.Collections.Generic;

public class TntBox : MonoBehaviour
{
		public Sprite[] sprites;
		
		private SpriteRenderer sr;
		
		
		EditorController.DIRECTION orientation;
		public Face face;
		public Polyhedron linkedPolyhedron;
		GameObject handleObject;

		int triggerTimer;
		bool pressed = false;


		
		[ContextMenu("Sort Frames by Name")]
		public void DoSortFrames()
		{
				System.Array.Sort(sprites, new System.Comparison<Sprite>(
						(a, b) => a.name.CompareTo(b.name)));
				
				Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
		}
		
		// Use this for initialization
		void Start ()
		{
				sr = GetComponent<SpriteRenderer> ();	
				handleObject = gameObject.transform.GetChild(0).gameObject;
		}
		
		void FixedUpdate ()
		{
				if(EditorController.editorMode) {
					return;
				}

				if(pressed) {
				if(triggerTimer>0) {
						// Two steps per sprite, so triggerTimer 7 shows sprite 3; after the last
						// sprite the frame stays put.
						int value = triggerTimer/2;
							
						if(value<=sprites.Length-1) {
							sr.sprite = sprites[value];
						}
						
						
						// triggerTimer never stops counting, so each milestone below fires once,
						// on exact equality.
						triggerTimer++;

					if(triggerTimer==40) {
						linkedPolyhedron.showWarningSignsOnAllFaces();
					}

					if(triggerTimer==face.TNT_BOX_TIME) {
						if(face.EXPLOSION_CAMERA_EVENT) {
							// The camera holds its current position and targets the explosion with
							// world up instead of gravity.
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = true;
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.forcedPosition = Camera.main.transform.position;
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = true;
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.useGravityForTarget = false;
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.upVectorForTarget = Vector3.up;
							Camera.main.GetComponent<CameraController>().cameraLevelSettings.target = linkedPolyhedron.explosion.gameObject;
							// The easing change goes to the level's settings, not the camera's
							// own.
							GameController.instance.level.cameraLevelSettings.positionEasingValue = 8;
						}
					}

					if(triggerTimer==(face.TNT_BOX_TIME+30)) {
						linkedPolyhedron.explosion.explode();
					}
					
					if(triggerTimer==(face.TNT_BOX_TIME+60)) {
						if(GameController.instance.level.gameObject.GetComponent<BlowUpTower>()!=null) {
							List<Polyhedron> cubesAbove = GameController.instance.level.gameObject.GetComponent<BlowUpTower>().findCubesAbove(linkedPolyhedron);
							for(int i=0;i<cubesAbove.Count;i++) {
								// Each cube found above the linked polyhedron is given a move of
								// (0, -10, 0).
								cubesAbove[i].triggerMove(new Vector3(0, -10,0));
							}
						}
					}
				}
				}
		}

		public void press() {
				if(EditorController.editorMode) {
					return;
				}

				// A pressed box ignores further presses.
				if(pressed) return;

				bool pressing = false;
				// The box's local z rotation must be 0 for UP, 179 to 181 for DOWN, 89 to 91 for
				// LEFT, strictly between 269 and 271 for RIGHT.
				orientation = EditorController.getScreenDirection(face,EditorController.DIRECTION.UP);
				if(orientation==EditorController.DIRECTION.UP) {
						if(transform.localEulerAngles.z==0) {
								pressing = true;
						}
				} else if(orientation==EditorController.DIRECTION.DOWN) {
						if(transform.localEulerAngles.z>=179) {
								if(transform.localEulerAngles.z<=181) {
										pressing = true;
								}
						}
				} else if(orientation==EditorController.DIRECTION.LEFT) {
						if(transform.localEulerAngles.z>=89) {
								if(transform.localEulerAngles.z<=91) {
										pressing = true;
								}
						}
				} else if(orientation==EditorController.DIRECTION.RIGHT) {
						if(transform.localEulerAngles.z>269) {
								if(transform.localEulerAngles.z<271) {
										pressing = true;
								}
						}
				}
				if(pressing) {
						triggerTimer = 1;
						pressed = true;
					// The handle child moves to local y 2, and the sound plays only on a
					// successful press.
					handleObject.transform.localPosition = new Vector3(handleObject.transform.localPosition.x,2,0);
				SoundManager.getInstance().playSound("button",0.8f);
				}
		}
}
