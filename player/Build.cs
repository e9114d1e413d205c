// Small helpers the scene builders share: plain named placeholders for the art and sound that
// Unity's scenes and prefabs would hold, and objects made under a parent.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Build {

	public static Sprite sprite(string name) { return Sprite.Create(name, 16, 16); }

	public static Sprite[] sprites(string name, int count) {
		return Enumerable.Range(0, count).Select(i => sprite(name + " " + i)).ToArray();
	}

	public static AudioClip clip(string name) { return new AudioClip(name); }

	// A child object under parent (or a root object when parent is null).
	public static GameObject child(Transform parent, string name) {
		GameObject go = new GameObject(name);
		if(parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static T child<T>(Transform parent, string name) where T : Component {
		return child(parent, name).AddComponent<T>();
	}

	// A UI object with an Image, as the canvas' children are.
	public static Image image(Transform parent, string name) {
		Image image = child<Image>(parent, name);
		image.sprite = sprite(name);
		return image;
	}
}
