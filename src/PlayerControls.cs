/*
 * Turns arrow keys and mouse or touch input into movement and jump commands for the Character
 * component on the same object. Update records input each frame: key presses go into the allInputs
 * bit flags and lastInputX/lastInputY, while a held pointer is tracked as swipes in a 640x1136
 * reference space. FixedUpdate then reads that state and calls the Character's move, slow-down or
 * editor-move methods. A tap that never crossed the swipe threshold becomes a jump when the
 * pointer is released. The first walk or jump slides the in-game buttons out, once.
 */
using UnityEngine;

public class PlayerControls : MonoBehaviour
{
	/// <summary>
	/// Values are distinct bits so that several held keys can be combined in allInputs.
	/// </summary>
	public enum DIRECTION
	{
		UP = 0x1,
		DOWN = 0x2,
		RIGHT = 0x4,
		LEFT = 0x8
	}
	
	/// <summary>
	/// Bit set of arrow keys currently held. lastInputX and lastInputY choose the winner when
	/// opposite keys are both held.
	/// </summary>
	public DIRECTION allInputs;
	public DIRECTION lastInputX;
	public DIRECTION lastInputY;
	private Vector2 touchStartPos;
	private Vector2 touchLastPos;
	/// <summary>
	/// Zero means no pointer is held. It is set to 1 on press and increased by FixedUpdate each
	/// physics tick while held.
	/// </summary>
	public int holdingTimer;
	private bool walkingLeft;
	private bool walkingRight;
	private bool swipingLeft;
	private bool swipingRight;
	private bool hasMoved;
	public bool disableControls;
	public bool disableJump;
	public bool useKeyboard;
	public bool hasDoneFirstSwipeOrJump;

	private void Update() {
		// Zeroing the hold counter means a hold cut off here does not resume walking when controls
		// come back.
		if (this.disableControls) {
			this.holdingTimer = 0;
			return;
		}
		// This returns before any key handling, so key presses and releases during this timer are
		// not recorded in allInputs.
		if (GameController.instance.level.cannonLevelActivateSwitchTimer > 0) {
			return;
		}
		if (Input.GetKeyDown(KeyCode.UpArrow)) {
			this.useKeyboard = true;
			this.allInputs |= PlayerControls.DIRECTION.UP;
			this.lastInputY = PlayerControls.DIRECTION.UP;
			if (this.useKeyboard) {
				if (!this.disableJump) {
					base.gameObject.GetComponent<Character>().jump();
				}
				this.allInputs &= ~PlayerControls.DIRECTION.RIGHT;
				this.lastInputX = PlayerControls.DIRECTION.LEFT;
				this.allInputs &= ~PlayerControls.DIRECTION.LEFT;
				this.lastInputX = PlayerControls.DIRECTION.RIGHT;
			}
		}
		if (Input.GetKeyDown(KeyCode.DownArrow)) {
			this.allInputs |= PlayerControls.DIRECTION.DOWN;
			this.lastInputY = PlayerControls.DIRECTION.DOWN;
		}
		if (Input.GetKeyDown(KeyCode.RightArrow)) {
			this.useKeyboard = true;
			this.allInputs |= PlayerControls.DIRECTION.RIGHT;
			this.lastInputX = PlayerControls.DIRECTION.RIGHT;
		}
		if (Input.GetKeyDown(KeyCode.LeftArrow)) {
			this.useKeyboard = true;
			this.allInputs |= PlayerControls.DIRECTION.LEFT;
			this.lastInputX = PlayerControls.DIRECTION.LEFT;
		}
		// Releasing one key hands the axis to the opposite direction, so if both were held the
		// still-held key takes over. If it isn't held, its bit is clear and FixedUpdate ignores
		// the axis.
		if (Input.GetKeyUp(KeyCode.UpArrow)) {
			this.allInputs &= ~PlayerControls.DIRECTION.UP;
			this.lastInputY = PlayerControls.DIRECTION.DOWN;
		}
		if (Input.GetKeyUp(KeyCode.DownArrow)) {
			this.allInputs &= ~PlayerControls.DIRECTION.DOWN;
			this.lastInputY = PlayerControls.DIRECTION.UP;
		}
		if (Input.GetKeyUp(KeyCode.RightArrow)) {
			this.allInputs &= ~PlayerControls.DIRECTION.RIGHT;
			this.lastInputX = PlayerControls.DIRECTION.LEFT;
		}
		if (Input.GetKeyUp(KeyCode.LeftArrow)) {
			this.allInputs &= ~PlayerControls.DIRECTION.LEFT;
			this.lastInputX = PlayerControls.DIRECTION.RIGHT;
		}
		// Keys have already been recorded above, so only pointer input is suppressed while the
		// character is disappearing.
		if (GameController.instance.character.disappearTimer > 0) {
			return;
		}
		if (Input.GetMouseButtonDown(0)) {
			// When the in-game buttons are shown, only presses between 155 pixels from the bottom
			// and 135 from the top count, which keeps taps on the buttons from moving or jumping
			// the character.
			if (!GameController.instance.ingameButtons.isIn() || (Input.mousePosition.y < Screen.height - 135 && Input.mousePosition.y > 155)) {
				this.useKeyboard = false;
				this.holdingTimer = 1;
				this.touchStartPos = this.getMouseScreen();
			}
		}
		if (Input.GetMouseButtonUp(0)) {
			if (!GameController.instance.ingameButtons.isIn() || (Input.mousePosition.y < Screen.height - 135 && Input.mousePosition.y > 155)) {
				this.holdingTimer = 0;
				this.walkingRight = false;
				this.walkingLeft = false;
				this.swipingLeft = false;
				this.swipingRight = false;
				// hasMoved stays false only if no swipe passed the 30-unit threshold during the
				// hold, so the release counts as a tap.
				if (!this.hasMoved && !this.disableJump) {
					base.gameObject.GetComponent<Character>().jump();
				}
				this.hasMoved = false;
			}
		}
		if (this.holdingTimer > 0) {
			// A horizontal change of more than 1 reference unit since the last frame marks the
			// current direction. On a reversal, the swipe origin moves to the turning point, so
			// the new direction is measured from there.
			if (this.getMouseScreen().x - this.touchLastPos.x > 1f) {
				if (this.swipingLeft) {
					this.touchStartPos = this.getMouseScreen();
				}
				this.swipingRight = true;
				this.swipingLeft = false;
			} else if (this.getMouseScreen().x - this.touchLastPos.x < -1f) {
				if (this.swipingRight) {
					this.touchStartPos = this.getMouseScreen();
				}
				this.swipingLeft = true;
				this.swipingRight = false;
			}
			this.touchLastPos = this.getMouseScreen();
			Vector2 swipe = this.touchLastPos - this.touchStartPos;
			float swipeLength = swipe.magnitude;
			// An almost stationary pointer keeps dragging the origin along, so slow drift never
			// adds up to a swipe.
			if (swipeLength < 1f) {
				this.touchStartPos = this.getMouseScreen();
			}
			// Only a mostly horizontal swipe picks a walking direction. A vertical one still sets
			// hasMoved, which cancels the tap-jump on release. The origin then resets, so every
			// further 30 units count again.
			if (swipeLength > 30f) {
				if (Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y)) {
					if (swipe.x > 0f) {
						this.walkingRight = true;
						this.walkingLeft = false;
					}
					if (swipe.x < 0f) {
						this.walkingLeft = true;
						this.walkingRight = false;
					}
					this.hasMoved = true;
				} else {
					this.hasMoved = true;
				}
				this.touchStartPos = this.getMouseScreen();
			}
		}
	}
	
	private void FixedUpdate()
	{
		// In editor mode, held keys drive editor movement on both axes, and touch and normal
		// walking are skipped.
		if (EditorController.editorMode) {
			if ((this.allInputs & PlayerControls.DIRECTION.UP) != 0 || (this.allInputs & PlayerControls.DIRECTION.DOWN) != 0) {
				if (this.lastInputY == PlayerControls.DIRECTION.UP) {
					base.gameObject.GetComponent<Character>().moveUpForEditor();
				}
				if (this.lastInputY == PlayerControls.DIRECTION.DOWN) {
					base.gameObject.GetComponent<Character>().moveDownForEditor();
				}
			}
			if ((this.allInputs & PlayerControls.DIRECTION.RIGHT) != 0 || (this.allInputs & PlayerControls.DIRECTION.LEFT) != 0) {
				if (this.lastInputX == PlayerControls.DIRECTION.RIGHT) {
					base.gameObject.GetComponent<Character>().moveRightForEditor();
				}
				if (this.lastInputX == PlayerControls.DIRECTION.LEFT) {
					base.gameObject.GetComponent<Character>().moveLeftForEditor();
				}
			}
		} else if (!this.useKeyboard) {
			if (this.holdingTimer > 0) {
				if (this.walkingRight) {
					base.gameObject.GetComponent<Character>().moveRight();
				} else if (this.walkingLeft) {
					base.gameObject.GetComponent<Character>().moveLeft();
				}
				this.holdingTimer += 1;
			} else {
				base.gameObject.GetComponent<Character>().slowDownSideway();
			}
		} else if ((this.allInputs & PlayerControls.DIRECTION.RIGHT) != 0 || (this.allInputs & PlayerControls.DIRECTION.LEFT) != 0) {
			if (this.lastInputX == PlayerControls.DIRECTION.RIGHT) {
				this.walkingRight = true;
				this.walkingLeft = false;
				base.gameObject.GetComponent<Character>().moveRight();
			}
			if (this.lastInputX == PlayerControls.DIRECTION.LEFT) {
				this.walkingLeft = true;
				this.walkingRight = false;
				base.gameObject.GetComponent<Character>().moveLeft();
			}
		} else {
			this.walkingRight = false;
			this.walkingLeft = false;
			base.gameObject.GetComponent<Character>().slowDownSideway();
		}
		if (!this.hasDoneFirstSwipeOrJump) {
			if (this.walkingLeft || this.walkingRight || base.gameObject.GetComponent<Character>().jumpTimer > 0) {
				this.hasDoneFirstSwipeOrJump = true;
				GameController.instance.ingameButtons.slideOut();
			}
		}
	}
	
	/// <summary>
	/// Scales pixel coordinates to a 640x1136 reference, so swipe thresholds behave the same at any
	/// resolution. For example, x=640 on a 1280-pixel-wide screen becomes 320.
	/// </summary>
	private Vector2 getMouseScreen()
	{
		Vector2 result = Input.mousePosition;
		result.x *= 640f / (float)Screen.width;
		result.y *= 1136f / (float)Screen.height;
		return result;
	}
	
	public bool isWalking()
	{
		return this.walkingLeft || this.walkingRight;
	}
}
