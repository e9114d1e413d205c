// The slide puzzle and the drop tower (job 44).
using UnityEngine;

public static partial class GameScene {

	static void slidePuzzleLevel(GameObject level, string name) {
	}
}
