/*
 * Moves an object each physics step by its MovingObject velocity after shifting it one tile at
 * start, and runs a conveyorCornerTimer that other code starts by setting it above zero.
 */
using UnityEngine;

public class StaticObjectOnConveyorBelt : MonoBehaviour
{
		public int conveyorCornerTimer;
		public EditorController.DIRECTION offsetDir;
		public float xPosOnConveyor = -1;

		private bool hasInit;
		



		// Use this for initialization
		void Start ()
		{
				// The shift is in world axes, one tile in offsetDir; any other direction value
				// leaves the position unchanged.
				EditorController.DIRECTION dir = offsetDir;
				if(dir==EditorController.DIRECTION.UP) {
					transform.position += new Vector3(0, Face.tileSizeInMeters,0);
				}
				if(dir==EditorController.DIRECTION.DOWN) {
					transform.position += new Vector3(0, -Face.tileSizeInMeters,0);
				}
				if(dir==EditorController.DIRECTION.RIGHT) {
					transform.position += new Vector3(Face.tileSizeInMeters, 0,0);
				}
				if(dir==EditorController.DIRECTION.LEFT) {
					transform.position += new Vector3(-Face.tileSizeInMeters, 0,0);
				}
		}
		
		void FixedUpdate ()
		{
				if(EditorController.editorMode) {
					return;
				}

				transform.position += gameObject.GetComponent<MovingObject> ().velocity;

				// Counts from its starting value up to 60, then returns to 0; 0 means idle.
				if (conveyorCornerTimer > 0) {
						conveyorCornerTimer++;
						if (conveyorCornerTimer == 60) {
								conveyorCornerTimer = 0;
						}
				}

		}
}
