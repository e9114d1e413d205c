// "cannon_new": a row of cubes of side 5, "cube" and the three small cubes that
// Button moves, whose front, right and back faces with the left of "cube" make a ring to walk
// round. What is on the faces (the start, shards, exit, the buttons and the launch cannon) comes
// from the layouts.
using UnityEngine;

public static partial class GameScene {

	// The small cubes stand in line right of "cube": a press of the "small cube (16)" button slides
	// the three 15 to the right, one of "small cube (17)" (tagged "test") back. Faces pressed
	// together are crushed rather than hidden, as a slide parts them again.
	static void cannonLevel(GameObject level, string name) {
		if(name != "cannon_new") return;
		halfSize(level.transform.Find("cube").GetComponent<Polyhedron>());
		string[] cubes = { "small cube (16)", "small cube (9)", "small cube (17)" };
		for(int i = 0; i < cubes.Length; i++) smallCube(level.transform, cubes[i], new Vector3(5 * (i + 1), 0, 0));
		level.transform.Find("small cube (17)").tag = "test";
		foreach(Face f in level.GetComponentsInChildren<Face>()) f.allowHidden = false;
	}
}
