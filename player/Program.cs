// The start: does the engine host's part for the game's scripts. It registers the scene
// builders and prefabs, loads the first scene, then reads commands from standard input, one a
// line, standing in for the devices and the physics engine.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;

public static class Player {

	public const string FIRST_SCENE = "intro";

	// Registers every scene and prefab and loads the first scene.
	public static void start() {
		EngineHost.reset();
		PlayerPrefs.reload();
		Menus.register();
		GameScene.register();
		// The project's script execution order: Boss2Level starts after the faces have made
		// their warning signs.
		EngineHost.executionOrder[typeof(Boss2Level)] = 1;
		EngineHost.loadScene(FIRST_SCENE);
	}

	static void Main(string[] args) {
		start();
		string line;
		while((line = Console.ReadLine()) != null) {
			if(line.Trim() == "quit") break;
			try {
				run(line);
			}
			catch(Exception e) {
				Console.WriteLine("error: " + e.Message);
			}
		}
		PlayerPrefs.Save();
	}

	static float number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// Where several objects share a name, a path picks one: "level scroller/3/level img" starts at
	// the named object, a number is a child's index, a word a child's name.
	static GameObject named(string name) {
		GameObject go = EngineHost.find(name);
		string[] path = name.Split('/');
		if(go == null && path.Length > 1) {
			Transform t = EngineHost.find(path[0])?.transform;
			foreach(string part in path.Skip(1)) {
				if(t != null) t = int.TryParse(part, out int i) ? (i < t.childCount ? t.GetChild(i) : null) : t.Find(part);
			}
			go = t != null ? t.gameObject : null;
		}
		if(go == null) throw new ArgumentException("no object named \"" + name + "\"");
		return go;
	}

	// Names may hold spaces: they are written in double quotes.
	static string[] words(string line) {
		return line.Split('"').SelectMany((part, i) => i % 2 == 1 ? new[] { part } : part.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();
	}

	public static void run(string line) {
		string[] w = words(line.Trim());
		if(w.Length == 0 || w[0].StartsWith("#")) return;
		switch(w[0]) {
		case "frames":
			frames(w.Length > 1 ? int.Parse(w[1]) : 1);
			break;
		case "keydown":
			EngineHost.keyDown(Enum.Parse<KeyCode>(w[1]));
			break;
		case "keyup":
			EngineHost.keyUp(Enum.Parse<KeyCode>(w[1]));
			break;
		case "press":
			EngineHost.keyDown(Enum.Parse<KeyCode>(w[1]));
			frames(1);
			EngineHost.keyUp(Enum.Parse<KeyCode>(w[1]));
			frames(1);
			break;
		case "mousedown":
			EngineHost.mouseDown(number(w[1]), number(w[2]));
			break;
		case "mouseup":
			EngineHost.mouseUp(number(w[1]), number(w[2]));
			break;
		case "mousemove":
			EngineHost.mouseMove(number(w[1]), number(w[2]));
			break;
		case "scroll":
			EngineHost.scroll(number(w[1]));
			break;
		case "tap":
			EngineHost.tap(named(w[1]));
			frames(1);
			break;
		case "move":
			named(w[1]).transform.position = new Vector3(number(w[2]), number(w[3]), w.Length > 4 ? number(w[4]) : named(w[1]).transform.position.z);
			break;
		case "contact":
			EngineHost.contact(named(w[1]), named(w[2]), w.Length > 3 ? w[3] : "Enter");
			break;
		case "show":
			show(w.Length > 1 ? w[1] : null);
			break;
		case "ad":
			// The ad network: an ad ready for a placement and how its show ends, or the close of one held open.
			if(w[1] == "close") Advertisement.close();
			else Advertisement.makeReady(w[1], Enum.Parse<ShowResult>(w[2]), w.Length > 3 && w[3] == "open");
			break;
		default:
			Console.WriteLine("unknown command: " + w[0] + " (frames N, keydown K, keyup K, press K, mousedown X Y, mouseup X Y, mousemove X Y, scroll D, tap NAME, move NAME X Y [Z], contact A B [Enter|Stay|Exit], show [NAME], ad PLACEMENT Finished|Skipped|Failed [open], ad close, quit)");
			break;
		}
	}

	public static void frames(int n) {
		for(int i = 0; i < n; i++) EngineHost.frame();
	}

	// What the screen shows: the active objects of the scene (or under one object), with their
	// positions, sprites and texts.
	static void show(string under) {
		Console.WriteLine("screen: scene " + EngineHost.activeScene + ", frame " + Time.frameCount + (Time.timeScale == 0 ? " (paused)" : ""));
		var roots = under != null ? new[] { named(under) } : EngineHost.sceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy);
		foreach(GameObject root in roots) show(root.transform, 1);
	}

	static void show(Transform t, int depth) {
		if(!t.gameObject.activeSelf) return;
		string line = new string(' ', depth * 2) + t.gameObject.name + " " + t.position;
		SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
		if(sr != null && sr.enabled && sr.sprite != null) line += " sprite " + sr.sprite.name;
		UnityEngine.UI.Image image = t.GetComponent<UnityEngine.UI.Image>();
		if(image != null && image.enabled && image.sprite != null) line += " image " + image.sprite.name;
		TextComponent text = t.GetComponent<TextComponent>();
		if(text != null) line += " text \"" + text.text + "\"";
		Console.WriteLine(line);
		foreach(Transform child in t) show(child, depth + 1);
	}
}
