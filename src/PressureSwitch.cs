/*
 * Animates a floor switch as the character presses it, and moves the Polyhedron list of its Face
 * according to whether the switch is down. The press depth is stored as position, at 16 units per
 * sprite frame, and also raises the collider offset. Press and release are timed in physics ticks,
 * with about a 30-tick hold before the switch rises. Level-name checks switch the crusher level's
 * camera setting during this cycle.
 */
using System;
using UnityEngine;

public class PressureSwitch : MonoBehaviour {
	public Sprite[] sprites;
	private SpriteRenderer sr;
	private int pressTimer;
	private int releaseTimer = 40;
	private float position;
	private float position_last;
	private bool levelIsCrushers;
	private bool levelIsSawBlades;
	public Face face;
	
	/// <summary>
	/// Editor context-menu action that orders the sprite array by name so frames play in name
	/// order.
	/// </summary>
	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames() {
		System.Array.Sort(sprites, delegate(Sprite a, Sprite b) {
			return a.name.CompareTo(b.name);
		});
		
		Debug.Log(base.gameObject.name + ".frames have been sorted alphabetically.");
	}

	private void Start() {
		this.sr = base.GetComponentInChildren<SpriteRenderer>();
		this.levelIsCrushers = GameController.instance.level.gameObject.name == "crusher and breakable";
		this.levelIsSawBlades = GameController.instance.level.gameObject.name == "saw blades_new";
	}
	
	private void FixedUpdate() {
		if (EditorController.editorMode) {
			return;
		}
		this.solidCollider.offset = new Vector2(0.62f, -0.87f + this.position / 230f);
		if (this.pressTimer > 0) {
			this.position_last = this.position;
			this.position += 28f;
			// The depth is capped at sprites.Length*16-1, so position/16 is always a valid frame
			// index. For example, with 4 sprites the cap is 63. Three ticks of +28 give 28, 56 and
			// then 63, which shows frame 3 and plays the click once.
			this.position = Mathf.Clamp(this.position, 0f, (float)(this.sprites.Length * 16 - 1));
			if (this.position > this.position_last && this.position == this.sprites.Length * 16 - 1) {
				SoundManager.getInstance().playSound("button", 0.8f, false, 8, false);
			}
			this.position_last = this.position;
			this.sr.sprite = this.sprites[(int)this.position / 16];
			this.pressTimer++;
			// The press phase lasts 8 ticks before release starts. While the character stays on
			// the switch, OnCollisionStay2D restarts it, so the switch stays down.
			if (this.pressTimer == 9) {
				this.pressTimer = 0;
				this.releaseTimer = 1;
			}
			if (this.levelIsCrushers)
			{
				GameController.instance.level.useCameraMin = true;
			}
		} else if (this.releaseTimer > 0) {
			// The switch stays down for the first 30 release ticks, then rises by the level's
			// pressureSwitchSpeed each tick. releaseTimer starts at 40, so a fresh switch begins
			// in the rising state.
			if (this.releaseTimer > 30) {
				this.position -= GameController.instance.level.pressureSwitchSpeed;
				this.position = Mathf.Clamp(this.position, 0f, (float)(this.sprites.Length * 16 - 1));
				this.sr.sprite = this.sprites[(int)this.position / 16];
				if (this.levelIsCrushers)
				{
					GameController.instance.level.useCameraMin = false;
				}
			} else if (this.levelIsCrushers) {
				GameController.instance.level.useCameraMin = true;
			}
			this.releaseTimer++;
		}
		
		// The first Polyhedron in the list stands for the whole group. The group moves out only
		// when that one is idle and within 0.1 of its start. It comes back only when that one is
		// idle and more than 2 away.
		if (this.face.pressureSwitchList.Length == 0) {
			return;
		}
		
		if (this.isActive()) {
			if (this.face.pressureSwitchList[0].phase == Polyhedron.PHASE.NONE) {
				if (Mathf.Abs((this.face.pressureSwitchList[0].transform.localPosition - this.face.pressureSwitchList[0].startPos).magnitude) < 0.1f) {
					for (int i = 0; i < this.face.pressureSwitchList.Length; i++) {
						this.face.pressureSwitchList[i].triggerMove();
					}
				}
			}
		} else {
			if (this.face.pressureSwitchList[0].phase == Polyhedron.PHASE.NONE) {
				if (Mathf.Abs((this.face.pressureSwitchList[0].transform.localPosition - this.face.pressureSwitchList[0].startPos).magnitude) > 2f) {
					for (int i = 0; i < this.face.pressureSwitchList.Length; i++) {
						this.face.pressureSwitchList[i].continuousMoveBack(this.face.pressureSwitchList[i].startPos);
					}
				}
			}
		}
	}
	
	public void press() {
		if (!this.characterIsInFront()) {
			return;
		}
		// A press is ignored while one is in progress. Otherwise it cancels any release under way.
		if (this.pressTimer == 0) {
			this.pressTimer = 1;
			this.releaseTimer = 0;
		}
	}
	
	public bool isActive() {
		// Any depth of 1 or more counts as pressed, so the blocks react as soon as the switch
		// starts moving down.
		return this.position >= 1f;
	}
	
	private void OnCollisionEnter2D(Collision2D collision) {
		GameObject ob = collision.gameObject;
		if (ob.tag == "character") {
			this.press();
		}
	}
	
	private void OnCollisionStay2D(Collision2D collision) {
		GameObject ob = collision.gameObject;
		if (ob.tag == "character") {
			this.press();
		}
	}

	private bool characterIsInFront()
	{
		return true;
	}

	public BoxCollider2D solidCollider;
}
