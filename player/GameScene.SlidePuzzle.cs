// The slide puzzle and the drop tower.
using UnityEngine;

public static partial class GameScene {

	// "slide puzzle": three cubes in three cells of a square of four, "cube" at the front left;
	// a button slides its cube into the empty cell (SlidePuzzleLevel). Faces pressed together are
	// crushed rather than hidden, as a slide parts them again.
	// "tube2": a drop tower of cubes of side 5. The spinner on the platform "cube" raises it from
	// the foot under "row 1", then "row 2", each cleared by the next button press; ledges beside
	// the shaft meet the platform where it stops, the last at 30 with the exit.
	static void slidePuzzleLevel(GameObject level, string name) {
		if(name == "slide puzzle") {
			level.AddComponent<SlidePuzzleLevel>();
			block(level.transform, "cube (2)", new Vector3(0, 0, 10));
			block(level.transform, "cube (3)", new Vector3(10, 0, 10));
			foreach(Face f in level.GetComponentsInChildren<Face>()) f.allowHidden = false;
		}
		else if(name == "tube2") {
			DropTowerLevel tower = level.AddComponent<DropTowerLevel>();
			tower.movingCubes = new[] { halfSize(level.transform.Find("cube").GetComponent<Polyhedron>()) };
			tower.blockingCubeRow1 = new[] { smallCube(level.transform, "row 1", new Vector3(0, 15, 0)) };
			tower.blockingCubeRow2 = new[] { smallCube(level.transform, "row 2", new Vector3(0, 25, 0)) };
			for(int i = 1; i <= 3; i++) smallCube(level.transform, "ledge " + i, new Vector3(-5, 10 * i, 0));
		}
	}
}
