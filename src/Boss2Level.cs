/*
 * Supports the second boss level by keeping a breadth-first step count from the character's face
 * to every face in the level. The count is refreshed every 240 fixed ticks and copied into each
 * face's pathValue. Whether two neighbouring faces connect depends on the tiles along both shared
 * edges, judged by tileIsSolid. On request it moves five named bottom cubes. While the tracked
 * cube is still moving, FixedUpdate kills the character if it is off the safe face and past a z
 * threshold ahead of that cube.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boss2Level : MonoBehaviour
{

	public Boss3D boss3D;
	public Face firstForcedChargingFace;
	public Face safeFaceInFirstPhase;
	/// <summary>
	/// Only the first of the five moved cubes is kept; its phase and position are used to judge the
	/// whole group.
	/// </summary>
	private Polyhedron testPolygonMove;

	// a map for floodfill method, each value represents the number of steps needed
	// to go from the player's current face to the respective face
	private Dictionary<Face, int> map = new Dictionary<Face, int> ();
	/// <summary>
	/// Queue for the flood fill; the face at index 0 is the one being expanded.
	/// </summary>
	private List<Face> tilePool = new List<Face> ();
	private int timer = 0;

	void Start ()
	{
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			if (GameController.instance.level.faces [i].warningSign != null) {
				GameController.instance.level.faces [i].warningSign.active = false;
				GameController.instance.level.faces [i].warningSign.showOnlyWhenCharacterIsInFace = false;
				GameController.instance.level.faces [i].warningSign.hide ();
			}
		}
	}



	void FixedUpdate ()
	{
		// timer starts at 0, so the map is built on the very first tick and then every 240 ticks
		// after that.
		if (timer % 240 == 0) {
			floodFillMap ();
		}
		timer++;
		if (testPolygonMove != null) {
			// Nothing is checked until triggerMove has run. After that, the check runs only until
			// the tracked cube's phase is back to NONE.
			if (!this.hasFinishedMove () && shouldCharacterDieDuringPolygonMove ()) {
				GameController.instance.character.die ();
			}
		}
	}

	/// <summary>
	/// All five cubes get the same offset, so they move as one block.
	/// </summary>
	public void triggerMove (Vector3 offset)
	{
		Polyhedron p = GameController.instance.level.getPolyhedron ("bottom cube (2)");
		p.triggerMove (offset);
		testPolygonMove = p;
		p = GameController.instance.level.getPolyhedron ("bottom cube (3)");
		p.triggerMove (offset);
		p = GameController.instance.level.getPolyhedron ("bottom cube (4)");
		p.triggerMove (offset);
		p = GameController.instance.level.getPolyhedron ("bottom cube (5)");
		p.triggerMove (offset);
		p = GameController.instance.level.getPolyhedron ("bottom cube (6)");
		p.triggerMove (offset);
	}

	public bool hasFinishedMove ()
	{
		// Returns false before any move has been triggered, so a move that never started is not
		// reported as finished.
		if (testPolygonMove == null) {
			return false;
		}
		if (testPolygonMove.phase != Polyhedron.PHASE.NONE) {
			return false;
		}
		return true;
	}

	private void resetMap ()
	{
		map.Clear ();
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			// 1000 marks a face not yet reached. Faces the fill cannot reach keep this value, and
			// getPathValue returns the same value for a null face.
			map.Add (GameController.instance.level.faces [i], 1000);
		}
	}

	private void floodFillMap ()
	{
		tilePool.Clear ();
		resetMap ();
		Face face = GameController.instance.characterMovingObject.currentFace;

		// The character's face is distance 0 and seeds the queue.
		map [face] = 0;
		tilePool.Add (face);

		do {
			for (int i = 0; i < 4; i++) {
				switch (i) {
				case 0:
					//CHECK TOP FACE
					if (tilePool [0].transitionInfoTop.destface != null) {
						if (this.passageBetweenFaces (tilePool [0], Face.EDGE.TOP, tilePool [0].transitionInfoTop.destface, tilePool [0].transitionInfoTop.side_destFace)) {
							// A neighbour is updated and queued when one step from the current
							// face is no worse than its recorded value. For example, a current
							// face at 2 and a neighbour at 1000 gives the neighbour 3.
							if (map [tilePool [0]] + 1 <= map [tilePool [0].transitionInfoTop.destface]) {
								map [tilePool [0].transitionInfoTop.destface] = map [tilePool [0]] + 1;
								tilePool.Add (tilePool [0].transitionInfoTop.destface);
							}

						}
					}
					break;
				case 1:
					//CHECK BOTTOM FACE
					if (tilePool [0].transitionInfoBottom.destface != null) {
						if (this.passageBetweenFaces (tilePool [0], Face.EDGE.BOTTOM, tilePool [0].transitionInfoBottom.destface, tilePool [0].transitionInfoBottom.side_destFace)) {
							if (map [tilePool [0]] + 1 <= map [tilePool [0].transitionInfoBottom.destface]) {
								map [tilePool [0].transitionInfoBottom.destface] = map [tilePool [0]] + 1;
								tilePool.Add (tilePool [0].transitionInfoBottom.destface);
							}
						}
					}
					break;
				case 2:
					//CHECK LEFT FACE
					if (tilePool [0].transitionInfoLeft.destface != null) {
						if (this.passageBetweenFaces (tilePool [0], Face.EDGE.LEFT, tilePool [0].transitionInfoLeft.destface, tilePool [0].transitionInfoLeft.side_destFace)) {
							if (map [tilePool [0]] + 1 <= map [tilePool [0].transitionInfoLeft.destface]) {
								map [tilePool [0].transitionInfoLeft.destface] = map [tilePool [0]] + 1;
								tilePool.Add (tilePool [0].transitionInfoLeft.destface);
							}
						}
					}
					break;
				case 3:
					//CHECK RIGHT FACE
					if (tilePool [0].transitionInfoRight.destface != null) {
						if (this.passageBetweenFaces (tilePool [0], Face.EDGE.RIGHT, tilePool [0].transitionInfoRight.destface, tilePool [0].transitionInfoRight.side_destFace)) {
							if (map [tilePool [0]] + 1 <= map [tilePool [0].transitionInfoRight.destface]) {
								map [tilePool [0].transitionInfoRight.destface] = map [tilePool [0]] + 1;
								tilePool.Add (tilePool [0].transitionInfoRight.destface);
							}
						}
					}
					break;

				}
			}
			// The front face is dequeued only after all four of its edges have been tried.
			tilePool.RemoveAt (0);
		} while (tilePool.Count > 0);

		// Distances are published on the faces so other code can read them without going through
		// this class.
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			GameController.instance.level.faces [i].pathValue = map [GameController.instance.level.faces [i]];
		}
	}

	/// <summary>
	/// Empty tiles, and breakable tiles whose object is inactive, count as free. An active
	/// breakable tile counts as solid, and any other tile defers to Face.isSolidTile. Every call
	/// also clears boss2D.needsToBreakBlocks.
	/// </summary>
	private bool tileIsSolid (Face face, int xT, int yT)
	{

		boss3D.boss2D.needsToBreakBlocks = false;

		if (face.getTile (xT, yT) == null) {
			return false;
		}

		if (face.getTile (xT, yT).tag == "breakable" && !face.getTile (xT, yT).activeInHierarchy) {
			// so it is a breakable tile, that will be treated as free space aswell
			return false;
		} 

		if (face.getTile (xT, yT).tag == "breakable") {

			return true;
		}

		return face.isSolidTile (xT, yT);
	}

	public bool passageBetweenFaces (Face face1, Face.EDGE directionInFace1, Face face2, Face.EDGE directionInFace2)
	{
		// A passage needs tiles 2 to 5 along the edge of face1 to be free: row 0 for TOP, row 7
		// for BOTTOM, column 0 for LEFT, column 7 for RIGHT. The same holds on face2's matching
		// edge, and one solid tile on either side blocks the passage.
		if (directionInFace1 == Face.EDGE.TOP) {
			// it is a top edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face1, i, 0)) {
					return false;
				}
			}
		} else if (directionInFace1 == Face.EDGE.BOTTOM) {
			// it is a bottom edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face1, i, 7)) {
					return false;
				}
			}
		} else if (directionInFace1 == Face.EDGE.LEFT) {
			// it is a left edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face1, 0, i)) {
					return false;
				}
			}
		} else if (directionInFace1 == Face.EDGE.RIGHT) {
			// it is a right edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face1, 7, i)) {
					return false;
				}
			}
		}
		if (directionInFace2 == Face.EDGE.TOP) {
			// it is a top edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face2, i, 0)) {
					return false;
				}
			}
		} else if (directionInFace2 == Face.EDGE.BOTTOM) {
			// it is a bottom edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face2, i, 7)) {
					return false;
				}
			}
		} else if (directionInFace2 == Face.EDGE.LEFT) {
			// it is a left edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face2, 0, i)) {
					return false;
				}
			}
		} else if (directionInFace2 == Face.EDGE.RIGHT) {
			// it is a right edge, so...
			for (int i = 2; i <= 5; i++) {
				if (tileIsSolid (face2, 7, i)) {
					return false;
				}
			}
		}

		return true;
	}

	public int getPathValue (Face face)
	{
		// Null gives the same 1000 as an unreached face. A non-null face must already be in the
		// map, which holds every level face only after the first floodFillMap.
		if (face == null) {
			return 1000;
		}
		return map [face];
	}

	public bool shouldCharacterDieDuringPolygonMove ()
	{
		if (GameController.instance.characterMovingObject.currentFace == safeFaceInFirstPhase) {
			return false;
		}

		// The character dies when its z exceeds the cube's z minus 5.3. With the cube at z 20 the
		// line is 14.7, so a character at z 15 dies and one at z 14 lives.
		if (testPolygonMove.transform.position.z - 5f - 0.3f < GameController.instance.character.getCharacter3D ().transform.position.z) {
			return true;
		}
		return false;
	}
}
