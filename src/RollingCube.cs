/*
 * Rolls this cube through a fixed script of quarter turns, one per pause, once the chase level has
 * triggered its start. startRotation picks a pivot point, axis and signed target angle, and
 * FixedUpdate then turns the cube about that pivot a little each physics step. At the end of each
 * roll it snaps the angle to exactly ±90°, shakes the camera, and queues the cube for the level's
 * crushing test and adjacent-face recalculation. It also tells every cannon to prepare to shoot. A
 * wait counter then runs before the next entry of moves is played.
 */
using UnityEngine;

public class RollingCube : MonoBehaviour {

	public enum DIRECTION {UP, DOWN, LEFT, RIGHT}
	int rotatingTimer = 0;
	Vector3 rollPoint = new Vector3(0, 0, 0);
	Vector3 rollAxis = new Vector3(0, 0, 0);
	float addedAngle = 0f;
	float addedAngleTarget = 0f;
	float currentSpeed = 0f;
	public float ROTATION_SPEED = 0.8f;
	public float WAIT_TIME = 30f;
	int waitTimer = 1;
	float rotationDirection = 1f;
	/// <summary>
	/// Scripted path played in order, one entry per roll; numMove indexes it, and after all 17
	/// entries the cube stays still.
	/// </summary>
	DIRECTION[] moves = new DIRECTION[17] {DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.RIGHT, DIRECTION.DOWN, DIRECTION.DOWN, DIRECTION.DOWN, DIRECTION.LEFT, DIRECTION.DOWN, DIRECTION.DOWN, DIRECTION.DOWN, DIRECTION.LEFT, DIRECTION.LEFT,};
	int numMove = 0;

	AR_ChaseLevel chaseLevel;

	// Use this for initialization
	void Start () {
		chaseLevel = GameController.instance.level.gameObject.GetComponent<AR_ChaseLevel>();
	}

	/// <summary>
	/// Nothing runs in editor mode or before the chase level has started, so both the roll and the
	/// wait counter are frozen until then.
	/// </summary>
	void FixedUpdate () {
		if (EditorController.editorMode) {
			return;
		}
	
		if (!chaseLevel.hasTriggeredStart) {
			return;
		}

		if (rotatingTimer > 0) {
			// The check comes before the increment, so the timer values 1 to 30 turn at the base
			// speed: 30 × 0.8 = 24° of the 90°. After that the speed grows by 1/30 each step,
			// compounding, until the target is reached.
			if (rotatingTimer > 30) { // speed up the last part 
				currentSpeed += currentSpeed / 30f;
			}
			addedAngle += currentSpeed * rotationDirection;
			rotatingTimer += 1 ;
			float diff = currentSpeed * rotationDirection;
			transform.RotateAround(rollPoint, rollAxis, diff);
			// The last step usually overshoots the target, so the shortfall (target minus
			// accumulated angle, a negative number here) is rotated back. The cube therefore
			// always lands at exactly ±90°.
			if ((addedAngleTarget > 0f && addedAngle >= addedAngleTarget) || (addedAngleTarget < 0f && addedAngle <= addedAngleTarget)) {
				rotatingTimer = 0;
				waitTimer = 1;
				Camera.main.GetComponent<CameraController>().screenShake(0f, 0.8f, 0f);
				diff = addedAngleTarget - addedAngle;
				transform.RotateAround(rollPoint, rollAxis, diff);
				GameController.instance.level.cubesToTestCrushing.Add(this.gameObject.GetComponent<Polyhedron>());
				this.gameObject.GetComponent<Polyhedron>().willCreateParticlesOnCrush = true;
				GameController.instance.level.willRecalculateAdjacentFaces = true;

				for (int i = 0; i < GameController.instance.level.cannons.Count; i++) {
					GameController.instance.level.cannons[i].gameObject.GetComponent<CannonCustomRotation>().prepareToShoot(false);
				}
			}
		}
		// Evaluated after the increment, so this fires on the fifteenth step of a roll (about 12°
		// in at the base speed). It queues the same crush test in the middle of the motion; once a
		// roll has ended the timer is 0, so this does not fire.
		if (rotatingTimer == 16) { // make the cube keep moving with the characters 
			GameController.instance.level.cubesToTestCrushing.Add(this.gameObject.GetComponent<Polyhedron>());
			this.gameObject.GetComponent<Polyhedron>().willCreateParticlesOnCrush = true;
			GameController.instance.level.willRecalculateAdjacentFaces = true;
		}
		if (waitTimer > 0) {
			waitTimer += 1;
			// waitTimer starts at 1 and is then incremented on the same step, so the next roll
			// starts once it reaches WAIT_TIME (30). It stays 0 while a roll is running and is set
			// back to 1 only when the roll completes.
			if (waitTimer >= WAIT_TIME) {
				waitTimer = 0;
				if (numMove < moves.Length) {
					startRotation(moves[numMove]);
					numMove += 1;
				}
			}
		}
	}

	/// <summary>
	/// Ignored while a roll is in progress. Otherwise it resets the accumulated angle and speed,
	/// and setting rotatingTimer to 1 hands control to FixedUpdate.
	/// </summary>
	public void startRotation(DIRECTION direction) {
		if (rotatingTimer > 0) {
			return;
		}
		if (direction == DIRECTION.UP) {
			// The pivot lies 2.5·AR_SCALE below the centre and 2.5·AR_SCALE toward the roll
			// direction. TransformVector maps it through the level parent's rotation and scale, so
			// rolls follow that frame rather than world axes. UP and LEFT turn +90°, DOWN and
			// RIGHT turn −90°.
			rollPoint = transform.position + GameController.instance.level.transform.parent.TransformVector(new Vector3(0, -2.5f * GameController.instance.level.AR_SCALE, 2.5f * GameController.instance.level.AR_SCALE));
			rollAxis = GameController.instance.level.transform.parent.TransformVector(new Vector3(1f, 0f, 0f));
			rotationDirection = 1f;
			addedAngleTarget = 90f;
		}
		if (direction == DIRECTION.DOWN) {
			rollPoint = transform.position + GameController.instance.level.transform.parent.TransformVector(new Vector3(0, -2.5f * GameController.instance.level.AR_SCALE, -2.5f * GameController.instance.level.AR_SCALE));
			rollAxis = GameController.instance.level.transform.parent.TransformVector(new Vector3(1f, 0f, 0f));
			rotationDirection = -1f;
			addedAngleTarget = -90f;
		}
		if (direction == DIRECTION.RIGHT) {
			rollPoint = transform.position + GameController.instance.level.transform.parent.TransformVector(new Vector3(2.5f * GameController.instance.level.AR_SCALE, -2.5f * GameController.instance.level.AR_SCALE, 0));
			rollAxis = GameController.instance.level.transform.parent.TransformVector(new Vector3(0f, 0f, 1f));
			rotationDirection = -1f;
			addedAngleTarget = -90f;
		}
		if (direction == DIRECTION.LEFT) {
			rollPoint = transform.position + GameController.instance.level.transform.parent.TransformVector(new Vector3(-2.5f * GameController.instance.level.AR_SCALE, -2.5f * GameController.instance.level.AR_SCALE, 0));
			rollAxis = GameController.instance.level.transform.parent.TransformVector(new Vector3(0f, 0f, 1f));
			rotationDirection = 1f;
			addedAngleTarget = 90f;
		}
		rotatingTimer = 1;
		addedAngle = 0f;
		currentSpeed = ROTATION_SPEED;
	}

}
