/*
 * Drives the player character of a 2D platformer whose levels sit on the faces of 3D polyhedra.
 * FixedUpdate runs each tick in a fixed order: face alignment, freeze pinning, the entrance and
 * exit scale animations, revive blinking, the death sequence (which returns early), jump velocity
 * shaping, then updatePhysics, updateAnimation and updateCharacter3D. Velocities are converted
 * into the character's local frame with InverseTransformVector, edited there, and mapped back with
 * localToWorldMatrix, so "up" always means away from the current face's floor. Most behaviour is
 * gated by integer tick counters (jumpTimer, deadTimer, reviveTimer and others), where zero means
 * inactive.
 */
using UnityEngine;

public class Character : MonoBehaviour {
	private enum ANIM_STATE {
		WALK, JUMP, JUMP_WIND_UP, FALL, HOVER, HOVER_WIND_DOWN, LAND, IDLE, TURN, FACE_PLANT
	}


	/// <summary>
	/// Values are single bits, so they can be combined as flags.
	/// </summary>
	public enum DIRECTION {
		UP 		= 0x01,
		DOWN 	= 0x02,
		RIGHT 	= 0x04,
		LEFT 	= 0x08
	}
	/// <summary>
	/// Returns the reverse of a single direction; any value that is not exactly one of the four,
	/// such as a combined flag, falls through to UP.
	/// </summary>
	private DIRECTION oppositeDirection (DIRECTION dir) {
		switch (dir) {
		case DIRECTION.UP: return DIRECTION.DOWN;
		case DIRECTION.DOWN: return DIRECTION.UP;
		case DIRECTION.RIGHT: return DIRECTION.LEFT;
		case DIRECTION.LEFT: return DIRECTION.RIGHT;
		}
		return DIRECTION.UP;
	}

	/// <summary>
	/// Editor context-menu action that orders every sprite array by asset name with
	/// string.CompareTo, which is culture-sensitive. Frame order matters because the animation code
	/// indexes these arrays by tick counters.
	/// </summary>
	[ContextMenu("Sort Frames by Name")]
	void DoSortFrames () {
		System.Array.Sort (walkingSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (jumpSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (jumpWindUpSprites, 	(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (fallSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (hoverSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (hoverWindDownSprites,(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (landSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (idleSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (turnSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (deathImpactSprites, 	(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (facePlantSprites, 	(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });
		System.Array.Sort (spinSprites, 		(Sprite a, Sprite b) => { return a.name.CompareTo (b.name); });

		Debug.Log (gameObject.name+".frames have been sorted alphabetically.");
	}

	// Purpose: getting the conveyor belt velocities, if any applies.
	Vector2 getConveyorBeltVelocities () {
		// Averages the velocities of up to two belts the character touches, so standing across two
		// belts does not add their speeds. Example: belts at (2,0) and (4,0) give (3,0); one belt
		// gives its own velocity; no belt gives zero.
		Vector2 res = Vector2.zero;
		int numVelocities = 0;
		if (conveyorBelt != null) {
			res += conveyorBelt.getVelocity ();
			numVelocities++;
		}
		if (conveyorBelt2 != null) {
			res += conveyorBelt2.getVelocity ();
			numVelocities++;
		}
		if (numVelocities > 0) {
			res /= (float)numVelocities;
		}
		return res;
	}


	/// <summary>
	/// The world-space gravity is the character's local down vector scaled by gravityValue, so a
	/// rotated character pulls Physics2D gravity toward its own floor. That gravity setting is
	/// global and shared by every 2D body in the scene.
	/// </summary>
	void Start () {
		sr = gameObject.GetComponentInChildren<SpriteRenderer>();
		body = GetComponent<Rigidbody2D>();
		Vector3 gravityVec = new Vector3 (0, -gravityValue, 0);
		gravityVec = transform.localToWorldMatrix.MultiplyVector (gravityVec);
		Physics2D.gravity = gravityVec;
		setConstraints ();

		// Indexed by (int)ANIM_STATE in updateAnimation, so the order of this array must match the
		// enum order exactly.
		anims = new Sprite[][] {
			walkingSprites,
			jumpSprites,
			jumpWindUpSprites,
			fallSprites,
			hoverSprites,
			hoverWindDownSprites,
			landSprites,
			idleSprites,
			turnSprites,
			facePlantSprites
		};
		frozenPos = transform.position;
	}

	// update the 3d character used for rendering.
	public GameObject updateCharacter3D () {
		// Lazily creates the 3D proxy under the level, then places it each call by mapping the
		// character's local x,y onto the current face. Its up vector comes from the camera's
		// gravity target.
		if (character3D == null) {
			character3D = new GameObject ();
			character3D.name = "character3D";
			character3D.transform.parent = GameController.instance.level.transform;
		}

		Vector3 localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, 0);
		Face face = gameObject.GetComponent<MovingObject> ().currentFace;
		character3D.transform.position = face.transform.TransformPoint (localPosition);
		Quaternion rotation = Quaternion.LookRotation (face.transform.forward, Camera.main.GetComponent<CameraController >().gravityTarget);
		character3D.transform.rotation = rotation;

		return character3D;
	}

	public GameObject getCharacter3D () {
		if (character3D == null) {
			updateCharacter3D ();
		}
		return character3D;
	}

	/// <summary>
	/// Freezing captures the current position, and FixedUpdate then pins the character to it.
	/// Unfreezing leaves the old frozenPos in place but stops using it.
	/// </summary>
	public void setFrozen (bool f) {
		if (f == true) {
			frozenPos = transform.position;
		}
		frozen = f;
	}

	public void setVisible (bool visible) {
		gameObject.GetComponentInChildren<SpriteRenderer> ().enabled = visible;
	}

	/// <summary>
	/// Only the first call starts the exit animation, because disappearTimer stays non-zero
	/// afterwards.
	/// </summary>
	public void enterGate () {
		if (disappearTimer == 0) {
			disappearTimer = 1;
			setRelativeVelocity (new Vector3 (0, 0, 0));
		}
	}

	void Update () {
		// The R key restarts the character through revive.
		if (Input.GetKeyUp(KeyCode.R)) {
			revive();
		}
	}
	public float walkingSpeed = 4.5f;
	public float speedReductionFactor = 0.77f;
	public float maxFallingSpeed = 10f;
	public float gravityValue = 25f;

	void FixedUpdate () {
		jumpTimer_last = jumpTimer;
		// 20 * 60 = 1200 consecutive airborne ticks of levitateTimer, which counts up in
		// updateAnimation. The equality fires once per streak, and the achievement is reported
		// only on the level with this exact name.
		if (levitateTimer == 20 * 60) {
			bool isSpikyBelt = (GameController.instance.level.gameObject.name == "spiky conveyor belt");
			if (isSpikyBelt) {
				Achievements.report (Achievements.ACHIEVEMENTS.levitate);
			}
		}

		// align on a face
		if (alignTimer > 0) {
			// Eases toward alignTarget by 40 percent of the remaining gap per tick (the gap
			// divided by 2.5). It stops once a step is under 1/16 of a tile, or when the counter
			// reaches 9, so at most about eight steps run. If the character leaves alignStartFace
			// meanwhile, it is sent back and snapped to the target.
			alignTimer++;
			if (alignTimer == 9) {
				alignTimer = 0;
			} else {
				Vector3 delta = new Vector3 (alignTarget.x - transform.position.x, alignTarget.y - transform.position.y, 0) / 2.5f;
				transform.position += delta;
				if (delta.magnitude < ((1.0f/16.0f)*Face.tileSizeInMeters)) {
					alignTimer = 0;
				}
				if (gameObject.GetComponent<MovingObject> ().currentFace != alignStartFace) {
					gameObject.GetComponent<MovingObject> ().switchFace (alignStartFace);
					alignTimer = 0;
					transform.position = new Vector3 (alignTarget.x, alignTarget.y, transform.position.z);
				}
			}
		}


		// Runs every tick while frozen, overriding any velocity the physics step produced.
		if (frozen) {
			transform.position = frozenPos;
			body.velocity = Vector2.zero;
		}
		// level entrance animation
		if (appearTimer > 0) {
			// Scale grows by 0.1 per tick. For example, appearTimer 1 gives 0.2 and appearTimer 9
			// gives 1.0, which then snaps to exactly 1 and ends the animation.
			float f = 0.1f + appearTimer / 10.0f;
			spriteObject.transform.localScale = new Vector3(f, f, f);
			appearTimer ++;
			if (f >= 1) {
				f = 1.0f;
				spriteObject.transform.localScale = new Vector3(1, 1, 1);
				appearTimer = 0;
			}
		// level exit animation
		} else if (disappearTimer > 0) {
			body.velocity = Vector2.zero;
			// Shrinks by 1/25 per tick and bottoms out at 0.2 from disappearTimer 20 on. Before
			// tick 40 the character drifts 10 percent of the way toward the exit per tick, but
			// only while both share a face; from tick 40 on it stays frozen and hidden.
			float f = 1 - (disappearTimer / 25.0f);
			spriteObject.transform.localScale = new Vector3(f, f, f);
			disappearTimer ++;
			if (f <= 0.2f) {
				f = 0.2f;
				spriteObject.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			}
			if (disappearTimer < 40) {
				if (transform.GetComponent<MovingObject> ().currentFace == GameController.instance.level.exit.GetComponent<MovingObject> ().currentFace) {
					transform.position += (GameController.instance.level.exit.startPos - transform.position) / 10.0f;
				}
			} else {
				setFrozen (true);
				setVisible (false);
			}
		}

		// respawning animation
		if (reviveTimer > 0) {
			// The sprite blinks, visible for five of every ten ticks. From tick 5 it is unfrozen
			// once its face is not crushed. The blinking ends at 3 * 60 = 180 ticks, again only if
			// the face is not crushed.
			reviveTimer++;
			sr.enabled = reviveTimer % 10 >= 5;
			if (reviveTimer == 5 && !gameObject.GetComponent<MovingObject> ().currentFace.isCrushed) {
				setFrozen (false);
			}
			if (reviveTimer > 5 && !gameObject.GetComponent<MovingObject> ().currentFace.isCrushed) {
				setFrozen (false);
			}
			if (reviveTimer >= 3 * 60 && !gameObject.GetComponent<MovingObject> ().currentFace.isCrushed) {
				sr.enabled = true;
				reviveTimer = 0;
			}
		} 

		// death timer
		if (deadTimer > 0) {
			// Ticks 1 and 30 stop the music and then start the fail theme. Tick 80 ends the game
			// and reloads the game scene.
			if (deadTimer == 1) {
				SoundManager.getInstance().stopMusic();
			}
			if (deadTimer == 30) {
				SoundManager.getInstance().playMusic(SoundManager.MUSIC.FAIL, 0.9f, 0, false);
			}
			// death impact
			if (deadTimer <= 16) {
				// Shows frame deadTimer for ticks 1 to 16, so deathImpactSprites needs at least 17
				// entries.
				deathImpact.GetComponent<SpriteRenderer>().sprite = deathImpactSprites[deadTimer];
			} else {
				deathImpact.SetActive(false);
			}
			// While a crushing face stays crushed, the death countdown pauses. Once the face
			// releases, crushFace is cleared further down and counting resumes on the next tick.
			if (crushFace == null) {
				deadTimer ++;
			}

			if (deadTimer == 80) {
				if (AdsManager.instance != null) {
					AdsManager.instance.EndOfGame ();
				}
				GameController.instance.transition.fadeIn(TransitionController.SCENE.GAME, true, true);
			}
			if (crushFace != null && crushFace.isCrushed == false) {
				crushFace = null;
			}

			// crush animation
			if (hasBeenCrushed) {
				// Flickers between the two crush frames at random: a 1 in 20 chance per tick to
				// switch to frame 1, and a 1 in 5 chance to fall back to frame 0.
				if (sr.sprite == deathCrushSprites[1] && UnityEngine.Random.Range(0, 5) == 0) {
					sr.sprite = deathCrushSprites[0];
				}
				if (UnityEngine.Random.Range(0, 20) == 0) {
					sr.sprite = deathCrushSprites[1];
				}
			}
			updateCharacter3D ();
			// A dead character skips jumping, physics probes and animation entirely.
			return;
		}

		// Fires a jump that was buffered while jumpTimer was between 1 and 13. Zeroing jumpTimer
		// first lets jump() take its normal path.
		if (jumpBuffer == true && jumpTimer == 14) {
			jumpTimer = 0;
			jump ();
		}

		// jumping
		if (jumpTimer > 0) {
			// The jump runs for 53 ticks. Up to tick 16, vertical velocity decays toward the
			// belt's vertical velocity; after that, it is held at the belt value (zero with no
			// belt) to hover, until tick 54 resets the timer.
			Vector3 vel3 = body.velocity;
			vel3 = transform.InverseTransformVector (vel3);
			Matrix4x4 localToWorld = transform.localToWorldMatrix;
			Vector3 conveyorBeltVel3 = Vector3.zero;
			if (conveyorBelt != null || conveyorBelt2 != null) {
				conveyorBeltVel3 = getConveyorBeltVelocities ();
				conveyorBeltVel3 = transform.InverseTransformVector (conveyorBeltVel3);
			}
			if (jumpTimer <= 16) {
				float vMain = conveyorBeltVel3.y - vel3.y;

				// reduce speed slowly
				float tempVelY = 0.0f;
				// The relative vertical speed keeps 94 percent per tick, or 89 percent on a belt
				// moving down or level. Example with no belt: 15.5 becomes 14.57 after the first
				// tick.
				if ((conveyorBelt == null && conveyorBelt2 == null) || conveyorBeltVel3.y > 0) {
					tempVelY = conveyorBeltVel3.y - vMain * 0.94f;
				} else {
					tempVelY = conveyorBeltVel3.y - vMain * 0.89f;
				}

				vel3 = localToWorld.MultiplyVector(new Vector3(vel3.x, tempVelY, 0));
				body.velocity = vel3;


				Vector3 vel3_2 = body.velocity;
				vel3_2 = transform.InverseTransformVector (vel3_2);
				// Once the rise drops below half a unit above the belt, the levitation count
				// starts over.
				if (vel3_2.y < conveyorBeltVel3.y + 0.5f ) {
					levitateTimer = 0;
				}
			} else {
				vel3 = localToWorld.MultiplyVector(new Vector3(vel3.x, conveyorBeltVel3.y, 0));
				body.velocity = vel3;
			}
			jumpTimer ++;
			if (jumpTimer == 18 * 3) {
				jumpTimer = 0;
			}
		}
		if (jumpTimer == 0) {
			// On a belt with no jump running, vertical velocity closes 6 percent of its gap toward
			// the belt speed minus 3.6 each tick. Example: from rest on a level belt, it becomes
			// -3.6 + 0.94 * 3.6 = -0.216.
			if (conveyorBelt != null || conveyorBelt2 != null) {
				Vector3 vel3 = body.velocity;
				vel3 = transform.InverseTransformVector (vel3);
				Matrix4x4 localToWorld = transform.localToWorldMatrix;

				Vector3 beltVel3 = getConveyorBeltVelocities ();
				beltVel3 = transform.InverseTransformVector (beltVel3);
				float vMain = beltVel3.y - 60.0f*0.06f - vel3.y;
				float tempVelY = beltVel3.y - 60.0f*0.06f - vMain * 0.94f;

				vel3 = localToWorld.MultiplyVector(new Vector3(vel3.x, tempVelY, 0));
				body.velocity = vel3;
			}
		}

		// updatePhysics runs before updateAnimation, so the landing check still sees the previous
		// tick's notGroundedTimer.
		updatePhysics ();
		updateAnimation ();
		updateCharacter3D ();
	}
	
	public Sprite walkSprite, flySprite, fallSprite;


	public Sprite[] walkingSprites, jumpSprites, jumpWindUpSprites, fallSprites, hoverSprites, hoverWindDownSprites,
					landSprites, idleSprites, turnSprites, facePlantSprites, spinSprites, deathImpactSprites;

	public Transform landPuffPos;

	/// <summary>
	/// Tick counters in which zero means idle; each is advanced by its own block in FixedUpdate,
	/// updateAnimation or updatePhysics.
	/// </summary>
	public int appearTimer = 0;
	public int disappearTimer = 0;
	public int facePlantTimer = 0;
	public int dockTimer = 0;
	public int hasKilledEnemyTimer = 0;
	public int reviveTimer = 0;
	/// <summary>
	/// Unit push away from a deadly contact point, applied by revive so the character does not
	/// respawn inside the hazard.
	/// </summary>
	private Vector3 reviveOffset;
	public Spinner spinnerDockedIn;

	ANIM_STATE currentAnim;
	int animTimer = 0;
	Sprite[][] anims;


	// death by smashing
	public Face crushFace;
	public bool hasBeenCrushed = false;
	public bool hasBeenCrushedOnRollingCube = false;
	public Sprite[] deathCrushSprites;

	public bool hasDiedOn3DSpikes = false;
	public bool hasBeenLaunchedByCannon = false;

	GameObject deathImpact;

	public Transform groundMiddle;
	public Transform groundLeft, groundRight;

	public Transform leftTop, leftBottom, rightTop, rightBottom;

	public LayerMask collisionMask;

	void updateAnimation () {
		// The face-plant takes over the sprite and shows each frame for two ticks. For example,
		// four frames play from timer 1 to 7, and the timer resets when 8 / 2 reaches the length.
		if (facePlantTimer > 0) {
			sr.sprite = facePlantSprites [facePlantTimer / 2];
			facePlantTimer ++;
			if (facePlantTimer / 2 == facePlantSprites.Length) {
				facePlantTimer = 0;
			}
			return;
		}
		// While docked, the sprite is left to whatever set it.
		if (dockTimer > 0) {
			return;
		}

		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		ANIM_STATE nextAnim = currentAnim;


		// On the ground without a jump: landing after any airborne tick plays LAND until its
		// frames wrap or horizontal speed tops 2. TURN holds for three frames. Otherwise the
		// character walks if moving faster than 2 or standing on a belt, and idles if not.
		if (grounded && jumpTimer == 0) {

			if (notGroundedTimer > 0) {
				nextAnim = ANIM_STATE.LAND;
			}

			if (currentAnim == ANIM_STATE.LAND) {
				if (animTimer == 0 || Mathf.Abs(vel3.x) > 2) {
					nextAnim = ANIM_STATE.IDLE;
					currentAnim = nextAnim;
				}
			} else if (nextAnim != ANIM_STATE.LAND && currentAnim != ANIM_STATE.LAND) {

				if (currentAnim == ANIM_STATE.TURN) {
					nextAnim = ANIM_STATE.TURN;
					if (animTimer == 3) {
						nextAnim = ANIM_STATE.IDLE;
					}
				}
				else if (nextAnim != ANIM_STATE.TURN) {
					if (Mathf.Abs(vel3.x) > 2 || conveyorBelt != null || conveyorBelt2 != null) {
						nextAnim = ANIM_STATE.WALK;
						// A footstep plays at walk frames 3 and 14, chosen at random between two
						// clips.
						if (animTimer == 3 || animTimer == 14) {
							int rand = UnityEngine.Random.Range (0, 2);
							if (rand == 0) {
								SoundManager.getInstance ().playSound ("footstep1", 0.12f, false, 0, false);
							}
							if (rand == 1) {
								SoundManager.getInstance ().playSound ("footstep2", 0.12f, false, 0, false);
							}
						}
					} else {
						nextAnim = ANIM_STATE.IDLE;
					}
				}
			}
			notGroundedTimer = 0;
			levitateTimer = 0;
		} else {
			notGroundedTimer ++;
			levitateTimer ++;
			// jumpTimer here is already advanced by FixedUpdate. Ticks 1 to 12 show JUMP, 13 to 38
			// show HOVER, and from 39 (18 * 3 - 15) show HOVER_WIND_DOWN.
			if (jumpTimer > 0) {
				if (jumpTimer <= 12) {
					nextAnim = ANIM_STATE.JUMP;
				}
				if (jumpTimer > 12 && jumpTimer < (18 * 3 - 15)) {
					nextAnim = ANIM_STATE.HOVER;
				} else if (jumpTimer >= (18 * 3 - 15)) {
					nextAnim = ANIM_STATE.HOVER_WIND_DOWN;
				}
			} else {
				nextAnim = ANIM_STATE.FALL;
			}
		}

		// Changing state restarts at frame 0. animTimer then wraps modulo the current state's
		// frame count.
		if (nextAnim != currentAnim) {
			animTimer = 0;
		}
		currentAnim = nextAnim;
		Sprite[] sprites = anims [(int)currentAnim];

		sr.sprite = anims[(int)currentAnim][animTimer];
		animTimer ++;
		animTimer %= sprites.Length;
	}

	void updatePhysics () {
		// Counts ticks 1 to 5 after being set elsewhere, and returns to 0 on reaching 6.
		if (hasKilledEnemyTimer > 0) {
			hasKilledEnemyTimer ++;
			if (hasKilledEnemyTimer == 6) {
				hasKilledEnemyTimer = 0;
			}
		}
		// ground
		Collider2D grndM = Physics2D.OverlapCircle (groundMiddle.position, 0.05f, collisionMask);
		// Three small probes under the feet; a hit from any one of them marks the character
		// grounded.
		Collider2D grndL = Physics2D.OverlapCircle (groundLeft.position, 0.05f, collisionMask);
		Collider2D grndR = Physics2D.OverlapCircle (groundRight.position, 0.05f, collisionMask);
		if (grndM != null || grndL != null || grndR != null) {
			grounded = true;
			// The landing puff needs more than 10 airborne ticks and a local downward speed faster
			// than 3.5.
			if (notGroundedTimer > 10) {
				Vector3 vel3 = body.velocity;
				vel3 = transform.InverseTransformVector (vel3);
				if (vel3.y < -3.5f) {
					spawnLandingPuff ();
				}
			}
		} else {
			grounded = false;
		}


		// Each side counts as blocked if its top or bottom probe overlaps; moveLeft and moveRight
		// read these flags to zero horizontal speed.
		Collider2D hitLeftTop = Physics2D.OverlapCircle (leftTop.position, 0.05f, collisionMask);
		Collider2D hitLeftBottom = Physics2D.OverlapCircle (leftBottom.position, 0.05f, collisionMask);
		Collider2D hitRightTop = Physics2D.OverlapCircle (rightTop.position, 0.05f, collisionMask);
		Collider2D hitRightBottom = Physics2D.OverlapCircle (rightBottom.position, 0.05f, collisionMask);
		if (hitLeftTop != null || hitLeftBottom != null) {
			collidingLeft = true;
		} else {
			collidingLeft = false;
		}
		if (hitRightTop != null || hitRightBottom != null) {
			collidingRight = true;
		} else {
			collidingRight = false;
		}

		// Caps falling speed in the local frame, leaving horizontal speed untouched.
		if (deadTimer == 0) {
			Vector3 vel3 = body.velocity;
			vel3 = transform.InverseTransformVector (vel3);
			if (vel3.y < -maxFallingSpeed) {
				vel3 = transform.localToWorldMatrix.MultiplyVector(new Vector3(vel3.x, -maxFallingSpeed, 0));
				body.velocity = vel3;
			}
		}
	}

	public PolygonCollider2D polygonCollider;
	public CircleCollider2D sphereCollider1, sphereCollider2;
	public SpriteRenderer sr;
	public Rigidbody2D body;
	public GameObject spriteObj;

	/// <summary>
	/// Editor mode freezes the body completely; play mode only blocks rotation.
	/// </summary>
	public void setConstraints () {
		if (EditorController.editorMode) {
			body.constraints = RigidbodyConstraints2D.FreezeAll;
		} else {
			body.constraints = RigidbodyConstraints2D.FreezeRotation;
		}
	}


	public Sprite deathSprite;
	bool grounded = false;
	bool collidingLeft = false, collidingRight = false;
	public GameObject spriteObject;


	int notGroundedTimer = 0;
	int levitateTimer = 0;
	public int deadTimer = 0;
	public int jumpTimer = 0;
	public int jumpTimer_last = 0;
	bool jumpBuffer = false;

	float lastXScale = 1f;
	void OnCollisionEnter2D(Collision2D collision) {
		// Cleared on every contact, so only a deadly collision leaves an offset for revive to use.
		reviveOffset = Vector3.zero;
		GameObject o = collision.gameObject;
		if (o.tag == "deadly") {
			// Only the first contact point is used to work out the push direction.
			ContactPoint2D p = collision.contacts [0];
			Vector2 contactPoint = p.point;
			reviveOffset = new Vector3 (transform.position.x - contactPoint.x, transform.position.y - contactPoint.y, 0);
			reviveOffset.Normalize ();
			reviveOffset *= 1.0f;
			die ();
		} else if (o.tag == "button switch") {
			o.GetComponent<Button>().press();
		} else if (o.tag == "tnt box") {
			o.transform.parent.GetComponent<TntBox>().press();
		} else if (o.tag == "breakable") {
			o.GetComponent<BreakableBlock> ().hit (false, false);
		} else if (o.tag == "boss deadly") {
			o.GetComponentInParent<Boss2D> ().prepareShoot ();
		} 
	}

	void OnTriggerEnter2D(Collider2D collider) {
		// Clearing reviveOffset here means a deadly trigger revives the character without a push.
		reviveOffset = Vector3.zero;
		GameObject o = collider.gameObject;
		if (o.tag == "gem") {
			o.GetComponent<Collectible> ().collect ();
		}
		if (o.tag == "flap door") {
			o.transform.parent.gameObject.GetComponent<FlapDoor> ().enter ();
		}
		if (o.tag == "deadly") {
			// kill the enemy, if it is a walker or flyer
			if (o.GetComponent<WalkerEnemy> () != null || o.GetComponent<FlyingEnemy> () != null) {
				if (o.GetComponent<FlyingEnemy> () != null) {
					o.GetComponent<FlyingEnemy> ().checkForDeath ();
				}
				if (o.GetComponent<WalkerEnemy> () != null) {
					o.GetComponent<WalkerEnemy> ().checkForDeath ();
				}
			}
			else if (o.GetComponent<EnemyCloneObject> () != null) {
				o.GetComponent<EnemyCloneObject> ().checkForDeath ();
			}
			else if (o.GetComponent<FireBullet> () != null) {
				// A fire bullet kills only before it explodes and only outside the revive grace
				// period.
				if (o.GetComponent<FireBullet> ().explosionTimer == 0 && reviveTimer == 0) {
					o.GetComponent<FireBullet> ().createDeathParticles ();
					die (null, false, true);
				}
			} 
			else if (o.GetComponentInParent<SpikeTrap3D> () != null) {
				hasDiedOn3DSpikes = true;
				die ();
			}
			else if (o.GetComponent<Blade> () != null) {
				die (null, true);
			}
			else if (o.GetComponent<DrillBit> () != null) {

				// A drill kills only while it has not hit a wall and the character is alive. It is
				// taken out of the level before die() receives its direction for the pierced
				// particles.
				if (o.GetComponent<DrillBit> ().hitWallTimer == 0 && deadTimer == 0) {
					int dir = o.GetComponent<DrillBit> ().findDirectionRelativeToCharacter ();
					o.SetActive (false);
					o.GetComponent<MovingObject> ().removeAllClones ();
					GameController.instance.level.movingObjects.Remove (o.GetComponent<MovingObject> ());
					die (null, false, false, dir);
				}
			}
			else {
			
				die ();
			}
		}
		// Exit and spike-trap triggers are checked for every trigger, independently of the tag
		// checks above.
		if (o.GetComponent<Exit>() != null) {
			o.GetComponent<Exit>().enter (false);
		}

		if (o.GetComponent<SpikeTrap3D>() != null) {
			o.GetComponent<SpikeTrap3D>().trigger();
		}
	}

	/// <summary>
	/// Sets local horizontal speed to walkingSpeed plus the belt's horizontal speed, or zero
	/// against a right wall, keeping vertical speed. It does nothing while dead, docked or exiting.
	/// </summary>
	public void moveRight () {
		if (deadTimer > 0) {
			return;
		}
		if (dockTimer > 0) {
			return;
		}
		if (disappearTimer > 0) {
			return;
		}
		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		Vector3 beltVel3 = Vector3.zero;
		if (conveyorBelt != null || conveyorBelt2 != null) {
			beltVel3 = getConveyorBeltVelocities ();
			beltVel3 = transform.InverseTransformVector (beltVel3);
		}

		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		if (collidingRight) {
			vel3 = localToWorld.MultiplyVector(new Vector3(0, vel3.y, 0));
		} else {
			vel3 = localToWorld.MultiplyVector(new Vector3(walkingSpeed + beltVel3.x, vel3.y, 0));
		}
		body.velocity = vel3;

		// Scale is set before the comparison, so a change of facing is seen against the previous
		// call and starts the TURN animation from frame 0.
		spriteObj.transform.localScale = new Vector3 (1, 1, 1);
		if (lastXScale != spriteObj.transform.localScale.x) {
			currentAnim = ANIM_STATE.TURN;
			sr.sprite = turnSprites [0];
			animTimer = 0;
		}
		lastXScale = spriteObj.transform.localScale.x;
	}

	public void moveLeft () {
		if (deadTimer > 0) {
			return;
		}
		if (dockTimer > 0) {
			return;
		}
		if (disappearTimer > 0) {
			return;
		}
		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		Vector3 beltVel3 = Vector3.zero;
		if (conveyorBelt != null || conveyorBelt2 != null) {
			beltVel3 = getConveyorBeltVelocities ();
			beltVel3 = transform.InverseTransformVector (beltVel3);
		}
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		if (collidingLeft) {
			vel3 = localToWorld.MultiplyVector(new Vector3(0, vel3.y, 0));
		} else {
			// Mirror of moveRight: negative walking speed, a left-wall check, and a mirrored
			// sprite.
			vel3 = localToWorld.MultiplyVector(new Vector3(-walkingSpeed + beltVel3.x, vel3.y, 0));
		}
		body.velocity = vel3;

		spriteObj.transform.localScale = new Vector3 (-1, 1, 1);
		if (lastXScale != spriteObj.transform.localScale.x) {
			currentAnim = ANIM_STATE.TURN;
			sr.sprite = turnSprites [0];
			animTimer = 0;
		}
		lastXScale = spriteObj.transform.localScale.x;
	}

	GameObject character3D;
	public GameObject launchedCharacter3D;

	Vector3 frozenPos;
	bool frozen = false;

	public ConveyorBelt conveyorBelt;
	public ConveyorBelt conveyorBelt2;


	/// <summary>
	/// While docked, the jump input spins the spinner instead. A new jump starts from rest or from
	/// tick 14 on, which allows re-jumping during the hover. Earlier presses are buffered until
	/// FixedUpdate reaches tick 14. The swish sound plays in both cases.
	/// </summary>
	public void jump () {

		if (deadTimer > 0) {
			return;
		}
		if (dockTimer > 0) {
			spinnerDockedIn.spin ();
			return;
		}
		if (Time.timeScale == 0) {
			return;
		}
		if (jumpTimer == 0 || jumpTimer >= 14) {
			Vector3 vel3 = body.velocity;
			vel3 = transform.InverseTransformVector (vel3);
			// Sets a fixed local upward speed of 15.5, discarding any vertical speed, while
			// keeping horizontal speed.
			vel3 = transform.localToWorldMatrix.MultiplyVector(new Vector3(vel3.x, 15.5f, 0));
			body.velocity = vel3;
			jumpTimer = 1;
			jumpBuffer = false;
		} else {
			jumpBuffer = true;
		}
		SoundManager.getInstance ().playSound ("swish with extra", 0.08f, false, 8, true);
	}

	public void facePlant () {
		// Starting at 1 makes updateAnimation play the face-plant frames; the sprite is set now so
		// frame 0 shows immediately.
		facePlantTimer = 1;
		sr.sprite = facePlantSprites [0];
		GameObject o = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().genericImpactParticles, 0, transform.localPosition, transform.parent);
		o.GetComponent<AnimatedParticle> ().reset ();
		updateCharacter3D ();
	}

	/// <summary>
	/// Sets velocity in the character's local frame. keepX and keepY copy the current local
	/// components in place of the given ones. It has no effect once dead.
	/// </summary>
	public void setRelativeVelocity (Vector3 newVel, bool keepX = false, bool keepY = false) {
		if (deadTimer > 0) {
			return;
		}
		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		if (keepX) {
			newVel.x = vel3.x;
		}
		if (keepY) {
			newVel.y = vel3.y;
		}
		newVel.z = 0;

		vel3 = localToWorld.MultiplyVector(newVel);
		body.velocity = vel3;
	}

	public Vector3 getRelativeVelocity () {
		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		return vel3;
	}


	/// <summary>
	/// On a belt, horizontal speed snaps to the belt's; otherwise it is scaled by
	/// speedReductionFactor each call. Example: 4.5 becomes 3.465 at 0.77.
	/// </summary>
	public void slowDownSideway () {
		if (deadTimer > 0) {
			return;
		}
		Vector3 vel3 = body.velocity;
		vel3 = transform.InverseTransformVector (vel3);
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		if (conveyorBelt != null || conveyorBelt2 != null) {
			Vector3 beltVel3 = getConveyorBeltVelocities ();
			beltVel3 = transform.InverseTransformVector (beltVel3);
			vel3 = localToWorld.MultiplyVector (new Vector3(beltVel3.x, vel3.y, 0));
		} else {
			vel3 = localToWorld.MultiplyVector(new Vector3(vel3.x * speedReductionFactor, vel3.y, 0));
		}
		body.velocity = vel3;
	}

	/// <summary>
	/// No effect in editor mode. During the revive grace period only a crush kills, and it ends the
	/// grace period first. Death runs once: later calls are ignored while deadTimer or
	/// disappearTimer is set.
	/// </summary>
	public void die (Face _crushFace = null, bool sliced = false, bool charred = false, int piercedDir = -1) {
		if (EditorController.editorMode) {
			return;
		}

		// undead?
		if (reviveTimer > 0) {
			if (_crushFace == null) {
				return;
			}
			sr.enabled = true;
			reviveTimer = 0;
		}
		if (deadTimer == 0 && disappearTimer == 0) {
			// killed player

			if (_crushFace != null) {
				PlayerPrefs.SetInt ("crushed", 1);
			} else if (sliced) {
				PlayerPrefs.SetInt ("sliced", 1);
			} else if (charred) {
				PlayerPrefs.SetInt ("charred", 1);
			} else if (piercedDir >= 0){
				PlayerPrefs.SetInt ("pierced", 1);
			} else {
				PlayerPrefs.SetInt ("normal death", 1);
			}
			PlayerPrefs.Save ();

			if (PlayerPrefs.GetInt ("crushed", 0) == 1 && PlayerPrefs.GetInt ("sliced", 0) == 1 && PlayerPrefs.GetInt ("charred", 0) == 1 && PlayerPrefs.GetInt ("pierced", 0) == 1 && PlayerPrefs.GetInt ("normal death", 0) == 1) {
				Achievements.report (Achievements.ACHIEVEMENTS.die_all_the_ways);
			}
				

			sr.sprite = deathSprite;
			deadTimer = 1;
			jumpTimer = 0;
			crushFace = _crushFace;

			// Standalone impact sprite, animated by the death block in FixedUpdate and deactivated
			// after tick 16.
			deathImpact = new GameObject ();
			SpriteRenderer impactRenderer = deathImpact.AddComponent<SpriteRenderer>();
			impactRenderer.sortingOrder = 5;
			deathImpact.transform.position = transform.position;
			impactRenderer.sprite = deathImpactSprites [0];

			// death by physics?
			if (crushFace == null) {

				// sliced -> add sliced particle
				if (sliced) {
					GameObject o = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().thiefSlicedParticles, 1, new Vector3 (3.2f, 0, 0), null);
					o.GetComponent<FallingParticle> ().fall (transform, GetComponent<MovingObject> ().currentFace, new Vector3 (-0.4f, -1, -0.7f), new Vector3 (-3.2f, 9, 10 - 20), true);
					GameObject o2 = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().thiefSlicedParticles, 0, new Vector3 (0f, 0, 0), null);
					o2.GetComponent<FallingParticle> ().fall (transform, GetComponent<MovingObject> ().currentFace, new Vector3(0.4f, -1, -0.7f), new Vector3(0, 9, 10 - 22), true);

				}
				// charred -> add charred particle
				else if (charred) {
					GameObject o = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().thiefCharredParticles, 0, new Vector3 (0f, 0, 0), null);
					o.GetComponent<FallingParticle> ().fall (transform, GetComponent<MovingObject> ().currentFace, new Vector3 (0, 0, -0.7f), new Vector3 (0, 9, 10 - 21.5f), true);
				} 
				else if (piercedDir >= 0) {
					GameObject o = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().thiefPiercedParticles, piercedDir, new Vector3 (0f, 0, 0), null);
					o.GetComponent<FallingParticle> ().fall (transform, GetComponent<MovingObject> ().currentFace, new Vector3 (0, 0, -0.7f), new Vector3 (0, 9, 10 - 21.5f), true);

				}
				// normal death
				else {
					GameObject o = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().thiefDeathParticles, 0, new Vector3 (0f, 0, 0), null);
					o.GetComponent<FallingParticle> ().fall (transform, GetComponent<MovingObject> ().currentFace, new Vector3 (0, 0, -0.7f), new Vector3 (0, 9, 10 - 21.5f), true);
				}

				// fling
				Camera.main.cullingMask = Camera.main.cullingMask | (1 << LayerMask.NameToLayer ("rendering_character"));
				Physics.gravity = GetComponent<MovingObject> ().currentFace.transform.localToWorldMatrix.MultiplyVector ((Vector3)Physics2D.gravity*2f);
				sr.enabled = false;
				for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
					Face f = GameController.instance.level.faces [i];
					Polyhedron p = f.transform.parent.gameObject.GetComponent<Polyhedron>();
					p.setActive (false);
				}

				gameObject.GetComponent<MovingObject> ().removeAllClones ();
			}
			// death by crush
			else {
				// A crushed character stays flat on its face, drawn above most sprites.
				sr.sprite = deathCrushSprites [0];
				sr.sortingOrder = 60;
				hasBeenCrushed = true;
			}
			// Kinematic with zero velocity, so physics no longer moves the body.
			GetComponent<Rigidbody2D>().isKinematic = true;
			GetComponent<Rigidbody2D>().velocity = Vector3.zero;
			Camera.main.GetComponent<CameraController>().screenShake (1.8f, 1.8f, UnityEngine.Random.Range (1.0f, 1.4f));
			SoundManager.getInstance().playSound ("enemy hit", 0.5f);
			GameServices.TrackEventWithValue ("game", "died", GlobalSettings.getInstance ().levelNumber);
		}
	}

	/// <summary>
	/// Does nothing while a revive is already running. It steps out of the hazard by reviveOffset
	/// and starts frozen; FixedUpdate's revive block unfreezes it after 5 ticks. Making the body
	/// dynamic again, re-entering the face and reactivating every polyhedron undo what die()
	/// changed.
	/// </summary>
	public void revive () {
		if (reviveTimer == 0) {
			transform.position += reviveOffset;
			reviveTimer = 1;
			setFrozen (true);
			deadTimer = 0;

			// uncrush character
			GetComponent<Rigidbody2D>().isKinematic = false;
			gameObject.GetComponent<MovingObject> ().switchFace (gameObject.GetComponent<MovingObject> ().currentFace, true);

			for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
				Face f = GameController.instance.level.faces [i];
				Polyhedron p = f.transform.parent.gameObject.GetComponent<Polyhedron>();
				p.setActive (true, true);
			}
		}
	}

	/// <summary>
	/// A positive alignTimer starts the face-alignment easing in FixedUpdate toward alignTarget on
	/// alignStartFace.
	/// </summary>
	public int alignTimer = 0;
	public Vector3 alignTarget;
	public Face alignStartFace;

	public bool isGrounded () {
		return this.grounded;
	}

	/// <summary>
	/// Each call moves the character 15 / 50 = 0.3 units along its local axis, bypassing the
	/// rigidbody's velocity.
	/// </summary>
	public void moveUpForEditor() {
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		Vector3 vel = localToWorld.MultiplyVector(new Vector3(0, 15f, 0));
		body.transform.position += vel/50f;
	}

	public void moveDownForEditor() {
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		Vector3 vel = localToWorld.MultiplyVector(new Vector3(0, -15f, 0));
		body.transform.position += vel/50f;
	}

	public void moveRightForEditor() {
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		Vector3 vel = localToWorld.MultiplyVector(new Vector3(15f, 0, 0));
		body.transform.position += vel/50f;
		spriteObj.transform.localScale = new Vector3 (1, 1, 1);
	}

	public void moveLeftForEditor() {
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		Vector3 vel = localToWorld.MultiplyVector(new Vector3(-15f, 0, 0));
		body.transform.position += vel/50f;
		spriteObj.transform.localScale = new Vector3 (-1, 1, 1);
	}

	/// <summary>
	/// Turns all three colliders on or off together.
	/// </summary>
	public void switchCollisions(bool enabled) {
		polygonCollider.enabled = enabled;
		sphereCollider1.enabled = enabled;
		sphereCollider2.enabled = enabled;
	}

	/// <summary>
	/// Parents the puff to the current face's 2D object, so it stays put as the character moves,
	/// then plays one of two impact sounds at random.
	/// </summary>
	void spawnLandingPuff() {
		GameObject o = Particles.getSharedInstance().addParticle (Particles.getSharedInstance().landingPuffParticles, 1, landPuffPos.position, transform);
		if (o != null) {
			o.transform.SetParent (GetComponent<MovingObject>().currentFace.face2d.transform);
			o.transform.position = landPuffPos.position;
			o.transform.rotation = transform.rotation;
			o.GetComponent<AnimatedParticle> ().reset ();
		}
		int rand = UnityEngine.Random.Range(0, 2);
		if (rand == 0) {
			SoundManager.getInstance().playSound("impact1", 0.3f, false, 8, false);
		}
		if (rand == 1) {
			SoundManager.getInstance().playSound("impact2", 0.3f, false, 8, false);
		}
	}

	/// <summary>
	/// Clears any running or buffered jump and stops the character in place.
	/// </summary>
	public void cancelMove() {
		jumpTimer = 0;
		jumpBuffer = false;
		setRelativeVelocity (new Vector3(0, 0, 0));
	}
}
