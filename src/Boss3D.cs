using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The boss flying around the cubes. On boss 1 it throws drill bits at the character, or at the
/// drill target it was lured to; on boss 2 it moves the floor, then charges onto a face as the 2D
/// boss and jumps back out after each glass hit.
/// </summary>
public class Boss3D : MonoBehaviour
{
	// set by GameController: only the first entry in the level plays the intro
	public static bool playIntro;

	public Boss2D boss2D;
	public Transform drillLaunchPoint;
	public Vector3 floorMoveOffset = new Vector3 (0f, 0f, -10f);

	public List<GameObject> wallDecals = new List<GameObject> ();

	private enum STATE
	{
		INTRO,
		IDLE,
		SHOOTING,
		LOOKING,
		MOVING_FLOOR,
		CHARGING,
		IN_2D,
		JUMPING_OUT
	}

	STATE state;
	int stateTimer;
	int bobTimer;

	Boss1Level boss1Level;
	Boss2Level boss2Level;

	// where the boss flies, before the bob is added
	Vector3 position;
	Vector3 startPos;
	Vector3 jumpOutPoint;
	Face chargingFace;

	void Start ()
	{
		boss1Level = GameController.instance.level.gameObject.GetComponent<Boss1Level> ();
		boss2Level = GameController.instance.level.gameObject.GetComponent<Boss2Level> ();

		startPos = transform.position;
		position = startPos;

		if (playIntro) {
			// comes down from above onto its spot
			position = startPos + new Vector3 (0f, 30f, 0f);
			transform.position = position;
			state = STATE.INTRO;
		} else {
			startFight ();
		}
	}

	void FixedUpdate ()
	{
		if (EditorController.editorMode) {
			return;
		}

		stateTimer++;
		bobTimer++;

		Vector3 lookAt = GameController.instance.character.getCharacter3D ().transform.position;

		if (state == STATE.INTRO) {
			if (stateTimer == 1) {
				GameController.instance.character.gameObject.GetComponent<PlayerControls> ().disableControls = true;
			}
			// the camera stays where it is and turns to the boss
			if (stateTimer == 20) {
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedTarget = true;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.target = gameObject;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.targetEasingValue = 17f;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedPosition = true;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.forcedPosition = Camera.main.transform.position;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useGravityForTarget = true;
			}
			if (stateTimer > 40) {
				position += (startPos - position) / 20f;
			}
			if (stateTimer == 120) {
				Camera.main.GetComponent<CameraController> ().screenShake (0.8f, 0.8f, 0.8f);
			}
			if (stateTimer == 200) {
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.target = GameController.instance.character.getCharacter3D ();
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.positionEasingValue = 10f;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.backToNormal (0.08f);
			}
			if (stateTimer == 260) {
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedTarget = false;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedPosition = false;
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.backToNormal (0.08f);
				Camera.main.GetComponent<CameraController> ().cameraLevelSettings.targetEasingValue = 9f;
				GameController.instance.character.gameObject.GetComponent<PlayerControls> ().disableControls = false;
				startFight ();
			}
		} else if (state == STATE.SHOOTING) {
			// a bit every 70 ticks, while the character is alive
			if (stateTimer % 70 == 0 && GameController.instance.character.deadTimer == 0) {
				shoot ();
			}
		} else if (state == STATE.LOOKING) {
			// comes to the exit and looks around for the character
			Face exitFace = GameController.instance.level.exit.GetComponent<MovingObject> ().currentFace;
			Vector3 exitPos = GameController.instance.level.exit.getPosition3D ();
			position += (exitPos - exitFace.transform.forward * 8f - position) / 40f;
			lookAt = exitPos + exitFace.transform.right * Mathf.Sin (stateTimer / 20f) * 4f;
		} else if (state == STATE.MOVING_FLOOR) {
			if (stateTimer == 1) {
				setWarningSigns (true);
			}
			if (stateTimer == 120) {
				boss2Level.triggerMove (floorMoveOffset);
			}
			if (stateTimer > 120 && boss2Level.hasFinishedMove ()) {
				setWarningSigns (false);
				charge (boss2Level.firstForcedChargingFace);
			}
		} else if (state == STATE.CHARGING) {
			// up in front of the face, then down onto it
			lookAt = chargingFace.transform.position;
			if (stateTimer < 60) {
				position += (chargingFace.transform.TransformPoint (new Vector3 (0f, 0f, -8f)) - position) / 12f;
			} else {
				position += (chargingFace.transform.position - position) / 4f;
			}
			if (stateTimer == 70) {
				land ();
				return;
			}
		} else if (state == STATE.JUMPING_OUT) {
			if (stateTimer < 40) {
				position += (jumpOutPoint - position) / 8f;
			} else {
				position += (startPos - position) / 20f;
			}
			if (stateTimer == 160) {
				charge (GameController.instance.characterMovingObject.currentFace);
			}
		}

		transform.position = position + new Vector3 (0f, Mathf.Cos (bobTimer / 14f) / 4f, 0f);
		transform.LookAt (lookAt);
	}

	void startFight ()
	{
		stateTimer = 0;
		if (boss1Level != null) {
			state = STATE.SHOOTING;
		} else {
			state = STATE.MOVING_FLOOR;
		}
	}

	void shoot ()
	{
		// a target the character stood on is aimed at once
		Vector3 aim = GameController.instance.character.getCharacter3D ().transform.position;
		if (DrillTarget.nextDrillTargetToAimAt != null) {
			if (!DrillTarget.nextDrillTargetToAimAt.activated) {
				aim = DrillTarget.nextDrillTargetToAimAt.getPosition3D ();
			}
			DrillTarget.nextDrillTargetToAimAt = null;
		}

		GameObject bit = Particles.getSharedInstance ().addParticle (Particles.getSharedInstance ().drillBit3DParticles, 0, drillLaunchPoint.position, null);
		if (bit == null) {
			return;
		}
		bit.transform.LookAt (aim);
		Vector3 v = aim - drillLaunchPoint.position;
		v.Normalize ();
		v *= 0.45f;
		bit.GetComponent<DrillBit3D> ().velocity = v;
		// shown in the launcher for 20 ticks before it flies
		bit.GetComponent<DrillBit3D> ().reset (20);
	}

	public void endShootingPhase ()
	{
		if (state == STATE.SHOOTING) {
			state = STATE.IDLE;
			stateTimer = 0;
		}
	}

	public void lookingState ()
	{
		state = STATE.LOOKING;
		stateTimer = 0;
	}

	void setWarningSigns (bool show)
	{
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			if (GameController.instance.level.faces [i].hasWarningSign) {
				if (show) {
					GameController.instance.level.faces [i].warningSign.active = true;
					GameController.instance.level.faces [i].warningSign.show ();
				} else {
					GameController.instance.level.faces [i].warningSign.active = false;
					GameController.instance.level.faces [i].warningSign.hide ();
				}
			}
		}
	}

	void charge (Face face)
	{
		chargingFace = face;
		state = STATE.CHARGING;
		stateTimer = 0;

		// the camera goes in front of the face to watch the landing; Boss2D lets it go
		Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedTarget = true;
		Camera.main.GetComponent<CameraController> ().cameraLevelSettings.target = gameObject;
		Camera.main.GetComponent<CameraController> ().cameraLevelSettings.useForcedPosition = true;
		Camera.main.GetComponent<CameraController> ().cameraLevelSettings.forcedPosition = face.transform.TransformPoint (new Vector3 (0f, 0f, -Camera.main.GetComponent<CameraController> ().cameraLevelSettings.distance));
		Camera.main.GetComponent<CameraController> ().cameraLevelSettings.positionEasingValue = 10f;

		SoundManager.getInstance ().playSound ("swish with extra", 0.12f);
	}

	void land ()
	{
		// the 2D boss stands upright on the screen
		float rot = 0f;
		EditorController.DIRECTION up = EditorController.getScreenDirection (chargingFace, EditorController.DIRECTION.UP);
		if (up == EditorController.DIRECTION.LEFT) {
			rot = 90f;
		}
		if (up == EditorController.DIRECTION.RIGHT) {
			rot = -90f;
		}
		if (up == EditorController.DIRECTION.DOWN) {
			rot = 180f;
		}

		state = STATE.IN_2D;
		gameObject.SetActive (false);
		boss2D.jumpInFrom3D (chargingFace, chargingFace.transform.position, Quaternion.Euler (new Vector3 (0f, 0f, rot)));
	}

	public void jumpOutState (Face face, Transform boss2DTransform)
	{
		// leaves the face where the 2D boss was, straight out, then back to its spot
		position = face.transform.TransformPoint (new Vector3 (boss2DTransform.localPosition.x, boss2DTransform.localPosition.y, 0f));
		jumpOutPoint = face.transform.TransformPoint (new Vector3 (boss2DTransform.localPosition.x, boss2DTransform.localPosition.y, -10f));
		transform.position = position;

		state = STATE.JUMPING_OUT;
		stateTimer = 0;
		gameObject.SetActive (true);
	}
}
