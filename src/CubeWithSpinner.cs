/*
 * Clamps a moving cube to optional height and local-x limits. When the cube first reaches a limit,
 * it asks the level to recheck crushing and recompute adjacent faces, with a screen shake. Once it
 * leaves all limits, a second recalculation without particles follows 79 ticks later.
 */
using UnityEngine;

public class CubeWithSpinner : MonoBehaviour
{
	/// <summary>
	/// 1000 disables a limit. minHeight enables the height pair and minX enables the x pair.
	/// </summary>
	public float minHeight = 1000f;
	public float maxHeight = 1000f;
	public float minX = 1000f;
	public float maxX = 1000f;

	float xLast;
	float yLast;

	bool isTouchingOtherCube = true;
	bool isTouchingOtherCubeLast = true;

	int recalculateTimer = 0;

	void Start ()
	{
		xLast = transform.localPosition.x;
		yLast = transform.position.y;

	}

	void FixedUpdate ()
	{
		// Shake strength uses this per-tick vertical speed for x limits as well; falling 0.05 per
		// tick gives a shake of 0.5.
		float delta = Mathf.Abs (transform.position.y - yLast);
		isTouchingOtherCube = false;

		if (minHeight < 1000f) {
			// Clamps world y; yLast is world y too.
			if (transform.position.y < minHeight) {
				transform.position = new Vector3 (transform.position.x, minHeight, transform.position.z);
				// Only an arrival from inside the range triggers recalculation, so resting on the
				// limit each tick does not repeat it.
				if (yLast > minHeight) {
					recalculateAdjacentFaces ();
					Camera.main.GetComponent<CameraController> ().screenShake (delta * 10f, delta * 10f, delta * 10f);
				}
				isTouchingOtherCube = true;
			} else if (transform.position.y > maxHeight) {
				transform.position = new Vector3 (transform.position.x, maxHeight, transform.position.z);
				if (yLast < maxHeight) {
					recalculateAdjacentFaces ();
					Camera.main.GetComponent<CameraController> ().screenShake (delta * 10f, delta * 10f, delta * 10f);
				}
				isTouchingOtherCube = true;
			}
		}

		if (minX < 1000f) {
			if (transform.localPosition.x < minX) {
				transform.localPosition = new Vector3 (minX, transform.localPosition.y, transform.localPosition.z);
				if (xLast > minX) {
					recalculateAdjacentFaces ();
					Camera.main.GetComponent<CameraController> ().screenShake (delta * 10f, delta * 10f, delta * 10f);
				}
				isTouchingOtherCube = true;
			}
		}
		if (minX < 1000f) {
			if (transform.localPosition.x > maxX) {
				transform.localPosition = new Vector3 (maxX, transform.localPosition.y, transform.localPosition.z);
				if (xLast < maxX) {
					recalculateAdjacentFaces ();
					Camera.main.GetComponent<CameraController> ().screenShake (delta * 10f, delta * 10f, delta * 10f);
				}
				isTouchingOtherCube = true;
			}
		}


		// Starts the delayed recalculation on the tick that contact ends; a timer already running
		// is not restarted.
		if (!isTouchingOtherCube && isTouchingOtherCubeLast && recalculateTimer == 0) {
			recalculateTimer = 1;
		}
		isTouchingOtherCubeLast = isTouchingOtherCube;

		xLast = transform.localPosition.x;
		yLast = transform.position.y;
		if (recalculateTimer > 0) {
			recalculateTimer++;
			if (recalculateTimer == 80) {
				recalculateTimer = 0;
				recalculateAdjacentFaces (false);
			}
		}
	}

	private void recalculateAdjacentFaces (bool particles = true)
	{
		// The Contains check keeps the cube from being queued twice.
		if (!GameController.instance.level.cubesToTestCrushing.Contains (this.gameObject.GetComponent<Polyhedron> ())) {
			GameController.instance.level.cubesToTestCrushing.Add (this.gameObject.GetComponent<Polyhedron> ());
		}
		this.gameObject.GetComponent<Polyhedron> ().willCreateParticlesOnCrush = particles;
		GameController.instance.level.willRecalculateAdjacentFaces = true;
	}
}
