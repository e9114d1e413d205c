using UnityEngine;

/// <summary>
/// Platform the hero can jump through from below; it becomes solid only when the hero is above its
/// top.
/// </summary>
public class CloudPlatform : MonoBehaviour
{
	BoxCollider2D theCollider;

	public Face face;
	public Transform top;

	// Use this for initialization
	void Start ()
	{
		theCollider = GetComponent <BoxCollider2D>();
	}
	
	// Update is called once per frame
	void FixedUpdate ()
	{
		// Does nothing while the hero is dead, so the collider keeps its last state.
		if (GameController.instance.character != null && GameController.instance.character.deadTimer > 0) {
			return;
		}

		if (GameController.instance.character != null && face == GameController.instance.characterMovingObject.currentFace) {
			Vector3 topLocalPositionToCharacter = GameController.instance.character.transform.InverseTransformPoint (top.transform.position);

			topLocalPositionToCharacter.z = 0;

			//if local positive y is below the standard y point
			if (topLocalPositionToCharacter.y + 0.2f < -0.855f) {
				theCollider.enabled = true;
			} 

			//if local positive y is above the standard y point
			if (topLocalPositionToCharacter.y + 0.2f >= -0.855f) {
				theCollider.enabled = false;
			}

			// Gravity running sideways relative to the platform makes it non-solid, so it acts as
			// one-way along its own up axis only.
			if (Mathf.Abs (transform.InverseTransformVector (Physics2D.gravity).x) > 1) {
				theCollider.enabled = false;			
			}
		}

	}
}
