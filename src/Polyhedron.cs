/*
 * Moves a block and its child Face components out by an offset and back again, and crushes faces
 * that end up inside other level faces. FixedUpdate runs a phase machine counted in physics ticks.
 * START_WAIT leads to MOVE_OUT, then END_WAIT, then MOVE_BACK. With onTimer it loops, and
 * otherwise it stops at NONE after each move. At arrival and during the return, it queues itself
 * in the level's cubesToTestCrushing list and flags adjacent faces for recalculation. crushFaces
 * and uncrushFaces then act on the level's face list, killing the character when its face is
 * crushed. They also spawn debris, impact puffs and screen shake through the shared particle
 * system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Polyhedron : MonoBehaviour
{
	public enum PHASE
	{
		START_WAIT,
		MOVE_OUT,
		END_WAIT,
		MOVE_BACK,
		NONE
	}
	
	public bool onTimer;
	public int id;
	public int START_WAIT_TIME = 190;
	public int END_WAIT_TIME = 90;
	public float MAX_SPEED = 0.8f;
	public float ACCELERATION = 0.03f;
	public bool autoSpeed = true;
	public float currentSpeed;
	/// <summary>
	/// NONE keeps the block idle until one of the trigger methods or continuousMoveBack sets a
	/// moving phase.
	/// </summary>
	public Polyhedron.PHASE phase = Polyhedron.PHASE.NONE;
	public Vector3 startPos;
	public Vector3 moveOffset;
	/// <summary>
	/// Filled by listFaces. Crushing, warning signs and getFace all read this list.
	/// </summary>
	public List<Face> faces = new List<Face>();
	private Character character;
	public int timer;
	public bool ignoreAdjacentFacesRecalculation;
	/// <summary>
	/// While false, FixedUpdate does nothing, freezing the phase, timer and position.
	/// </summary>
	private bool active = true;
	
	public Explosion explosion;
	
	private LevelController level;
	private int crushTimer;
	public bool willCreateParticlesOnCrush;
	public Vector3 shakeVector;

	private void Start() {
		this.level = GameController.instance.level;
		// This is the home position for MOVE_BACK. The trigger methods overwrite it with the
		// position current at trigger time.
		this.startPos = base.transform.localPosition;
	}

	/// <summary>
	/// Collects only direct children that carry a Face component, in child order, and replaces the
	/// previous list.
	/// </summary>
	public void listFaces()
	{
		this.faces.Clear();
		for (int i = 0; i < base.gameObject.transform.childCount; i++) {
			GameObject child = base.gameObject.transform.GetChild(i).gameObject;
			Face face = child.GetComponent<Face>();
			if (face == null)
			{
				continue;
			}
			this.faces.Add(face);
		}
	}

	/// <summary>
	/// Pausing keeps the current phase. resetTimer only restarts the wait or move count within that
	/// phase.
	/// </summary>
	public void setActive(bool a, bool resetTimer = false)
	{
		this.active = a;
		if (resetTimer) {
			this.timer = 0;
		}
	}

	private void FixedUpdate()
	{
		if (EditorController.editorMode) {
			return;
		}
		if (!this.active) {
			return;
		}
		if (this.character == null) {
			this.character = GameController.instance.character;
		}
		if (this.crushTimer > 0) {
			this.crushTimer++;
		}
		if (this.phase == Polyhedron.PHASE.START_WAIT) {
			this.currentSpeed = 0f;
			this.timer++;
			// An equality test, so a timer already past START_WAIT_TIME (for example, from an
			// earlier phase) would keep counting and never switch phase.
			if (this.timer == START_WAIT_TIME) {
				this.timer = 0;
				this.phase = Polyhedron.PHASE.MOVE_OUT;
			}
		} else if (this.phase == Polyhedron.PHASE.MOVE_OUT) {
			this.timer++;
			// Speed ramps up by ACCELERATION each tick until it reaches MAX_SPEED. For example,
			// with 0.03 and 0.8, it reaches full speed after 27 ticks. With autoSpeed off,
			// currentSpeed stays at whatever it was set to, which is 0 right after a trigger.
			if (this.autoSpeed) {
				this.currentSpeed += ACCELERATION;
			}
			if (this.currentSpeed > this.MAX_SPEED) {
				this.currentSpeed = this.MAX_SPEED;
			}
			Vector3 step = moveOffset;
			step.Normalize();
			step *= this.currentSpeed;
			base.transform.localPosition += step;
			// Arrival is detected when the remaining distance falls below MAX_SPEED, one
			// full-speed step, and the position then snaps exactly onto the target.
			if ((this.startPos + this.moveOffset - base.transform.localPosition).magnitude < MAX_SPEED) {
				base.transform.localPosition = this.startPos + this.moveOffset;
				if (this.onTimer) {
					this.phase = Polyhedron.PHASE.END_WAIT;
				} else {
					this.phase = Polyhedron.PHASE.NONE;
				}
				this.timer = 0;
				// The shake direction is the move direction jittered by up to 0.4 on each axis,
				// then set to length 1.5. crushFaces uses it for the camera shake.
				Vector3 shakeDir = step.normalized;
				shakeDir += new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(-0.4f, 0.4f));
				shakeDir.Normalize();
				this.shakeVector = shakeDir * 1.5f;
				this.level.cubesToTestCrushing.Add(this);
				this.willCreateParticlesOnCrush = true;
				this.level.willRecalculateAdjacentFaces = true;
				if (GameController.instance.level.gameObject.GetComponent<SlidePuzzleLevel>() != null) {
					GameController.instance.level.gameObject.GetComponent<SlidePuzzleLevel>().updateButtons();
				}
			}
		} else if (this.phase == Polyhedron.PHASE.END_WAIT) {
			this.currentSpeed = 0f;
			this.timer++;
			if (this.timer == END_WAIT_TIME) {
				this.timer = 0;
				this.phase = Polyhedron.PHASE.MOVE_BACK;
			}
		} else if (this.phase == Polyhedron.PHASE.MOVE_BACK) {
			this.currentSpeed += 0.03f;
			this.timer++;
			// Six ticks into the return, the block is queued for a crush test again, this time
			// without particles. continuousMoveBack starts the timer at 1, so this happens after
			// five ticks there.
			if (this.timer == 6) {
				this.level.cubesToTestCrushing.Add(this);
				this.willCreateParticlesOnCrush = false;
				this.level.willRecalculateAdjacentFaces = true;
			}
			if (this.currentSpeed > this.MAX_SPEED) {
				this.currentSpeed = this.MAX_SPEED;
			}
			// The return uses a fixed 0.03 per tick of acceleration instead of ACCELERATION, and
			// it also snaps once within one MAX_SPEED step of startPos.
			Vector3 step = -moveOffset;
			step.Normalize();
			step *= this.currentSpeed;
			base.transform.localPosition += step;
			if (Vector3.Distance(this.startPos, base.transform.localPosition) < MAX_SPEED) {
				base.transform.localPosition = this.startPos;
				if (this.onTimer) {
					this.phase = Polyhedron.PHASE.START_WAIT;
				} else {
					this.phase = Polyhedron.PHASE.NONE;
				}
				this.timer = 0;
				this.level.cubesToTestCrushing.Add(this);
				this.willCreateParticlesOnCrush = true;
				this.level.willRecalculateAdjacentFaces = true;
			}
		}
	}

	public void triggerMove(Vector3 offset)
	{
		this.phase = Polyhedron.PHASE.MOVE_OUT;
		this.startPos = base.transform.localPosition;
		this.moveOffset = offset;
		this.currentSpeed = 0;
	}
	
	public void triggerMove()
	{
		triggerMove(moveOffset);
	}

	/// <summary>
	/// Same as triggerMove, but the offset is derived so the block travels from where it is now to
	/// dest.
	/// </summary>
	public void triggerMoveToDest(Vector3 dest) {
		this.phase = Polyhedron.PHASE.MOVE_OUT;
		this.startPos = base.transform.localPosition;
		this.moveOffset = dest - this.startPos;
		this.currentSpeed = 0;
	}

	/// <summary>
	/// Returns toward start from the current position, wherever that is. It starts at speed 0.1 so
	/// motion begins immediately.
	/// </summary>
	public void continuousMoveBack(Vector3 start) {
		this.phase = Polyhedron.PHASE.MOVE_BACK;
		this.startPos = start;
		this.moveOffset = base.transform.localPosition - this.startPos;
		this.currentSpeed = 0.1f;
		this.timer = 1;
	}
	
	/// <summary>
	/// Compares every own face with every level face except itself. Each containment marks both
	/// faces as crushed, and the character dies if it stands on either one.
	/// </summary>
	public void crushFaces(bool createParticles = false)
	{
		for (int i = 0; i < faces.Count; i++) {
			for (int j = 0; j < level.faces.Count; j++) {
				if (faces[i] == level.faces[j]) {
					continue;
				}
				if (faces[i].isContainedInside(level.faces[j])) {
					faces[i].isCrushed = true;
					level.faces[j].isCrushed = true;
					// On a chess board level, special handling applies when the character's face
					// belongs to the first enemy rolling cube. The character is moved onto the
					// other face first, then its world position is converted into that face's
					// local space, with x and y scaled by 0.1. It then dies there.
					if (level.gameObject.GetComponent<ChessBoardLevel>() != null) {
						Face characterFace = null;
						Face enemyFace = null;
						if (GameController.instance.characterMovingObject.currentFace == faces[i]) {
							characterFace = faces[i];
							enemyFace = level.faces[j];
						} else if (GameController.instance.characterMovingObject.currentFace == level.faces[j]) {
							characterFace = level.faces[j];
							enemyFace = faces[i];
						}
						if (characterFace != null) {
							if (level.gameObject.GetComponent<ChessBoardLevel>().enemyCubes[0].gameObject.GetComponent<RollingCubeEnemy>().faceBelongsToCube(characterFace)) {
								GameController.instance.character.hasBeenCrushedOnRollingCube = true;
								GameController.instance.characterMovingObject.switchFace(enemyFace, false);
								Vector3 character3dPos = GameController.instance.character.getCharacter3D().transform.position;
								GameController.instance.character.transform.localPosition = new Vector3(
									enemyFace.transform.InverseTransformPoint(character3dPos).x * 0.1f,
									enemyFace.transform.InverseTransformPoint(character3dPos).y * 0.1f,
									enemyFace.transform.InverseTransformPoint(character3dPos).z);
								GameController.instance.character.die(enemyFace, false, false, -1);
							} else {
								GameController.instance.character.transform.localPosition = new Vector3(
									GameController.instance.character.transform.localPosition.x * 0.1f,
									GameController.instance.character.transform.localPosition.y * 0.1f,
									GameController.instance.character.transform.localPosition.z);
								GameController.instance.character.die(characterFace, false, false, -1);
							}
						}
					} else {
						if (GameController.instance.characterMovingObject.currentFace == faces[i]) {
							GameController.instance.character.die(faces[i], false, false, -1);
						} else if (GameController.instance.characterMovingObject.currentFace == level.faces[j]) {
							GameController.instance.character.die(level.faces[j], false, false, -1);
						}
					}
					if (createParticles) {
						createDebris(faces[i]);
						createImpact(faces[i]);
						Camera.main.GetComponent<CameraController>().screenShake(shakeVector.x, shakeVector.y, shakeVector.z);
					}
					// Starts a counter that FixedUpdate keeps increasing each tick.
					this.crushTimer = 1;
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the crushed flag on this block's own faces only. Debris is spawned only for faces
	/// that were actually crushed.
	/// </summary>
	public void uncrushFaces(bool createParticles = false)
	{
		for (int i = 0; i < faces.Count; i++) {
			if (faces[i].isCrushed) {
				faces[i].isCrushed = false;
				if (createParticles) {
					createDebris(faces[i]);
				}
			}
		}
	}

	public void createDebris(Face face) {
		// Sets the global physics gravity for every 3D rigidbody to the 2D gravity, multiplied by
		// 1.2 and rotated into the frame of the character's current face, so chips fall toward
		// that face's "down".
		Physics.gravity = GameController.instance.characterMovingObject.currentFace.transform.localToWorldMatrix.MultiplyVector(Physics2D.gravity * 1.2f);
		// The integer Range excludes its upper bound, giving 2 to 5 chips.
		var chipCount = UnityEngine.Random.Range(2, 6);
		for (var i = 0; i < chipCount; i++) {
			var xy = Vector3.zero;
			// Each chip starts on one of four random edges at ±4.8 local units, with a random
			// position along that edge. The same local vector, times 0.4 to 0.8, becomes its
			// outward velocity.
			int edge = UnityEngine.Random.Range(0, 4);
			if (edge == 0) {
				xy = new Vector3(4.8f, UnityEngine.Random.Range(-5f, 5f), 0f);
			} else if (edge == 1) {
				xy = new Vector3(-4.8f, UnityEngine.Random.Range(-5f, 5f), 0f);
			} else if (edge == 2) {
				xy = new Vector3(UnityEngine.Random.Range(-5f, 5f), -4.8f, 0f);
			} else if (edge == 3) {
				xy = new Vector3(UnityEngine.Random.Range(-5f, 5f), 4.8f, 0f);
			}

			// The particle pool may return null, and then that chip is skipped.
			GameObject chip = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().chipParticles, 0, xy, face.transform);
			if (chip != null)
			{
				chip.GetComponent<AnimatedParticle>().reset();
				chip.GetComponent<Rigidbody>().transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
				Vector3 localVelocity = xy * UnityEngine.Random.Range(0.4f, 0.8f);
				Vector3 velocity = face.transform.TransformVector(localVelocity);
				chip.GetComponent<Rigidbody>().velocity = velocity;
				// Detached after being placed, so the chip no longer follows the face when it
				// moves.
				chip.transform.parent = null;
				chip.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
				chip.GetComponent<Rigidbody>().angularVelocity = new Vector3(UnityEngine.Random.Range(0f, 8f), UnityEngine.Random.Range(0f, 8f), UnityEngine.Random.Range(0f, 8f));
			}
		}
	}
	
	public void createImpact(Face face) {
		Physics.gravity = GameController.instance.characterMovingObject.currentFace.transform.localToWorldMatrix.MultiplyVector(Physics2D.gravity * 1.2f);
		int puffCount = 8;
		for (var i = 0; i < puffCount; i++) {
			// Eight puffs spaced 45 degrees apart, each jittered by up to 0.3 radians, sit on a
			// ring of radius 0.92 times the face width.
			float angle = 2 * Mathf.PI / puffCount * i + UnityEngine.Random.Range(-0.3f, 0.3f);
			var xy = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * (float)face.W * 0.92f;

			GameObject puff = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().genericPuffParticles, 0, xy, face.transform);
			if (puff != null)
			{
				puff.GetComponent<AnimatedParticle>().reset();
				// Each puff drifts outward from the face center, with its local position turned
				// into a world direction and scaled by the level's AR_SCALE.
				Vector3 dir = puff.transform.localPosition;
				dir.Normalize();
				dir = face.transform.TransformVector(dir);
				puff.GetComponent<AnimatedParticle>().direction = dir * GameController.instance.level.AR_SCALE;
				puff.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
				puff.transform.parent = null;
			}
		}
		SoundManager.getInstance().playSound("shape impact", 0.9f, false, 8, false);
	}

	/// <summary>
	/// Only faces with hasWarningSign set are touched.
	/// </summary>
	public void showWarningSignsOnAllFaces()
	{
		for (int i = 0; i < faces.Count; i++) {
			if (faces[i].hasWarningSign) {
				faces[i].warningSign.active = true;
				faces[i].warningSign.show();
			}
		}
	}
	
	/// <summary>
	/// Returns the first face whose GameObject has this name, or null if none matches.
	/// </summary>
	public Face getFace(string name) {
		for (int i = 0; i < faces.Count; i++) {
			if (faces[i].gameObject.name == name) {
				return faces[i];
			}
		}
		return null;
	}
}
