// Tile prefabs of the level mechanics (jobs 24 to 32): blocks, switches, platforms, belts.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene {

	static IEnumerable<GameObject> mechanicTiles() {
		yield break;
	}
}
