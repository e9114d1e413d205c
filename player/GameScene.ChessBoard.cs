// The chess board levels: a board of small cubes whose top faces, with the ring of side
// faces round them, make the ChessBoardLevel's grid, and the rolling cubes that hunt the character
// over it. What is on the faces (the floors, the start, shards, star and exit, the first rolling
// cube's cannons) comes from the layouts.
using UnityEngine;

public static partial class GameScene {

	// The board's cubes stand in rows along x and z from the level's origin, w - 2 by h - 2 of
	// them, in place of the plain cube, which is switched off: "chess board" has the component's
	// own 4 x 4 and one rolling cube, on the back right corner; "chess board 2" has 5 x 5 and a
	// second one, on the left side's middle.
	static void chessBoardLevel(GameObject level, string name) {
		if(name != "chess board" && name != "chess board 2") return;
		level.transform.Find("cube").gameObject.SetActive(false);
		ChessBoardLevel board = level.AddComponent<ChessBoardLevel>();
		if(name == "chess board 2") board.w = board.h = 7;
		int columns = board.w - 2, rows = board.h - 2;
		for(int i = 0; i < columns * rows; i++) smallCube(level.transform, "small cube (" + i + ")", new Vector3(5 * (i % columns), 0, 5 * (i / columns)));
		Vector3 backRight = new Vector3(5 * (columns - 1), 5, 5 * (rows - 1));
		Vector3[] places = name == "chess board" ? new[] { backRight } : new[] { backRight, new Vector3(0, 5, 10) };
		board.enemyCubes = new Polyhedron[places.Length];
		for(int i = 0; i < places.Length; i++) {
			Polyhedron cube = smallCube(level.transform, i == 0 ? "rolling cube" : "rolling cube (" + i + ")", places[i]);
			cube.gameObject.AddComponent<RollingCubeEnemy>();
			// Where it stands on the board its face and the board's are marked crushed instead of
			// hidden, which is how the board finds the square under it.
			foreach(Face f in cube.GetComponentsInChildren<Face>()) f.allowHidden = false;
			board.enemyCubes[i] = cube;
		}
	}

	// A cube of side 5: the faces of the cube of side 10 at half the distance and size.
	static Polyhedron smallCube(Transform level, string name, Vector3 position) {
		return halfSize(block(level, name, position));
	}

	static Polyhedron halfSize(Polyhedron cube) {
		foreach(Face f in cube.GetComponentsInChildren<Face>()) {
			f.transform.localPosition /= 2;
			f.quad.transform.localScale /= 2;
		}
		return cube;
	}
}
