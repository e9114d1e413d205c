/*
 * Drives a cube enemy that rolls across a chess-board level toward the player's character. Each
 * pause ends with findNextStep, which flood-fills path values from the character's board cell,
 * reads the four neighbours of the cube's own cell, and calls startRotation toward the lowest
 * value. FixedUpdate animates the roll with the same accelerate-then-snap scheme as the scripted
 * cube. It toggles the cube's invisible blocking colliders: closed while rolling, open shortly
 * after landing. The first FixedUpdate outside editor mode only initialises board state, and
 * stopMoving freezes the cube permanently.
 */
using System.Collections.Generic;
using UnityEngine;

public class RollingCubeEnemy : MonoBehaviour {

	public enum DIRECTION {UP, DOWN, LEFT, RIGHT}
	public int rotatingTimer = 0;
	Vector3 rollPoint = new Vector3(0, 0, 0);
	Vector3 rollAxis = new Vector3(0, 0, 0);
	float addedAngle = 0f;
	float addedAngleTarget = 0f;
	float currentSpeed = 0f;
	public float ROTATION_SPEED = 0.5f;
	public float WAIT_TIME = 100f;
	public int waitTimer = 1;
	float rotationDirection = 1f;

	Vector2 mapCharacterPos = new Vector2();
	Vector2 mapPos;
	Face occupiedFace;
	ChessBoardLevel chessBoard;

	bool hasInit;

	bool stopped;

	public List<GameObject> invisibleBlocks = new List<GameObject>();

	public DIRECTION direction;

	// Use this for initialization
	void Start () {
	}

	void FixedUpdate () {
		if (EditorController.editorMode) {
			return;
		}

		// The board component is fetched here rather than in Start, which is empty. The first
		// active step floods from the character, records the cube's own face and cell, and returns
		// without moving.
		if (!hasInit){
			if (chessBoard == null) {
				chessBoard = GameController.instance.level.gameObject.GetComponent<ChessBoardLevel>();
			}
			mapCharacterPos = chessBoard.getPositionFromFace(GameController.instance.characterMovingObject.currentFace);	
			chessBoard.floodFill((int)mapCharacterPos.x, (int)mapCharacterPos.y);
			occupiedFace = chessBoard.findEnemyFace(gameObject.GetComponent<Polyhedron>());
			mapPos = chessBoard.getPositionFromFace(occupiedFace);
			hasInit = true;
			return;
		}

		if (stopped) {
			return;
		}

		if (rotatingTimer > 0) {
			if (rotatingTimer > 30) { // speed up the last part 
				currentSpeed += currentSpeed / 30f;
			}
			addedAngle += currentSpeed * rotationDirection;
			rotatingTimer += 1 ;
			float diff = currentSpeed * rotationDirection;
			transform.RotateAround(rollPoint, rollAxis, diff);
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
		if (rotatingTimer == 16) { // make the cube keep moving with the characters 
			GameController.instance.level.cubesToTestCrushing.Add(this.gameObject.GetComponent<Polyhedron>());
			this.gameObject.GetComponent<Polyhedron>().willCreateParticlesOnCrush = true;
			GameController.instance.level.willRecalculateAdjacentFaces = true;
		}

		// rotatingTimer reaches 2 at the end of a roll's first step, so the blocks close as soon
		// as motion has begun.
		if (rotatingTimer == 2) {
			setFacesOpen(false);
		}

		if (waitTimer > 0) {
			waitTimer += 1;
			// Reopens the blocks two steps after a landing, or two steps into the initial wait,
			// since waitTimer starts at 1.
			if (waitTimer == 3) {
				setFacesOpen(true);
			}
			if (waitTimer >= WAIT_TIME) {
				// If findNextStep returns false, waitTimer is left above WAIT_TIME, so a new
				// attempt is made on every step until it succeeds.
				if (findNextStep()) {
					waitTimer = 0;
				}
			}
		}
	}

	public void stopMoving() {
		stopped = true;
	}

	/// <summary>
	/// direction is stored before the busy check, so a call made during a roll still overwrites the
	/// field even though the roll is unchanged.
	/// </summary>
	public void startRotation(DIRECTION dir) {
		direction = dir;
		if (rotatingTimer > 0) {
			return;
		}
		// Pivot and axis use world axes. The checks run in order and later ones overwrite earlier
		// ones, so an x-edge check replaces any row-based result.
		if (direction == DIRECTION.UP) {
			rollPoint = transform.position + new Vector3(0, -2.5f, 2.5f);
			rollAxis = new Vector3(1f, 0f, 0f);
			rotationDirection = 1f;
			addedAngleTarget = 90f;
			// Leaving row h−2 upward, or starting from row 0, doubles the target to 180°. From row
			// 0 the pivot also moves above the centre (+2.5 y) instead of below.
			if (mapPos.y == chessBoard.h - 2) {
				addedAngleTarget *= 2f;
			}
			if (mapPos.y == 0f) {
				rollPoint = transform.position + new Vector3(0, 2.5f, 2.5f);
				addedAngleTarget *= 2f;
			}
			// On the last or first column the roll pivots about the vertical axis, taking ∓90°,
			// and this overrides any 180° set above.
			if (mapPos.x == chessBoard.w - 1) {
				rollPoint = transform.position + new Vector3(-2.5f, 0, 2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = -1f;
				addedAngleTarget = -90f;

			}
			if (mapPos.x == 0f) {
				rollPoint = transform.position + new Vector3(2.5f, 0, 2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = 1f;
				addedAngleTarget = 90f;
			}
		}
		if (direction == DIRECTION.DOWN) {
			rollPoint = transform.position + new Vector3(0, -2.5f, -2.5f);
			rollAxis = new Vector3(1f, 0f, 0f);
			rotationDirection = -1f;
			addedAngleTarget = -90f;
			if (mapPos.y == 1f) {
				addedAngleTarget *= 2f;
			}
			if (mapPos.y == chessBoard.h - 1) {
				rollPoint = transform.position + new Vector3(0, 2.5f, -2.5f);
				addedAngleTarget *= 2f;
			}
			if (mapPos.x == chessBoard.w - 1) {
				rollPoint = transform.position + new Vector3(-2.5f, 0, -2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = 1f;
				addedAngleTarget = 90f;
			}
			if (mapPos.x == 0f) {
				rollPoint = transform.position + new Vector3(2.5f, 0, -2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = -1f;
				addedAngleTarget = -90f;
			}
		}
		if (direction == DIRECTION.RIGHT) {
			rollPoint = transform.position + new Vector3(2.5f, -2.5f, 0);
			rollAxis = new Vector3(0f, 0f, 1f);
			rotationDirection = -1f;
			addedAngleTarget = -90f;
			if (mapPos.x == chessBoard.w - 2) {
				addedAngleTarget *= 2f;
			}
			if (mapPos.x == 0f) {
				rollPoint = transform.position + new Vector3(2.5f, 2.5f, 0);
				addedAngleTarget *= 2f;
			}
			// On the first or last row a RIGHT or LEFT roll switches to the vertical axis. Only
			// the last-row case also flips the sign to +90° or −90°; the first-row case keeps the
			// sign and doubling chosen before it.
			if (mapPos.y == 0f) {
				rollPoint = transform.position + new Vector3(2.5f, 0, 2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
			}
			if (mapPos.y == chessBoard.h - 1) {
				rollPoint = transform.position + new Vector3(2.5f, 0, -2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = 1f;
				addedAngleTarget = 90f;
			}
		}
		if (direction == DIRECTION.LEFT) {
			rollPoint = transform.position + new Vector3(-2.5f, -2.5f, 0);
			rollAxis = new Vector3(0f, 0f, 1f);
			rotationDirection = 1f;
			addedAngleTarget = 90f;
			if (mapPos.x == 1f) {
				addedAngleTarget *= 2f;
			}
			if (mapPos.x == chessBoard.w - 1) {
				rollPoint = transform.position + new Vector3(-2.5f, 2.5f, 0);
				addedAngleTarget *= 2f;
			}
			if (mapPos.y == 0f) {
				rollPoint = transform.position + new Vector3(-2.5f, 0, 2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
			}
			if (mapPos.y == chessBoard.h - 1) {
				rollPoint = transform.position + new Vector3(-2.5f, 0, -2.5f);
				rollAxis = new Vector3(0f, 1f, 0f);
				rotationDirection = -1f;
				addedAngleTarget = -90f;
			}
		}
		rotatingTimer = 1;
		addedAngle = 0f;
		currentSpeed = ROTATION_SPEED;
	}

	/// <summary>
	/// Returns false only when the character's cell reports x == 1000, leaving waitTimer running so
	/// the caller retries. While the character is dead, the flood starts from cell (1, 1) instead.
	/// </summary>
	public bool findNextStep() {
		mapCharacterPos = chessBoard.getPositionFromFace(GameController.instance.characterMovingObject.currentFace);	
		if (mapCharacterPos.x == 1000) {
			return false;
		}
		if (GameController.instance.character.deadTimer > 0) {
			mapCharacterPos = new Vector2(1f, 1f);
		}
		chessBoard.floodFill((int)mapCharacterPos.x, (int)mapCharacterPos.y);
		occupiedFace = chessBoard.findEnemyFace(gameObject.GetComponent<Polyhedron>());
		mapPos = chessBoard.getPositionFromFace(occupiedFace);
		// Neighbours that lie off the board keep the value 1000, and only values below 1000 can be
		// chosen.
		int nextStepUp = 1000;
		int nextStepDown = 1000;
		int nextStepLeft = 1000;
		int nextStepRight = 1000;
		if (mapPos.y < chessBoard.h - 1) {
			nextStepUp = chessBoard.getPathValue(mapPos.x, mapPos.y + 1f);
		}
		if (mapPos.y >= 1) {
			nextStepDown = chessBoard.getPathValue(mapPos.x, mapPos.y - 1f);
		}
		if (mapPos.x < chessBoard.w - 1) {
			nextStepRight = chessBoard.getPathValue(mapPos.x + 1f, mapPos.y);
		}
		if (mapPos.x >= 1) {
			nextStepLeft = chessBoard.getPathValue(mapPos.x - 1f, mapPos.y);
		}
		// Picks the smallest neighbour value, with ties going to up, then down, then left, then
		// right. For example, up 3, down 5, left 3, right 2 chooses right, because 2 is strictly
		// smallest.
		if (nextStepUp < 1000 && nextStepUp <= nextStepDown && nextStepUp <= nextStepLeft && nextStepUp <= nextStepRight) {
			startRotation(DIRECTION.UP);
		} else if (nextStepDown < 1000 && nextStepDown <= nextStepUp && nextStepDown <= nextStepLeft && nextStepDown <= nextStepRight) {
			startRotation(DIRECTION.DOWN);
		} else if (nextStepLeft < 1000 && nextStepLeft <= nextStepUp && nextStepLeft <= nextStepRight && nextStepLeft <= nextStepDown) {
			startRotation(DIRECTION.LEFT);
		} else if (nextStepRight < 1000 && nextStepRight <= nextStepUp && nextStepRight <= nextStepLeft && nextStepRight <= nextStepDown) {
			startRotation(DIRECTION.RIGHT);
		}
		// Returns true even when no neighbour qualifies and no roll starts.
		return true;
	}

	/// <summary>
	/// open = false turns on each face's outside invisible blocks and enables the listed
	/// BoxCollider2D objects; open = true turns both off.
	/// </summary>
	void setFacesOpen(bool open) {
		Polyhedron poly = this.gameObject.GetComponent<Polyhedron>();
		for (int i = 0; i < poly.faces.Count; i++) {
			poly.faces[i].setOutsideInvisibleBlocksFromAdjacentFaces(!open);
		}
		for (int i = 0; i < invisibleBlocks.Count; i++) {
			invisibleBlocks[i].GetComponent<BoxCollider2D>().enabled = !open;
		}
	}

	/// <summary>
	/// Linear scan of the Polyhedron's faces comparing with ==, returning false for a face not on
	/// this cube.
	/// </summary>
	public bool faceBelongsToCube(Face face) {
		for (int i = 0; i < this.gameObject.GetComponent<Polyhedron>().faces.Count; i++) {
			if (face == this.gameObject.GetComponent<Polyhedron>().faces[i]) {
				return true;
			}
		}
		return false;
	}
}
