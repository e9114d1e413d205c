// Stand-in for the engine's renderer: sprites, textures, materials, meshes, renderers, lights and
// cameras. Nothing is drawn: they are plain objects with a name. The camera's world-to-screen
// mapping is real, on a Screen.width x Screen.height screen.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum LightProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
	public enum TextureFormat { RGB24, RGBA32 }

	public enum RenderTextureFormat { Default, ARGB32 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object {
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture {
		public TextureFormat format { get; private set; }

		public Texture2D(string name, TextureFormat format = TextureFormat.RGBA32) {
			this.name = name;
			this.format = format;
		}
	}

	public class RenderTexture : Texture {
		public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;

		public RenderTexture(int width, int height, int depth) {
			name = "";
		}
	}

	// A sprite with no pixels: its name, its size in pixels (rect) and a texture of the same name.
	// The placeholders are at the game's tile scale: 16 pixels to a tile of 1.25 units.
	public class Sprite : Object {
		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }
		public float pixelsPerUnit { get { return 12.8f; } }

		private Sprite() {
		}

		public static Sprite Create(string name, float width, float height, TextureFormat format = TextureFormat.RGBA32) {
			Sprite sprite = new Sprite();
			sprite.name = name;
			sprite.rect = new Rect(0, 0, width, height);
			sprite.texture = new Texture2D(name, format);
			return sprite;
		}
	}

	public class Material : Object {
		public Texture mainTexture { get; set; }
		private Dictionary<string, float> floats = new Dictionary<string, float>();
		// The renderer whose own copy this is (see Renderer.material), null for a shared one.
		internal Renderer owner;

		public Material(string name) {
			this.name = name;
		}

		public Material(Material source) {
			name = source.name;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string name, float value) {
			floats[name] = value;
		}

		public float GetFloat(string name) {
			float value;
			return floats.TryGetValue(name, out value) ? value : 0f;
		}
	}

	public class Mesh : Object {
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];

		public Mesh() {
			name = "";
		}

		// Like the engine, both arrays are copied in and out.
		public Vector3[] vertices {
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv {
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component {
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public int sortingOrder { get; set; }
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

		// Reading material gives this renderer its own copy of the shared material (once), so
		// changing it leaves other renderers alone. Assigning it sets the material used.
		public Material material {
			get {
				Material shared = sharedMaterial;
				if (shared != null && shared.owner != this) {
					Material copy = new Material(shared);
					copy.name = shared.name + " (Instance)";
					copy.owner = this;
					sharedMaterial = copy;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class MeshRenderer : Renderer {
	}

	public class Light : Behaviour {
	}

	public class Camera : Behaviour {
		public Color backgroundColor { get; set; }
		public int cullingMask { get; set; } = -1;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera in the scene tagged "MainCamera", or null.
		public static Camera main {
			get {
				foreach (Camera camera in EngineHost.findInScene<Camera>()) {
					if (camera.enabled && camera.gameObject.tag == "MainCamera") {
						return camera;
					}
				}
				return null;
			}
		}

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		private float halfHeight() {
			return orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5 * System.Math.PI / 180.0);
		}

		private float aspect() {
			return (float)Screen.width / (float)Screen.height;
		}

		// Pixels from the bottom left; z is the distance in front of the camera along its forward.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Transform t = transform;
			Vector3 d = position - t.position;
			float x = Vector3.Dot(d, t.right);
			float y = Vector3.Dot(d, t.up);
			float z = Vector3.Dot(d, t.forward);
			float h = halfHeight();
			if (!orthographic) {
				h *= z;
			}
			float w = h * aspect();
			return new Vector3((1f + x / w) * Screen.width * 0.5f, (1f + y / h) * Screen.height * 0.5f, z);
		}

		// The ray starts on the near plane and goes through the pixel (position.z is ignored).
		public Ray ScreenPointToRay(Vector3 position) {
			Transform t = transform;
			float nx = position.x / (Screen.width * 0.5f) - 1f;
			float ny = position.y / (Screen.height * 0.5f) - 1f;
			float h = halfHeight();
			float w = h * aspect();
			if (orthographic) {
				Vector3 origin = t.position + t.right * (nx * w) + t.up * (ny * h) + t.forward * nearClipPlane;
				return new Ray(origin, t.forward);
			}
			Vector3 direction = t.right * (nx * w) + t.up * (ny * h) + t.forward;
			return new Ray(t.position + direction * nearClipPlane, direction);
		}
	}
}
