/*
 * Nudges the player character toward the grid of a level face when it touches a solid tile that
 * has an open cell beside it. Each tile carrying this component finds its face and grid cell
 * lazily. The collision handlers filter on the character's position relative to the tile and on
 * its state, then align() sets the character's alignTarget, alignTimer and alignStartFace.
 * checkTilesAround() copies the component onto solid neighbouring tiles.
 */
using UnityEngine;

public class AlignCharacterOnGrid : MonoBehaviour {

	public Face face;
	public bool isOutsideTile;
	/// <summary>
	/// Grid cell of this tile; -1 means not yet computed, and setVariables fills both when either
	/// is -1.
	/// </summary>
	public int xT = -1;
	public int yT = -1;

	void setVariables () {
		if (face == null) {
			for (int i=0; i<GameController.instance.level.faces.Count; i++) {
				if (GameController.instance.level.faces[i].face2d.gameObject == transform.parent.gameObject) {
					face = GameController.instance.level.faces[i];
					break;
				}
			}
		}
		if (xT == -1 || yT == -1) {
			// Local position is shifted by half the quad so the face edge is 0, then divided into
			// whole tiles; rows are flipped so yT counts from the top. E.g. quadScale 4, tile size
			// 1, W 4, local (-1.5, 1.5): xT = (int)0.5 = 0, yT = 3-(int)3.5 = 0. Results are
			// clamped to 0..W-1.
			xT = (int)((transform.localPosition.x+face.quadScale/2f)/Face.tileSizeInMeters);
			yT = face.W-1-(int)((transform.localPosition.y+face.quadScale/2f)/Face.tileSizeInMeters);
			if (xT < 0) {
				xT = 0;
			}
			if (xT > face.W-1) {
				xT = face.W-1;
			}
			if (yT < 0) {
				yT = 0;
			}
			if (yT > face.W-1) {
				yT = face.W-1;
			}
		}
	}

	void OnCollisionEnter2D (Collision2D collision) {
		if (collision.gameObject.tag == "character") {
			// Tile position in the character's local frame; tiles more than 1.225 to the side or
			// below the character are ignored on entry.
			Vector3 chVec = GameController.instance.character.transform.InverseTransformPoint(this.transform.position);
			if (Mathf.Abs(chVec.x) > 1.225f || chVec.y < 0f) {
				return;
			}
			// Skips unless either jump timer is non-zero, so a character that is not jumping is
			// left alone.
			if (GameController.instance.character.jumpTimer == 0 && GameController.instance.character.jumpTimer_last == 0) {
				return;
			}
			align();
		}

	}

	void OnCollisionStay2D (Collision2D collision) {
		if (collision.gameObject.tag == "character") {
			Vector3 chVec = GameController.instance.character.transform.InverseTransformPoint(this.transform.position);
			PlayerControls ch = GameController.instance.character.GetComponent<PlayerControls>();
			// While touching a tile, aligns only when the character is not walking and the tile is
			// level with or below it.
			if (ch.isWalking()) {
				return;
			}
			if (Mathf.Abs(chVec.x) > 1.225f || chVec.y > 0f) {
				return;
			}
			align();
		}
	}

	/// <summary>
	/// Adds this component to each existing solid neighbour in the four orthogonal directions,
	/// bounded by a W by W grid.
	/// </summary>
	public void checkTilesAround() {
		setVariables();
		if (xT-1 >= 0) {
			GameObject neigh = face.getTile(xT-1, yT);
			if (neigh != null && face.isSolidTile(xT-1, yT)) {
				neigh.AddComponent<AlignCharacterOnGrid>();
			}
		}
		if (yT-1 >= 0) {
			GameObject neigh = face.getTile(xT, yT-1);
			if (neigh != null && face.isSolidTile(xT, yT-1)) {
				neigh.AddComponent<AlignCharacterOnGrid>();
			}
		}
		if (xT+1 <= face.W-1) {
			GameObject neigh = face.getTile(xT+1, yT);
			if (neigh != null && face.isSolidTile(xT+1, yT)) {
				neigh.AddComponent<AlignCharacterOnGrid>();
			}
		}
		if (yT+1 <= face.W-1) {
			GameObject neigh = face.getTile(xT, yT+1);
			if (neigh != null && face.isSolidTile(xT, yT+1)) {
				neigh.AddComponent<AlignCharacterOnGrid>();
			}
		}
	}

	public void align() {
		setVariables();
		// The character's left and right, turned into world axes and rounded, give the cell
		// offsets on either side of this tile; y is subtracted because rows count downward.
		Vector3 chVec = GameController.instance.character.transform.InverseTransformPoint(this.transform.position);
		Vector3 left = new Vector3(-1f, 0f, 0f);
		Vector3 right = new Vector3(1f, 0f, 0f);
		left = GameController.instance.character.transform.TransformVector(left);
		right = GameController.instance.character.transform.TransformVector(right);
		GameObject prev = face.getTile(xT + (int)Mathf.Round(left.x), yT - (int)Mathf.Round(left.y));
		GameObject next = face.getTile(xT + (int)Mathf.Round(right.x), yT - (int)Mathf.Round(right.y));
		// An absent neighbour or an inactive BreakableBlock counts as an open gap.
		if (prev == null || (prev.GetComponent<BreakableBlock>() != null && !prev.activeInHierarchy)) {
			// The tile lies more than half a unit to the character's right, so the character is
			// over the gap side. The target is one tile from this tile toward the gap, on
			// whichever world axis the character's left maps to. For example, unrotated with tile
			// size 1, target x is tile x - 1, and the character's y and z are kept.
			if (chVec.x > 0.5f) {
				Vector3 direction = new Vector3(-Face.tileSizeInMeters, 0f, 0f);
				direction = GameController.instance.character.transform.TransformVector(direction);
				if (Mathf.Abs(direction.x) > 0.1f) {
					GameController.instance.character.alignTarget = new Vector3(transform.position.x + direction.x, GameController.instance.character.transform.position.y, GameController.instance.character.transform.position.z);
					GameController.instance.character.alignTimer = 1;
					GameController.instance.character.alignStartFace = GameController.instance.characterMovingObject.currentFace;
				}
				if (Mathf.Abs(direction.y) > 0.1f) {
					GameController.instance.character.alignTarget = new Vector3(GameController.instance.character.transform.position.x, transform.position.y + direction.y, GameController.instance.character.transform.position.z);
					GameController.instance.character.alignTimer = 1;
					GameController.instance.character.alignStartFace = GameController.instance.characterMovingObject.currentFace;
				}
			}
		}
		// Mirror case for a gap on the character's right.
		if (next == null || (next.GetComponent<BreakableBlock>() != null && !next.activeInHierarchy)) {
			if (chVec.x < -0.5f) {
				Vector3 direction = new Vector3(Face.tileSizeInMeters, 0f, 0f);
				direction = GameController.instance.character.transform.TransformVector(direction);
				if (Mathf.Abs(direction.x) > 0.1f) {
					GameController.instance.character.alignTarget = new Vector3(transform.position.x + direction.x, GameController.instance.character.transform.position.y, GameController.instance.character.transform.position.z);
					GameController.instance.character.alignTimer = 1;
					GameController.instance.character.alignStartFace = GameController.instance.characterMovingObject.currentFace;
				}
				if (Mathf.Abs(direction.y) > 0.1f) {
					GameController.instance.character.alignTarget = new Vector3(GameController.instance.character.transform.position.x, transform.position.y + direction.y, GameController.instance.character.transform.position.z);
					GameController.instance.character.alignTimer = 1;
					GameController.instance.character.alignStartFace = GameController.instance.characterMovingObject.currentFace;
				}
			}
		}
	}
}
