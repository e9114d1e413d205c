/*
 * Positions a UI element on Awake in a 640-wide reference space centred on the screen; a negative
 * margin counts as unset.
 */
using UnityEngine;

public class UIElementPositionning : MonoBehaviour {

	public float left = -1;
	public float right = -1;
	public float top = -1;
	public float bottom = -1;
	
	
	void Awake() {
		doPosition();
	}
	
	public void doPosition() {
		
		float ratio = (float)Screen.height / (float)Screen.width;
		float screenHeightRef = 640 * ratio;
		
		float x = 0.0f;
		if(left >= 0.0f) {
			// Left takes priority over right, and top over bottom; each margin unit is 3 reference
			// units, so left 10 gives x = -320 + 30 = -290.
			x = -320 + (left * 3);
		}
		else if(right >= 0.0f) {
			x = (320 - (right * 3));
		}
		
		float y = 0.0f;
		if(top >= 0.0f) {
			y = (screenHeightRef / 2) - (top * 3);
		}
		else if(bottom >= 0.0f) {
			y = (-screenHeightRef / 2) + (bottom * 3);
		}
		
		GetComponent<RectTransform>().localPosition = new Vector3(x,y);
	}
	
}
