// Boss 1 (job 45).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene {

	// The flying boss of both boss levels, with the point its drill bits leave from.
	static Boss3D boss3D(Transform level, Vector3 position) {
		Boss3D boss = Build.child<Boss3D>(level, "boss 3d");
		boss.transform.localPosition = position;
		boss.drillLaunchPoint = Build.child(boss.transform, "drill launch point").transform;
		return boss;
	}

	static IEnumerable<GameObject> boss1Tiles() {
		yield break;
	}

	static void boss1Particles(Particles p) {
	}

	static void boss1Level(GameObject level, string name) {
	}
}
