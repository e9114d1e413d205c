/*
 * Rotates its object about y in 90-degree steps, waiting between steps. It queues a crush test and
 * adjacency recalculation early in each step and again at its end.
 */
using UnityEngine;

public class RotateScript1 : MonoBehaviour
{
	public int waitTimer = 0;
	public int rotateTimer = 0;
	private float addedAngle = 0;
	private float lastStepAngle = 0;
	public float angularSpeed = 0.2f;

	void Start ()
	{
	
	}
	
	void FixedUpdate ()
	{
		if (EditorController.editorMode) {
			return;
		}
		// Nothing runs until a timer is set above zero from outside. Each wait lasts while
		// waitTimer counts from 1 to 90.
		if (waitTimer > 0) {
			waitTimer++;
			if (waitTimer == 90) {
				waitTimer = 0;
				rotateTimer = 1;
			}
		} else if (rotateTimer > 0) {
			rotateTimer++;
			// At 0.2 degrees per tick, one step takes 450 ticks.
			addedAngle += angularSpeed;

			Quaternion rot = Quaternion.Euler (new Vector3 (0f, lastStepAngle + addedAngle, 0f));
			transform.rotation = rot;
			if (rotateTimer == 5) {
				GameController.instance.level.cubesToTestCrushing.Add (this.gameObject.GetComponent<Polyhedron> ());
				this.gameObject.GetComponent<Polyhedron> ().willCreateParticlesOnCrush = false;
				GameController.instance.level.willRecalculateAdjacentFaces = true;
			}

			if (addedAngle >= 90f) {
				// Snaps to the exact step and adds a whole 90 to lastStepAngle, so float error
				// does not build up across steps.
				addedAngle = 90f;
				rot = Quaternion.Euler (new Vector3 (0f, lastStepAngle + addedAngle, 0f));
				transform.rotation = rot;
				lastStepAngle += 90f;
				addedAngle = 0f;
				rotateTimer = 0;
				waitTimer = 1;
				GameController.instance.level.cubesToTestCrushing.Add (this.gameObject.GetComponent<Polyhedron> ());
				this.gameObject.GetComponent<Polyhedron> ().willCreateParticlesOnCrush = false;
				GameController.instance.level.willRecalculateAdjacentFaces = true;
			}

		}
	}
}
