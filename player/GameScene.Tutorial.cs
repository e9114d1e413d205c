// The intro level's tutorial cubes, where the character walks onto them from "cube".
using UnityEngine;

public static partial class GameScene {

	// "cube (4)" stands beside "cube" on its left, so their backs make one wall, and "cube (12)" on
	// "cube (4)": stairs on the back of "cube (4)" lead up to the back of "cube (12)" and over its
	// top. Beyond that top, five cubes (6) to (10) stand in a row at its height: their tops, with
	// a floor along the back edge, go on from it. Faces pressed together are hidden.
	static void introLevel(GameObject level, string name) {
		if(name != "intro level") return;
		block(level.transform, "cube (4)", new Vector3(-10, 0, 0));
		block(level.transform, "cube (12)", new Vector3(-10, 10, 0));
		for(int i = 6; i <= 10; i++) block(level.transform, "cube (" + i + ")", new Vector3(-10 * (i - 4), 10, 0));
	}
}
