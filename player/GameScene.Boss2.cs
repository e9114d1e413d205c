// Boss 2 (job 46).
using UnityEngine;

public static partial class GameScene {

	static void boss2Particles(Particles p) {
	}

	static void boss2Level(GameObject level, string name) {
	}
}
