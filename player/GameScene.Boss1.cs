// Boss 1: the drill target tile, the pools of the flying boss's drill bits, and the level:
// the boss hovering in front of the cube, and the four cubes below that rise once every target
// is hit.
using System.Collections.Generic;
using System.Linq;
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
		yield return drillTarget();
	}

	// A target on the floor: the character standing in its trigger lures the boss's next bit,
	// which switches it on.
	static GameObject drillTarget() {
		GameObject go = trigger("drill_target");
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("drill target");
		triggerCollider<CircleCollider2D>(go).radius = 0.5f;
		DrillTarget t = go.AddComponent<DrillTarget>();
		t.inactiveSprite = go.GetComponent<SpriteRenderer>().sprite;
		t.activeSprite = Build.sprite("drill target active");
		return go;
	}

	// The boss's bit, flying along its forward: its tip at its origin, its other end one behind,
	// a box that other bits meet, and the trigger it leaves on the face it sticks in.
	static GameObject drillBit3D() {
		GameObject go = Build.child(assets, "drill bit 3d");
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = new Vector3(0, 0, -0.5f);
		box.size = new Vector3(0.2f, 0.2f, 1);
		DrillBit3D bit = go.AddComponent<DrillBit3D>();
		bit.bottomPoint = Build.child(go.transform, "bottom point").transform;
		bit.bottomPoint.localPosition = new Vector3(0, 0, -1);
		bit.collider2DObject = trigger("drill bit 2d");
		bit.collider2DObject.transform.SetParent(go.transform, false);
		triggerCollider<CircleCollider2D>(bit.collider2DObject).radius = 0.3f;
		return go;
	}

	// The pools of the boss's bits, their four debris pieces and the marks they leave on walls.
	static void boss1Particles(Particles p) {
		p.drillBit3DPrefs = new[] { drillBit3D() };
		p.drillBitDebris3DPrefs = Enumerable.Range(0, 4).Select(i => particle("drill debris 3d " + i, 6)).ToArray();
		p.drillWallDecalPrefs = new[] { spritePrefab("drill wall decal") };
	}

	// Boss 1: the boss throws its bits from in front of the cube, whose front face holds the drill
	// target. The four cubes wait 20 below the cube's right, in two columns of two; the upper ones
	// rise beside it, closing on its right face, and bridge its front face to the exit on
	// "cube (5)", which the camera watches while they rise.
	static void boss1Level(GameObject level, string name) {
		if(name != "boss 1") return;
		LevelController controller = level.GetComponent<LevelController>();
		controller.music = SoundManager.MUSIC.BOSS;
		Boss1Level boss = level.AddComponent<Boss1Level>();
		boss.boss3D = controller.boss3D = boss3D(level.transform, new Vector3(0, 3, -15));
		string[] cubes = { "cube (4)", "cube (5)", "cube (11)", "cube (13)" };
		for(int i = 0; i < cubes.Length; i++) block(level.transform, cubes[i], new Vector3(10 + 10 * (i % 2), -20 - 10 * (i / 2), 0)).moveOffset = new Vector3(0, 20, 0);
		boss.topCubeToLookAt = level.transform.Find("cube (5)").gameObject;
	}
}
