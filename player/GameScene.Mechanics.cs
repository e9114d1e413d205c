// Tile prefabs of the level mechanics: blocks, switches, platforms, belts; the
// polyhedrons and face settings of the levels that move blocks, and the particle pools they use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class GameScene {

	static IEnumerable<GameObject> mechanicTiles() {
		yield return button();
		yield return pressureSwitch();
		yield return tntBox();
		yield return spinner();
		yield return cloudPlatform();
		yield return flapDoor();
		yield return conveyorBelt("conveyor_belt", false);
		yield return conveyorBelt("conveyor_corner", true);
		yield return exitOnConveyor();
		yield return breakableBlock("breakable_block");
		yield return breakableBlock("breakable_block_with_star");
	}

	static GameObject solidTile(string name, float w, float h) {
		GameObject go = Build.child(assets, name);
		go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
		return go;
	}

	// A button, pressed by the character's collision: its collider goes off and it plays its
	// press frames, three steps each.
	static GameObject button() {
		GameObject go = solidTile("button", 1.25f, 0.5f);
		go.tag = "button switch";
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0, -0.375f);
		Button b = go.AddComponent<Button>();
		b.position1Srite = Build.sprite("button up");
		b.position2Srite = Build.sprite("button down");
		b.sprites = Build.sprites("button press", 4);
		spriteChild(go.transform, "sprite", "button up");
		return go;
	}

	// A floor switch, pressed while the character's collision lasts; its solid plate sinks with
	// the press.
	static GameObject pressureSwitch() {
		GameObject go = solidTile("pressure_switch", 2.2f, 0.5f);
		PressureSwitch p = go.AddComponent<PressureSwitch>();
		p.solidCollider = go.GetComponent<BoxCollider2D>();
		p.sprites = Build.sprites("pressure switch", 4);
		spriteChild(go.transform, "sprite", "pressure switch 0");
		return go;
	}

	// A TNT box: its first child is the plunger that the character presses, which stands above the
	// box until a press pushes it down to 2.
	static GameObject tntBox() {
		GameObject go = solidTile("tnt_box", 1.25f, 1.25f);
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("tnt box 0");
		go.AddComponent<TntBox>().sprites = Build.sprites("tnt box", 16);
		GameObject handle = spriteChild(go.transform, "tnt handle");
		handle.tag = "tnt box";
		handle.transform.localPosition = new Vector3(0, 2.3f, 0);
		BoxCollider2D col = handle.AddComponent<BoxCollider2D>();
		col.size = new Vector2(0.8f, 0.4f);
		col.offset = new Vector2(0, -1.4f);
		return go;
	}

	// A wheel that the character walks into: it docks at the centre, where jumps spin it.
	static GameObject spinner() {
		GameObject go = trigger("spinner");
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(1.25f, 1.25f);
		box.isTrigger = true;
		Spinner s = go.AddComponent<Spinner>();
		s.spinningSprites = Build.sprites("spinner", 8);
		s.dockPoint = Build.child(go.transform, "dock point").transform;
		spriteChild(go.transform, "sprite", "spinner 0");
		return go;
	}

	// A thin platform at the top of its tile, solid only while the character is above it: its
	// "top" point is the tile's centre, which a character standing on the platform has 1.2 below.
	static GameObject cloudPlatform() {
		GameObject go = solidTile("cloud_platform", 1.25f, 0.4f);
		go.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.425f);
		go.AddComponent<CloudPlatform>().top = Build.child(go.transform, "top").transform;
		spriteChild(go.transform, "sprite", "cloud platform");
		return go;
	}

	// A trap door, solid from below; the character opens it from above through its trigger.
	static GameObject flapDoor() {
		GameObject go = solidTile("flap_door", 1.25f, 0.4f);
		go.AddComponent<FlapDoor>().sprites = Build.sprites("flap door", 10);
		GameObject door = trigger("flap door trigger");
		door.transform.SetParent(go.transform, false);
		door.tag = "flap door";
		BoxCollider2D col = door.AddComponent<BoxCollider2D>();
		col.size = new Vector2(1.25f, 0.8f);
		col.isTrigger = true;
		spriteChild(go.transform, "sprite", "flap door 0");
		return go;
	}

	// A belt: a trigger over its top (first, as the host reports contacts with the first collider)
	// carries what touches it from startPoint to endPoint, and a solid body to stand on. A corner
	// holds what it carries at its place between leftPoint and rightPoint.
	static GameObject conveyorBelt(string name, bool corner) {
		GameObject go = Build.child(assets, name);
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite(name.Replace('_', ' ') + " 0");
		Collider2D top;
		if(corner) {
			go.tag = "conveyor corner";
			PolygonCollider2D poly = go.AddComponent<PolygonCollider2D>();
			poly.points = new[] { new Vector2(-0.625f, -0.625f), new Vector2(0.625f, -0.625f), new Vector2(0.625f, 1f), new Vector2(-0.625f, 1f) };
			top = poly;
		}
		else {
			BoxCollider2D box = go.AddComponent<BoxCollider2D>();
			box.size = new Vector2(1.25f, 1.65f);
			box.offset = new Vector2(0, 0.2f);
			top = box;
		}
		top.isTrigger = true;
		go.AddComponent<BoxCollider2D>().size = new Vector2(1.25f, 1.25f);
		ConveyorBelt belt = go.AddComponent<ConveyorBelt>();
		belt.sprites = Build.sprites(name.Replace('_', ' '), 32);
		belt.startPoint = belt.leftPoint = probe(go, "start point", -0.625f, 0.625f);
		belt.endPoint = belt.rightPoint = probe(go, "end point", 0.625f, 0.625f);
		return go;
	}

	// The exit gate riding a belt: the belt moves it, so it keeps its place at start.
	static GameObject exitOnConveyor() {
		GameObject go = exit();
		go.name = "exit_on_conveyor";
		go.AddComponent<StaticObjectOnConveyorBelt>();
		return go;
	}

	// A block that the character's head breaks in four hits; the "with star" one holds the level's
	// star, which the face places in the same tile, and aligns the character under it.
	static GameObject breakableBlock(string name) {
		GameObject go = solidTile(name, 1.25f, 1.25f);
		go.tag = "breakable";
		go.AddComponent<SpriteRenderer>().sprite = Build.sprite("breakable block 0");
		go.AddComponent<BreakableBlock>().sprites = Build.sprites("breakable block", 4);
		if(name.EndsWith("star")) go.AddComponent<AlignCharacterOnGrid>();
		return go;
	}

	static GameObject movingParticle(string name, int frames) {
		GameObject go = particle(name, frames);
		go.AddComponent<MovingObject>();
		return go;
	}

	// The pools of the mechanics: crush chips and puffs, warning signs, explosions, and the
	// breakable blocks' five debris and eight dust pieces.
	static void mechanicParticles(Particles p) {
		GameObject chip = spritePrefab("chip");
		chip.AddComponent<AnimatedParticle>().lifetime = 60;
		p.chipPrefs = new[] { chip };
		p.genericPuffPrefs = new[] { particle("puff", 6) };
		GameObject sign = spritePrefab("warning sign");
		sign.AddComponent<WarningSign>();
		sign.AddComponent<ScreenOrientateObject>();
		p.warningSignPrefs = new[] { sign };
		p.explosionPrefs = new[] { particle("explosion", 12) };
		p.breakableDebrisPrefs = Enumerable.Range(0, 5).Select(i => movingParticle("breakable debris " + i, 6)).ToArray();
		p.breakableDustPrefs = Enumerable.Range(0, 8).Select(i => movingParticle("breakable dust " + i, 6)).ToArray();
	}

	static Polyhedron block(Transform level, string name, Vector3 position) {
		GameObject cube = polyhedron(level, name);
		cube.transform.localPosition = position;
		return cube.GetComponent<Polyhedron>();
	}

	// What the levels that move blocks hold besides the cube: their polyhedrons and the settings
	// of the cube's front face, which no layout holds. On "cube slam_new" a block slams onto the
	// front face on a timer; on "crusher" the front face's pressure switch pushes a block onto the
	// right face; on "blow up tower" the front face's TNT box blows up the foot of a tower of three
	// cubes; on "cannon travelling" the front face's spinner lifts the cube by up to 10.
	static void mechanicLevel(GameObject level, string name) {
		Face front = level.transform.Find("cube/front").GetComponent<Face>();
		if(name == "cube slam_new") {
			Polyhedron slam = block(level.transform, "cube (1)", new Vector3(0, 0, -20));
			slam.moveOffset = new Vector3(0, 0, 10);
			slam.onTimer = true;
			slam.phase = Polyhedron.PHASE.START_WAIT;
		}
		else if(name == "crusher") {
			front.pressureSwitchList = new[] { block(level.transform, "cube (1)", new Vector3(20, 0, 0)) };
			front.pressureSwitchList[0].moveOffset = new Vector3(-10, 0, 0);
		}
		else if(name == "blow up tower") {
			level.AddComponent<BlowUpTower>();
			Polyhedron[] tower = Enumerable.Range(1, 3).Select(i => block(level.transform, "cube (" + i + ")", new Vector3(20, 10 * (i - 1), 0))).ToArray();
			front.linkedPolyhedronToTntBox = tower[0];
			// Only faces with a layout get their sign.
			tower[0].transform.Find("front").GetComponent<Face>().hasWarningSign = true;
		}
		else if(name == "cannon travelling") {
			CubeWithSpinner lift = front.transform.parent.gameObject.AddComponent<CubeWithSpinner>();
			lift.minHeight = 0;
			lift.maxHeight = 10;
		}
	}
}
