/*
 * Walks an enemy along its face with a pulsing gait, turns it at walls and ledges, and settles
 * contact with the character. FixedUpdate moves it by its MovingObject velocity, probes
 * collisionWall and forwardGround and calls turnAround(); the turn animation then reverses
 * velocity and flips the sprite. checkForDeath() picks die() or the character's death, and after
 * die() sets deadTimer the next FixedUpdate unregisters and deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class WalkerEnemy : MonoBehaviour
{

		public Sprite[] walkSprites;
		public Sprite[] turnSprites;


		public Transform collisionWall;
		public LayerMask collisionMask;
		public Transform forwardGround;
		public GameObject spriteObject;

		private SpriteRenderer sr;

		private int turnTimer;
		private int slowDownTimer;
		private int deadTimer;

		public bool hasStar;

		/// <summary>
		/// Gait counter; turnAround() sets it to 0 and the increment later in the same step makes
		/// it 1, restarting the gait at frame 0.
		/// </summary>
		int walkTimer = 1;

		[ContextMenu("Sort Frames by Name")]
		public void DoSortFrames()
		{
				System.Array.Sort(walkSprites, new System.Comparison<Sprite>(
						(a, b) => a.name.CompareTo(b.name)));
				
				Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
		}
		// Use this for initialization
		void Start ()
		{
				sr = GetComponentInChildren<SpriteRenderer> ();	
			// 0.042 per step along the enemy's local x, turned into a world vector.
			Vector3 velocity = new Vector3(0.042f,0,0);
			gameObject.GetComponent<MovingObject>().velocity = transform.TransformVector(velocity);
		}
		
		void FixedUpdate ()
		{
				if(EditorController.editorMode) {
					return;
				}

				if(deadTimer>0) {
						deadTimer++;
						gameObject.GetComponent<MovingObject>().removeAllClones();
						GameController.instance.level.movingObjects.Remove(gameObject.GetComponent<MovingObject>());
						gameObject.SetActive(false);
						return;
				}

				if(gameObject.GetComponent<MovingObject>().currentFace.isCrushed) {
						return;
				}

				if(walkTimer>0) {

						// Three steps per frame; full speed only at indices 7 to 10 and 19 to 22,
						// so walkTimer 24 gives index 8 and full speed.
						int spriteIndex = (walkTimer/3)%walkSprites.Length;
						if((spriteIndex>6 && spriteIndex<11)  || (spriteIndex>18 && spriteIndex<23)) {
								transform.position += gameObject.GetComponent<MovingObject>().velocity;
								slowDownTimer = 0;
						} else {
								slowDownTimer++;
								// Elsewhere speed is divided by slowDownTimer * 0.25, floored at
								// 1: full speed for 4 steps, half at step 8, a quarter at step 16.
								float slowDown = slowDownTimer;								
								slowDown *= 0.25f;
								if(slowDown<1f) {
										slowDown = 1f;
								}	
								
								transform.position += gameObject.GetComponent<MovingObject>().velocity/slowDown;
						}
						Collider2D obstacle = Physics2D.OverlapCircle (collisionWall.position, 0.05f, collisionMask);
						if(obstacle!=null) {
								turnAround();
						}
						bool offFace = false;
						Vector3 groundPoint = forwardGround.position;
						// The probe is off the face when its face2d-local x or y lies outside half
						// of quadScale; missing ground there does not count as a ledge.
						groundPoint = gameObject.GetComponent<MovingObject>().currentFace.face2d.transform.InverseTransformPoint(groundPoint);
						if(groundPoint.x<=-gameObject.GetComponent<MovingObject>().currentFace.quadScale/2 || groundPoint.x>gameObject.GetComponent<MovingObject>().currentFace.quadScale/2) {
							offFace = true;
						}
						if(groundPoint.y<=-gameObject.GetComponent<MovingObject>().currentFace.quadScale/2 || groundPoint.y>gameObject.GetComponent<MovingObject>().currentFace.quadScale/2) {
							offFace = true;
						}
						Collider2D ground = Physics2D.OverlapCircle (forwardGround.position, 0.01f, collisionMask);
						if(ground==null && !offFace) {
								turnAround();
						}
						
						sr.sprite = walkSprites[(walkTimer/3)%walkSprites.Length];
						walkTimer++;
				}


				if(turnTimer>0) {
						// Shows turnSprites[0] for turnTimer 1 to 3 and turnSprites[1] for 4 to 7,
						// replacing this step's walk sprite; at 8 the turn ends.
						sr.sprite = turnSprites[turnTimer/4];	
						turnTimer++;
						if(turnTimer/4==2) {
								turnTimer = 0;
								walkTimer++;
								// Reverses velocity and swaps sprite scale.x between -1 and 1.
								gameObject.GetComponent<MovingObject>().velocity *= -1;								
								Vector3 scale = spriteObject.transform.localScale;
								if(scale.x>0) {
									scale.x = -1;
								} else {
									scale.x = 1;
								}
								spriteObject.transform.localScale = scale;
						}
				}
		}

		void turnAround() {
				if(turnTimer==0) {
						turnTimer = 1;
						walkTimer = 0;
						slowDownTimer = 0;
				}
		}

		public void die() {
			if(deadTimer==0) {
				// left part
				GameObject leftPart = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().walkerParticles, 0, new Vector3 (0, 0, 0), null);
				float left_horizontal = UnityEngine.Random.Range (-4f, -2f);
				float left_up = UnityEngine.Random.Range (6f, 10f);
				float left_z = UnityEngine.Random.Range (-12f, -10f);
				leftPart.GetComponent<FallingParticle> ().fall (transform, gameObject.GetComponent<MovingObject> ().currentFace, new Vector3 (0, -0.2f, 0.2f), new Vector3 (left_horizontal, left_up, left_z), true);
				
				
				// right part
				GameObject rightPart = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().walkerParticles, 1, new Vector3 (0, 0, 0), null);
				float right_horizontal = UnityEngine.Random.Range (2f, 4f);
				float right_up = UnityEngine.Random.Range (6f, 10f);
				float right_z = UnityEngine.Random.Range (-12f, -10f);
				rightPart.GetComponent<FallingParticle> ().fall (transform, gameObject.GetComponent<MovingObject> ().currentFace, new Vector3 (0, 0.8f, -1), new Vector3 (right_horizontal, right_up, right_z), true);
				
				// Sets global 3D gravity to twice the 2D gravity rotated into the current face,
				// affecting every rigidbody in the scene.
				Physics.gravity = gameObject.GetComponent<MovingObject> ().currentFace.transform.localToWorldMatrix.MultiplyVector (Physics2D.gravity * 2);
				
				deadTimer = 1;
				
				GameObject impactAnim = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().genericImpactParticles, 0, transform.localPosition, transform.parent);
				impactAnim.GetComponent<AnimatedParticle> ().reset ();			
				
				// A star drops only if this enemy carries one and the level's star is not yet
				// collected; it takes the enemy's pose and face with its glow shown.
				if (hasStar && !GlobalSettings.getInstance ().hasCollectedStar (GlobalSettings.getInstance ().levelNumber)) {
						GameObject star = (GameObject)Instantiate (GameController.instance.getPrefab ("star"));
						star.transform.parent = transform.parent;
						star.transform.position = transform.position;
						star.transform.rotation = transform.rotation;
						star.GetComponent<MovingObject>().currentFace = gameObject.GetComponent<MovingObject>().currentFace;
						star.gameObject.GetComponent<Collectible>().glowObject.GetComponent<SpriteRenderer>().enabled = true;
						Achievements.report(Achievements.ACHIEVEMENTS.find_gem_inside_enemy);

				}
				SoundManager.getInstance().playSound("enemy hit",0.3f);
			}
		}

		public void checkForDeath() {
			// The enemy dies when its position in the character's local space is above 0.1 in y
			// during jump steps 1 to 39, or while hasKilledEnemyTimer runs; otherwise the
			// character dies.
			if(((GameController.instance.character.transform.InverseTransformPoint(transform.position).y>0.1f && GameController.instance.character.jumpTimer<40 && GameController.instance.character.jumpTimer>0) || GameController.instance.character.hasKilledEnemyTimer>0)) {
				die();
				// Setting the timer lets further contacts in that window kill too; the character
				// keeps half its vertical relative velocity.
				GameController.instance.character.hasKilledEnemyTimer = 1;
				GameController.instance.character.setRelativeVelocity(new Vector3(0,GameController.instance.character.getRelativeVelocity().y/2,0),true,false);
			Camera.main.GetComponent<CameraController>().screenShake(1.6f,UnityEngine.Random.Range(-1f,1f),UnityEngine.Random.Range(-1f,1f));
			} else {
						GameController.instance.character.die(null, false, false);
			}
		}


}
