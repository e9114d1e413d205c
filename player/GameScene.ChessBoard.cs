// The chess board levels (job 43).
using UnityEngine;

public static partial class GameScene {

	static void chessBoardLevel(GameObject level, string name) {
	}
}
