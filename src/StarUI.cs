using UnityEngine;

/// <summary>
/// The star in the HUD corner. Hidden until the level's star is collected; it then flies from the
/// collected star's spot on screen to its corner and stays there.
/// </summary>
public class StarUI : MonoBehaviour {

	Vector3 cornerPosition;
	bool travelling;

	void Awake () {
		// The corner is where the scene placed the star.
		cornerPosition = transform.localPosition;
	}

	// Update is called once per frame
	void Update () {
		if(travelling)
		{
			// Closes a sixth of the gap each frame and snaps inside 1 unit.
			transform.localPosition += (cornerPosition - transform.localPosition) / 6;
			if((cornerPosition - transform.localPosition).sqrMagnitude < 1)
			{
				transform.localPosition = cornerPosition;
				travelling = false;
				SoundManager.getInstance().playSound("star popup land", 0.7f, false);
			}
		}
	}

	public void travelToCorner(Vector3 worldPos) {
		gameObject.SetActive(true);

		// The canvas is 640 wide and 640*RATIO high around its centre, so the screen point is
		// turned into that space before it goes to world space through the canvas.
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos);
		float RATIO = 1.0f * Screen.height / Screen.width;
		Vector3 canvasPos = new Vector3((screenPos.x / Screen.width - 0.5f) * 640, (screenPos.y / Screen.height - 0.5f) * 640 * RATIO, 0);
		Vector3 startPos = GameController.instance.canvas.transform.TransformPoint(canvasPos);

		transform.localPosition = transform.parent.InverseTransformPoint(startPos);
		travelling = true;
	}
}
