// Tile prefabs of the enemies and traps (jobs 33 to 42).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene {

	static IEnumerable<GameObject> enemyTiles() {
		yield break;
	}
}
