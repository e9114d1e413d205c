/*
 * Sets this object's screen z rotation each physics step to match how the character sees its face.
 * On the character's own face it copies the character's angle; on a face with transition info it
 * converts the angle with MovingObject.findNewAngle; otherwise it uses a fixed angle derived from
 * direction.
 */
using UnityEngine;

public class ScreenOrientateObject : MonoBehaviour {

	public Face face;
	public bool slowRotation;

	public EditorController.DIRECTION direction;

	Face.TRANSITION_INFO info;
	float rotation = 0f;

	// Use this for initialization
	void Start () {
	}

	void FixedUpdate() {
		if (GameController.instance.character.deadTimer > 0) {
			return;
		}
		if (EditorController.editorMode) {
			return;
		}

		MovingObject mo = gameObject.GetComponent<MovingObject>();
		bool hasChangedFace = false;
		Face oldFace = face;

		if (mo != null) {
			face = mo.currentFace;
			if (face != oldFace) {
				hasChangedFace = true;
			}
		}
		
		// After a face change the stored rotation is resynced to the current angle and the step is
		// skipped, so easing starts from where the object really is.
		if (hasChangedFace) {
			rotation = transform.eulerAngles.z;
			return;
		}
		info = GameController.instance.characterMovingObject.currentFace.getTransitionInfoForFace(face);
		float mod = 0f;
		if (face == GameController.instance.characterMovingObject.currentFace) {
			mod = GameController.instance.character.transform.eulerAngles.z;
		} else if (info.destface != null) {
			Quaternion newAngle = MovingObject.findNewAngle(GameController.instance.character.transform.localEulerAngles.z, info.side_srcFace, info.side_destFace);
			mod = newAngle.eulerAngles.z;
		} else {
			EditorController.DIRECTION dir = EditorController.getScreenDirection(face, direction);
			if (dir == EditorController.DIRECTION.UP)
				mod = 0f;
			if (dir == EditorController.DIRECTION.DOWN)
				mod = 180f;
			if (dir == EditorController.DIRECTION.RIGHT)
				mod = -90f;
			if (dir == EditorController.DIRECTION.LEFT)
				mod = 90f;
		}


		if (!slowRotation) {
			rotation = mod;
		} else {
			// Eases a fifth of the gap returned by Face.minimumAngleDegrees each step. From 0°
			// toward 90° it moves to 18°, then 32.4°, and so on.
			float diff = Face.minimumAngleDegrees(mod - rotation);
			rotation += diff / 5f;
		}
		transform.localEulerAngles = new Vector3(0f, 0f, rotation);
	}
}
