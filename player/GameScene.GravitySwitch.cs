// The gravity switch level: "small cube (11)", whose left face ends the tutorial's
// gravity hint, stands under the cube's right side. What is on the faces (the pink tiles and the
// tutorial figure by the start, the hole in the front floor, the breakable blocks) comes from the
// layouts.
using UnityEngine;

public static partial class GameScene {

	// A cube of side 10, as only faces of one size share an edge: its left face meets the cube's
	// bottom face in a hollow corner, so the character that fell through the front floor onto
	// the bottom face walks over the edge onto it with its gravity turned sideways.
	static void gravitySwitchLevel(GameObject level, string name) {
		if(name == "gravity switch") block(level.transform, "small cube (11)", new Vector3(10, -10, 0));
	}
}
