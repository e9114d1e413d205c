/*
 * Stops a rising platform of cubes at successive ceilings. The first ceiling is 5 units below the
 * first blocking row, until blockingCube1HasMoved is set. The next is 5 units below the second
 * row, and the last is y 30. Each stop snaps every platform cube to the ceiling height, shakes the
 * camera and queues the cubes for crush testing.
 */
using UnityEngine;

public class DropTowerLevel : MonoBehaviour
{
	public Polyhedron[] movingCubes;
	public Polyhedron[] blockingCubeRow1;
	public bool blockingCube1HasMoved = false;
	public Polyhedron[] blockingCubeRow2;
	public bool blockingCube2HasMoved = false;

	public void Start ()
	{
		
	}

	public bool platformIsBlockedUp ()
	{
		if (!blockingCube1HasMoved) {
			// Only the first cube of each array is compared. With row 1 at y 25, a platform above
			// 20 is put back at 20.
			if (movingCubes [0].transform.position.y > blockingCubeRow1 [0].transform.position.y - 5f) {
				repositionPlatform (blockingCubeRow1 [0].transform.position.y - 5f);
				Camera.main.GetComponent<CameraController> ().screenShake (0.3f, 0.3f, 0.3f);
				for (int i = 0; i < movingCubes.Length; i++) {
					GameController.instance.level.cubesToTestCrushing.Add (movingCubes [i]);
					movingCubes [i].willCreateParticlesOnCrush = true;
				}
				GameController.instance.level.willRecalculateAdjacentFaces = true;
				// True tells the caller the platform was clamped on this call.
				return true;
			}
		} else if (!blockingCube2HasMoved) {
			if (movingCubes [0].transform.position.y > blockingCubeRow2 [0].transform.position.y - 5f) {
				repositionPlatform (blockingCubeRow2 [0].transform.position.y - 5f);
				Camera.main.GetComponent<CameraController> ().screenShake (0.3f, 0.3f, 0.3f);
				for (int i = 0; i < movingCubes.Length; i++) {
					GameController.instance.level.cubesToTestCrushing.Add (movingCubes [i]);
					movingCubes [i].willCreateParticlesOnCrush = true;
				}
				GameController.instance.level.willRecalculateAdjacentFaces = true;

				return true;
			}
		} else if (movingCubes [0].transform.position.y > 30f) {
			repositionPlatform (30f);
			Camera.main.GetComponent<CameraController> ().screenShake (0.3f, 0.3f, 0.3f);
			for (int i = 0; i < movingCubes.Length; i++) {
				GameController.instance.level.cubesToTestCrushing.Add (movingCubes [i]);
				movingCubes [i].willCreateParticlesOnCrush = true;
			}
			GameController.instance.level.willRecalculateAdjacentFaces = true;

			return true;
		}
		return false;

	}

	private void repositionPlatform (float height)
	{
		for (int i = 0; i < movingCubes.Length; i++) {
			movingCubes [i].transform.position = new Vector3 (movingCubes [i].transform.position.x, height, movingCubes [i].transform.position.z);
		}
	}
}
