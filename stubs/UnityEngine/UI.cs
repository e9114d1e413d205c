// Stand-in for the engine's UI (Canvas, UnityEngine.UI's Graphic and Image), the pointer events
// that the EventSystem sends (the host reports them) and WWW, which fails: there is no network.
// RectTransform is with Transform in Core.cs.
namespace UnityEngine
{
	public class Canvas : Behaviour {
	}

	// A download that has already failed: error says why, texture is null.
	public class WWW {
		public string url { get; private set; }
		public string error { get; private set; }
		public Texture2D texture { get { return null; } }
		public bool isDone { get { return true; } }

		public WWW(string url) {
			this.url = url;
			error = "Cannot connect to destination host: no network";
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour {
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class Image : Graphic {
		public Sprite sprite { get; set; }

		// Sizes the object's RectTransform to the sprite's size in pixels.
		public void SetNativeSize() {
			if (sprite == null) {
				return;
			}
			RectTransform rt = GetComponent<RectTransform>();
			if (rt != null) {
				Rect r = rt.rect;
				r.width = sprite.rect.width;
				r.height = sprite.rect.height;
				rt.rect = r;
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData {
		public Vector2 position { get; set; }

		public PointerEventData() {
		}
	}

	public interface IPointerClickHandler {
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler {
		void OnPointerUp(PointerEventData eventData);
	}
}
