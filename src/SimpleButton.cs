using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// UI button on an Image. Pointer events only set flags, so presses still count while the game is
/// paused; isPressed() hands each press out once.
/// </summary>
public class SimpleButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

	public Sprite upSprite;
	public Sprite downSprite;
	public Sprite altUpSprite;
	public Sprite altDownSprite;

	bool pointerDown;
	bool pressed;
	bool clickable = true;
	bool alt;

	public void OnPointerDown(PointerEventData eventData) {
		if(!clickable)return;
		pointerDown = true;
		updateSprite();
	}

	public void OnPointerUp(PointerEventData eventData) {
		pointerDown = false;
		updateSprite();
	}

	/// <summary>
	/// A click only comes when the pointer is released over the button it went down on.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
		if(!clickable)return;
		pressed = true;
	}

	public bool isPressed() {
		bool p = pressed;
		pressed = false;
		return p;
	}

	public bool isDown() {
		return pointerDown;
	}

	public void setClickable(bool c) {
		clickable = c;
		if(!clickable)reset();
	}

	public void setActive(bool a) {
		reset();
		gameObject.SetActive(a);
	}

	/// <summary>
	/// The alt state swaps the up and down sprites for the alt ones; without refresh the look
	/// changes at the next press or reset.
	/// </summary>
	public void setAltState(bool a, bool refresh = false) {
		alt = a;
		if(refresh)updateSprite();
	}

	public void setAltSprite(Sprite up, Sprite down) {
		altUpSprite = up;
		altDownSprite = down;
		updateSprite();
	}

	/// <summary>
	/// Back to the up look, dropping a press that nobody has read yet.
	/// </summary>
	public void reset() {
		pointerDown = false;
		pressed = false;
		updateSprite();
	}

	void updateSprite() {
		Sprite s;
		if(alt){
			s = pointerDown ? altDownSprite : altUpSprite;
		}else{
			s = pointerDown ? downSprite : upSprite;
		}
		// Buttons without sprites (the level nodes) keep whatever image their owner gives them.
		if(s != null)GetComponent<Image>().sprite = s;
	}
}
