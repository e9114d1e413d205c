/*
 * Runs the first boss level's scripted collapse. Start hides every face warning sign, and
 * triggerMove shows them again and starts a tick counter. FixedUpdate then steps through that
 * counter: it aims the camera at a cube, moves four named cubes, and hands the camera back to the
 * character. The counter is the only state linking these methods, and FixedUpdate does nothing
 * until triggerMove sets the counter to 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boss1Level : MonoBehaviour
{
	/// <summary>
	/// Assigned in the inspector; allTargetsAreActivated reads these.
	/// </summary>
	public List<DrillTarget> targets = new List<DrillTarget> ();
	/// <summary>
	/// Zero means idle. Any positive value is one more than the ticks since triggerMove. It keeps
	/// counting after the last stage at 320, but no further stage fires.
	/// </summary>
	private int triggerMoveTimer = 0;
	public GameObject topCubeToLookAt;
	public Boss3D boss3D;

	void Start ()
	{
		// Signs are hidden at load so they appear only once triggerMove calls showWarningSigns.
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			if (GameController.instance.level.faces [i].hasWarningSign) {
				GameController.instance.level.faces [i].warningSign.active = false;
				GameController.instance.level.faces [i].warningSign.hide ();
			}
		}
	}

	void FixedUpdate ()
	{
		if (EditorController.editorMode) {
			return;
		}
		if (triggerMoveTimer > 0) {
			triggerMoveTimer++;
            if (triggerMoveTimer == 40)
            {
                // At tick 40 the camera locks onto topCubeToLookAt while holding its current
                // position, so the view stays still while the cubes move at tick 100.
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = true;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.target = topCubeToLookAt;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.targetEasingValue = 17f;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = true;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.forcedPosition = Camera.main.transform.position;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useGravityForTarget = true;

                boss3D.endShootingPhase();
			}
			if (triggerMoveTimer == 100) {
				Polyhedron p1 = GameController.instance.level.getPolyhedron ("cube (4)");
				p1.triggerMove ();
				p1 = GameController.instance.level.getPolyhedron ("cube (5)");
				p1.triggerMove ();
				p1 = GameController.instance.level.getPolyhedron ("cube (11)");
				p1.triggerMove ();
				p1 = GameController.instance.level.getPolyhedron ("cube (13)");
				p1.triggerMove ();
				 
			}
			// At 200 the target returns to the character and easing starts back. At 260 the forced
			// target and position are dropped. At 320 target easing is relaxed from 17 to 9.
			if (triggerMoveTimer == 200) {
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.target = GameController.instance.character.getCharacter3D();
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.positionEasingValue = 10f;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.backToNormal(0.08f);
                boss3D.endShootingPhase();
            }
			if (triggerMoveTimer == 260) {
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = false;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = false;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.backToNormal(0.08f);
                boss3D.endShootingPhase();
            }

			if (triggerMoveTimer == 320) {
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.targetEasingValue = 9f;
                boss3D.endShootingPhase();
            }
		}
	}

	/// <summary>
	/// Returns true for an empty list, because the loop can only fail on a target that is not
	/// activated.
	/// </summary>
	public bool allTargetsAreActivated ()
	{
		for (int i = 0; i < targets.Count; i++) {
			if (!targets [i].activated) {
				return false;
			}
		}
		return true;
	}

    public void triggerMove()
    {
        showWarningSigns();
        // Setting 1 rather than 0 is what starts the sequence. Calling triggerMove again while the
        // sequence runs restarts it from the beginning.
        triggerMoveTimer = 1;
        boss3D.endShootingPhase();
    }

    public void showWarningSigns()
    {
        for (int i = 0; i < GameController.instance.level.faces.Count; i++)
        {
            if (GameController.instance.level.faces[i].hasWarningSign)
            {
                GameController.instance.level.faces[i].warningSign.active = true;
                GameController.instance.level.faces[i].warningSign.show();
            }
        }
    }
}
