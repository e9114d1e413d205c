/*
 * Lets the character dock into this spinner and drive level objects by spinning it. FixedUpdate
 * docks the character near dockPoint when the spinner's rotation matches the face's screen
 * direction; while docked, spin() adds velocity that FixedUpdate decays, animates and turns into
 * movement of drop-tower cubes or the level's polyhedron. dock() saves and overrides four camera
 * settings and release() restores them, so the two stay paired. dockTimer above zero marks
 * docking, and releaseTimer gives a 20-step cooldown before docking again.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{

		public Sprite[] spinningSprites;		
		public Transform dockPoint;
		public Face face;
		
		private SpriteRenderer sr;

		
		
		private int dockTimer;
		private int releaseTimer;

		private float frame = 0;
		private float characterFrame = 0;
		private float spinningVelocity;
		bool hasPassedMinimumVel;
		int noSpinTimer;

		EditorController.DIRECTION orientation;

		bool dropTowerLevel;
		bool cannonTravelLevel;
		bool ARCannonLevel;

		float characterScale = 1;
		/// <summary>
		/// Scales for the first seven steps after a dock or spin, indexed by noSpinTimer - 1, so
		/// noSpinTimer 1 gives 1.2 and 7 gives 1.
		/// </summary>
		float[] characterScales = new float[7] {1.2f,1.15f,1.1f,1,0.9f,0.95f,1};

		/// <summary>
		/// Copy of the level's camera settings taken in dock() and written back in release(); it
		/// holds nothing useful before the first dock.
		/// </summary>
		CameraController.CAMERA_LEVEL_SETTINGS cameraSettings_save;


		[ContextMenu("Sort Frames by Name")]
		public void DoSortFrames()
		{
				System.Array.Sort(spinningSprites, new System.Comparison<Sprite>(
						(a, b) => a.name.CompareTo(b.name)));

				Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
		}


		// Use this for initialization
		void Start ()
		{
				sr = GetComponentInChildren<SpriteRenderer> ();	
				dropTowerLevel = GameController.instance.level.gameObject.GetComponent<DropTowerLevel>()!=null;
				cannonTravelLevel = GameController.instance.level.gameObject.name == "cannon travelling";
				ARCannonLevel = GameController.instance.level.gameObject.name == "AR_cannons";

		}
		
		void FixedUpdate ()
		{
				if(EditorController.editorMode) {
					return;
				}

				if(dockTimer == 0) {
					if((dockPoint.position - GameController.instance.character.transform.position).magnitude < 0.5f) {
						bool docking = false;
						// The spinner's local z rotation must match the face's screen direction:
						// exactly 0 for UP, 179 to 181 for DOWN, 89 to 91 for LEFT, strictly
						// between 269 and 271 for RIGHT.
						orientation = EditorController.getScreenDirection(face,EditorController.DIRECTION.UP);
						if(orientation==EditorController.DIRECTION.UP) {
							if(transform.localEulerAngles.z==0) {
								docking = true;
							}
						} else if(orientation==EditorController.DIRECTION.DOWN) {
							if(transform.localEulerAngles.z>=179) {
								if(transform.localEulerAngles.z<=181) {
									docking = true;
								}
							}
						} else if(orientation==EditorController.DIRECTION.LEFT) {
							if(transform.localEulerAngles.z>=89) {
								if(transform.localEulerAngles.z<=91) {
									docking = true;
								}
							}
						} else if(orientation==EditorController.DIRECTION.RIGHT) {
							if(transform.localEulerAngles.z>269) {
								if(transform.localEulerAngles.z<271) {
									docking = true;
								}
							}
						}
						if(docking) {
							dock();
						}
					}
					characterScale = 1f;
				} else {
					dockTimer++;
					// The sprite frame advances velocity/10 per step and wraps by modulo; at the
					// cap of 19 that is 1.9 frames per step.
					frame += spinningVelocity/10;
					sr.sprite = spinningSprites[(int)frame%spinningSprites.Length];

					// Once every 60 docked steps, each drop-tower cube has a 1 in 6 chance and the
					// cannon polyhedron a 1 in 3 chance to shed debris from its bottom face.
					if((dockTimer%60)==0) {
						if(dropTowerLevel) {
							for(int j=0;j<GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().movingCubes.Length;j++) {
								int value = UnityEngine.Random.Range(0,6);
								if(value==0) {
									GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().movingCubes [j].createDebris (GameController.instance.level.gameObject.GetComponent<DropTowerLevel> ().movingCubes [j].getFace ("bottom"));
								}
							}
						}
						if(cannonTravelLevel) {
							int value = UnityEngine.Random.Range(0,3);
							if(value==0) {
								Polyhedron polyhedron = face.transform.parent.gameObject.GetComponent<Polyhedron>();
								polyhedron.createDebris(polyhedron.getFace("bottom"));
							}
						}
					}


					characterFrame += spinningVelocity/20;
					GameController.instance.character.sr.sprite = GameController.instance.character.spinSprites[(int)characterFrame%GameController.instance.character.spinSprites.Length];

					// Decay is 0.25 per step above 15 and 0.15 below, floored at 0; from 19 it
					// takes 16 steps to reach 15 and about 94 more to fall under 1.
					if(spinningVelocity>15) {
						spinningVelocity -= 0.25f;
					} else {
						spinningVelocity -= 0.15f;
					}
					if(spinningVelocity<0) {
						spinningVelocity = 0f;
					}
					// Release on slowdown only after velocity has passed 3.5, so the low starting
					// velocity does not eject the character at once.
					if(hasPassedMinimumVel && spinningVelocity<1) {
						release ();						
					}
					if(noSpinTimer >= 1 && (noSpinTimer-1)<=6) {
						characterScale = characterScales[noSpinTimer-1];
					} else {
						characterScale = 1f;
					}
				}

				if(releaseTimer>0) {
					releaseTimer++;
					if(releaseTimer==20) {
						releaseTimer = 0;
					}
				}
				noSpinTimer++;
				// One spin adds only 3, so two are needed to pass 3.5; otherwise the character is
				// released about 51 steps after the dock or last spin, since spin() resets
				// noSpinTimer.
				if(dockTimer>0 && !hasPassedMinimumVel && noSpinTimer>50) {
					release();
				}

				Polyhedron facePolyhedron = face.transform.parent.gameObject.GetComponent<Polyhedron>();
				Vector3 v = face.transform.TransformVector(transform.up);
				if(spinningVelocity>0) {
					// On the drop tower, UP moves every cube up by velocity/500 per step unless
					// the platform is blocked, which zeroes velocity; DOWN moves them down with no
					// such check.
					if(dropTowerLevel) {
						for(int j=0;j<GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().movingCubes.Length;j++) {
							if(orientation==EditorController.DIRECTION.UP) {
								if(!GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().platformIsBlockedUp()) {
									GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().movingCubes [j].transform.position += new Vector3 (0, spinningVelocity / 500, 0);
								} else {
									spinningVelocity = 0;
								}
							} else if(orientation==EditorController.DIRECTION.DOWN) {
								GameController.instance.level.gameObject.GetComponent<DropTowerLevel>().movingCubes [j].transform.position += new Vector3 (0, -spinningVelocity / 500, 0);
							}
						}
					}

					if(cannonTravelLevel) {
						facePolyhedron.transform.position += v * spinningVelocity / 500;
					}

					if(ARCannonLevel) {
						facePolyhedron.transform.position += face.transform.forward * spinningVelocity / 500 * GameController.instance.level.AR_SCALE;
					}
				}

				// While undocked and the character is alive, the cannon polyhedron moves opposite
				// to v by 5/290 per step.
				if(dockTimer==0 && GameController.instance.character.deadTimer==0 && cannonTravelLevel) {
					facePolyhedron.transform.position -= v * 5f/290;
				}

				facePolyhedron.currentSpeed = spinningVelocity/120;
		}

		void dock() {			
			if(dockTimer==0 && releaseTimer==0) {
				dockTimer = 1;

				// Snaps the character to dockPoint, freezes it and links it to this spinner; the
				// spinner's BoxCollider2D stays off until release.
				GameController.instance.character.transform.position = dockPoint.position;
				GameController.instance.character.setFrozen(true);
				GameController.instance.character.dockTimer = 1;
				GameController.instance.character.spinnerDockedIn = this;
				hasPassedMinimumVel = false;
				characterFrame = 0;
				noSpinTimer = 0;
				GetComponent<BoxCollider2D>().enabled = false;

				GameController.instance.character.spriteObj.transform.localScale = new Vector3(1,1,1);

				// Only these four camera fields are saved before being overridden, and release()
				// restores the same four.
				cameraSettings_save = new CameraController.CAMERA_LEVEL_SETTINGS();
				cameraSettings_save.distance = GameController.instance.level.cameraLevelSettings.distance;
				cameraSettings_save.positionEasingValue = GameController.instance.level.cameraLevelSettings.positionEasingValue;
				cameraSettings_save.weightOfcurrentFaceDivider = GameController.instance.level.cameraLevelSettings.weightOfcurrentFaceDivider;
				cameraSettings_save.sideFactorThreshold = GameController.instance.level.cameraLevelSettings.sideFactorThreshold;
				GameController.instance.level.cameraLevelSettings.distance = 20f;
				GameController.instance.level.cameraLevelSettings.positionEasingValue = 1f;
				GameController.instance.level.cameraLevelSettings.weightOfcurrentFaceDivider =10000;
				GameController.instance.level.cameraLevelSettings.sideFactorThreshold = 0;
				SoundManager.getInstance().playSound("button",0.65f);
			}

		}

		void release() {
			if(releaseTimer==0) {
				releaseTimer = 1;
				GameController.instance.character.setFrozen(false);
				dockTimer = 0;
				GameController.instance.character.dockTimer = 0;
				GameController.instance.character.spinnerDockedIn = null;
				GetComponent<BoxCollider2D>().enabled = true;
				spinningVelocity = 0;
				GameController.instance.level.cameraLevelSettings.distance = cameraSettings_save.distance;
				GameController.instance.level.cameraLevelSettings.positionEasingValue = cameraSettings_save.positionEasingValue;
				GameController.instance.level.cameraLevelSettings.weightOfcurrentFaceDivider = cameraSettings_save.weightOfcurrentFaceDivider;
				GameController.instance.level.cameraLevelSettings.sideFactorThreshold = cameraSettings_save.sideFactorThreshold;
			}
		}

		/// <summary>
		/// Each call adds 3, capped at 19, and restarts noSpinTimer and so the scale pulse;
		/// velocity above 3.5 arms release on slowdown.
		/// </summary>
		public void spin() {
			spinningVelocity += 3f;
			if(spinningVelocity>19) {
				spinningVelocity = 19;
			}
			if(spinningVelocity>3.5f) {
				hasPassedMinimumVel = true;
			}
			noSpinTimer = 0;
		}
}
