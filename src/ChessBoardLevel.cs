/*
 * Models a w-by-h grid for a chess-board level. Start links each grid cell to the level face at
 * that position, and floodFill writes breadth-first step counts from a target cell into the grid.
 * Top faces of the board cubes fill the inner cells and the lower side faces fill the border rows
 * and columns; getPositionFromFace derives both from cube local positions. Cells with no face act
 * as walls, because getPathValue reports 1000 for them and the fill only expands cells reading -1.
 * Faces of the cubes in enemyCubes are kept out of the grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChessBoardLevel : MonoBehaviour
{

	//floodfill stuff
	public struct CHESS_TILE
	{
		public int pathValue;
		public Face face;
	}

	public Polyhedron[] enemyCubes;

	/// <summary>
	/// A pathValue of -1 means the cell has not yet been reached by the current fill.
	/// </summary>
	private CHESS_TILE[,] map;
	public int w = 6;
	public int h = 6;

	List<Vector2> tilePool = new List<Vector2> ();

	private bool hasInit = false;

	void Start ()
	{
		map = new CHESS_TILE[w, h];
		createMap ();
	}

	void FixedUpdate ()
	{
		if (!hasInit) {
			
			hasInit = true;

		}
	}

	/// <summary>
	/// Searches crushed faces lying below y 2.6, skipping those whose parent is enemyCubes[0], for
	/// one within 0.1 units of any face of p. Returns the first match, or null if there is none.
	/// </summary>
	public Face findEnemyFace (Polyhedron p)
	{
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {
			if (GameController.instance.level.faces [i].isCrushed) {
				if (GameController.instance.level.faces [i].transform.position.y < 2.6f) {

					Polyhedron pol = ((Polyhedron)GameController.instance.level.faces [i].transform.parent.gameObject.GetComponent (typeof(Polyhedron)));
					for (int j = 0; j < p.faces.Count; j++) {
						if (pol != enemyCubes [0]) {
							if ((p.faces [j].transform.position - GameController.instance.level.faces [i].transform.position).sqrMagnitude < 0.1f * 0.1f) {
								return GameController.instance.level.faces [i];
							}
						}
					}
				}
			}
		}
		return null;
	}

	public Vector2 getPositionFromFace (Face face)
	{

		// (1000, 1000) is returned for faces of enemyCubes[0] and for any face that none of the
		// cases below places, so such a face never matches a grid cell.
		Vector2 pos = new Vector2 (1000f, 1000f);


		Polyhedron parentPol = ((Polyhedron)face.transform.parent.gameObject.GetComponent (typeof(Polyhedron)));

		if (parentPol == enemyCubes [0]) {
			return pos;
		}
			

		if (face.transform.position.y == 2.5f) {
			// The int cast is applied before dividing, so a cube at local x 10, z 5 gives cell (3,
			// 2). The +1 leaves column and row 0 free for side faces.
			pos.x = (int)parentPol.transform.localPosition.x / 5 + 1;
			pos.y = (int)parentPol.transform.localPosition.z / 5 + 1;
		} else if (face.transform.position.y < 2.5f) {
			// Side faces take the border cell beside their cube: the -z face goes to row 0, the -x
			// face to column 0, the +x face to column w-1, and the +z face to row h-1.
			if (face.transform.localPosition.z == -2.5) {
				pos.x = (int)parentPol.transform.localPosition.x / 5 + 1;
				pos.y = 0;
			} else if (face.transform.localPosition.x == -2.5) {
				pos.x = 0;
				pos.y = (int)parentPol.transform.localPosition.z / 5 + 1;
			} else if (face.transform.localPosition.x == 2.5) {
				pos.x = w - 1;
				pos.y = (int)parentPol.transform.localPosition.z / 5 + 1;
			} else if (face.transform.localPosition.z == 2.5) {
				pos.x = (int)parentPol.transform.localPosition.x / 5 + 1;
				pos.y = h - 1;
			}
		}

		return pos;
	}

	/// <summary>
	/// Runs getPositionFromFace over every level face, so createMap costs w*h full scans of the
	/// level.
	/// </summary>
	Face findFaceFromPosition (float x, int y)
	{
		for (int i = 0; i < GameController.instance.level.faces.Count; i++) {

			Polyhedron pol = ((Polyhedron)GameController.instance.level.faces [i].transform.parent.gameObject.GetComponent (typeof(Polyhedron)));
			if ((enemyCubes.Length == 1 && pol != enemyCubes [0]) ||
			    (enemyCubes.Length == 2 && pol != enemyCubes [0] && pol != enemyCubes [1])) {
				if (getPositionFromFace (GameController.instance.level.faces [i]).x == x) {
					if (getPositionFromFace (GameController.instance.level.faces [i]).y == y) {
						return GameController.instance.level.faces [i];
					}
				}
			}
		}
		return null;
	}

	private void createMap ()
	{
		// Each cell keeps the first face that maps to it, or null when no face does.
		for (int i = 0; i < w; i++) {
			for (int j = 0; j < h; j++) {
				CHESS_TILE t = new CHESS_TILE ();
				t.face = findFaceFromPosition (i, j);
				t.pathValue = -1;
				map [i, j] = t;
			}
		}
	}

	private void erasePathValues ()
	{
		for (int i = 0; i < w; i++) {
			for (int j = 0; j < h; j++) {
				// Keeps each cell's face and resets only its distance.
				CHESS_TILE t = new CHESS_TILE ();
				t.face = map [i, j].face;
				t.pathValue = -1;
				map [i, j] = t;
			}
		}
	}

	private void setPathValue (float x, float y, int value)
	{
		CHESS_TILE t = new CHESS_TILE ();
		t.face = map [(int)x, (int)y].face;
		t.pathValue = value;
		map [(int)x, (int)y] = t;
	}

	/// <summary>
	/// Coordinates are truncated to int and must lie inside the grid, or the array access throws.
	/// </summary>
	public int getPathValue (float x, float y)
	{
		if (map [(int)x, (int)y].face != null) {
			return map [(int)x, (int)y].pathValue;
		} else {
			return 1000;
		}
	}

	// xTarget and yTarget: tile in formation
	public void floodFill (int xTarget, int yTarget)
	{
		// All cells are reset to -1 before the target is seeded with 0. The target cell needs a
		// face; without one, getPathValue reads 1000 there and its neighbours get 1001.
		tilePool.Clear ();
		erasePathValues ();
		setPathValue (xTarget, yTarget, 0);
		tilePool.Add (new Vector2 (xTarget, yTarget));
		// iterator stays 0. With RemoveAt(0) at the end of each pass, the loop always expands the
		// oldest queued cell. For example, target (2,2) gives all four of its neighbours 1 before
		// any cell gets 2.
		int iterator = 0;
		do {
			for (int i = 0; i < 4; i++) {
				switch (i) {
				case 0:
					// top
					if (tilePool [iterator].y >= 1) {
						if (getPathValue (tilePool [iterator].x, tilePool [iterator].y - 1) == -1) {
							setPathValue (tilePool [iterator].x, tilePool [iterator].y - 1, getPathValue (tilePool [iterator].x, tilePool [iterator].y) + 1);
							tilePool.Add (new Vector2 (tilePool [iterator].x, tilePool [iterator].y - 1));
						}
					}
					break;
				case 1:
					// right
					if (tilePool [iterator].x < w - 1) {
						if (getPathValue (tilePool [iterator].x + 1, tilePool [iterator].y) == -1) {
							setPathValue (tilePool [iterator].x + 1, tilePool [iterator].y, getPathValue (tilePool [iterator].x, tilePool [iterator].y) + 1);
							tilePool.Add (new Vector2 (tilePool [iterator].x + 1, tilePool [iterator].y));
						}
					}

					break;
				case 2:
					//bottom
					if (tilePool [iterator].y < h - 1) {
						if (getPathValue (tilePool [iterator].x, tilePool [iterator].y + 1) == -1) {
							setPathValue (tilePool [iterator].x, tilePool [iterator].y + 1, getPathValue (tilePool [iterator].x, tilePool [iterator].y) + 1);
							tilePool.Add (new Vector2 (tilePool [iterator].x, tilePool [iterator].y + 1));
						}
					}
					break;
				case 3:
					//left
					if (tilePool [iterator].x >= 1) {
						if (getPathValue (tilePool [iterator].x - 1, tilePool [iterator].y) == -1) {
							setPathValue (tilePool [iterator].x - 1, tilePool [iterator].y, getPathValue (tilePool [iterator].x, tilePool [iterator].y) + 1);
							tilePool.Add (new Vector2 (tilePool [iterator].x - 1, tilePool [iterator].y));
						}
					}
					break;

				}
			}
			tilePool.RemoveAt (0);
		} while (tilePool.Count > 0);
	}
}
