// Starts the player as the program does, on a fresh progress file, and keeps what it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame {
	public static List<string> printed = new List<string>();

	// The repository root, where Assets/Resources lives.
	static string root() {
		string dir = AppContext.BaseDirectory;
		while(!Directory.Exists(Path.Combine(dir, "Assets"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	// The game's static fields as a new process has them, read before any test ran.
	static Dictionary<FieldInfo, object> initialStatics;

	// Each start is a new run of the program: the game's statics go back to their first values
	// (a collection to a new empty one).
	static void resetStatics() {
		if(initialStatics == null) {
			initialStatics = typeof(GameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
		}
		foreach(KeyValuePair<FieldInfo, object> field in initialStatics) {
			object value = field.Value;
			if(value is System.Collections.ICollection && !(value is Array)) value = Activator.CreateInstance(value.GetType());
			field.Key.SetValue(null, value);
		}
	}

	public static void start(bool keepProgress = false) {
		resetStatics();
		Directory.SetCurrentDirectory(root());
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Environment.ProcessId + ".txt");
		if(!keepProgress && File.Exists(PlayerPrefs.path)) File.Delete(PlayerPrefs.path);
		printed.Clear();
		// The ads and the store answer as on the player unless a test's own call changes them.
		UnityEngine.Advertisements.Advertisement.reset();
		PlatformServices.Store.setPaidForTest(false);
		EngineHost.output = printed.Add;
		Player.start();
	}

	public static void run(params string[] commands) {
		foreach(string c in commands) Player.run(c);
	}

	public static bool saw(string line) { return printed.Contains(line); }
	public static bool sawStart(string prefix) { return printed.Any(l => l.StartsWith(prefix)); }

	// The character moved to a point of a face, in the face's units, then frames run; past an edge
	// the character goes over to the face beyond.
	public static void moveOnFace(Face f, float x, float y, int frames = 2) {
		Vector3 p = f.face2d.transform.TransformPoint(new Vector3(x, y, 0));
		run(FormattableString.Invariant($"move character {p.x} {p.y}"), "frames " + frames);
	}
}
