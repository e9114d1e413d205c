/*
 * A pressable switch on a face of a polyhedron. press runs a level-specific effect, chosen by
 * flags that Awake sets from the level's object name. It then calls deactivate, which lowers the
 * button and starts a press animation that FixedUpdate plays out. Other code can raise the button
 * again with activate; on the cannon level, each press raises the button on another named cube.
 */
using UnityEngine;
using System.Collections.Generic;

public class Button : MonoBehaviour {

	public Sprite position1Srite;
	public Sprite position2Srite;
	public Sprite[] sprites;

	SpriteRenderer sr;

	public bool position1 = true;

	public int indexInLevel;
	/// <summary>
	/// Shared counter that every instance's Awake increments.
	/// </summary>
	public static int totalInLevel;

	public Face face;
	public int pressTimer;

	SlidePuzzleLevel slidePuzzleLevel;

	bool levelIsCannon;
	bool levelIsDropTower;
	bool levelIsCrushers;
	bool levelIsARBox;

	void Awake() {
		sr = GetComponentInChildren<SpriteRenderer>();

		totalInLevel++;
		// 1-based order in which this button woke.
		indexInLevel = totalInLevel;

		// Null unless the level carries a SlidePuzzleLevel, which turns presses into slide moves.
		slidePuzzleLevel = GameController.instance.level.gameObject.GetComponent<SlidePuzzleLevel>();

		levelIsCannon = GameController.instance.level.gameObject.name == "cannon_new";
		levelIsDropTower = GameController.instance.level.gameObject.name == "tube2";
		levelIsCrushers = GameController.instance.level.gameObject.name == "crusher and breakable";
		levelIsARBox = GameController.instance.level.gameObject.name == "AR_box_2";
	}

	Polyhedron polyhedronButtonIsOn;
	bool hasInit;
	void FixedUpdate() {

		// Lookups that run once, on the first fixed step.
		if (!hasInit) {
			polyhedronButtonIsOn = face.transform.parent.gameObject.GetComponent<Polyhedron>();
			hasInit = true;

			// Starts the cannon level with the button on cube 17 lowered.
			if (levelIsCannon) {
				Polyhedron buttonCube = GameController.instance.level.getPolyhedron("small cube (17)");
				Face cubeFace = buttonCube.getFace("front");
				Button bt = cubeFace.button;
				bt.deactivate();
			}





		}

		if (pressTimer > 0) {

			// Each sprite shows for three steps; with four sprites, pressTimer returns to 0 when
			// it reaches 12.
			sr.sprite = sprites[pressTimer / 3];

			pressTimer++;
			if (pressTimer / 3 >= sprites.Length) {
				pressTimer = 0;
			}

		}
	}

	public void press() {

		if (EditorController.editorMode) {
			return;
		}

		// A lowered button ignores presses until activate raises it.
		if (!position1) {
			return;
		}

		if(slidePuzzleLevel != null) {
			// The puzzle can refuse the press, in which case nothing happens, not even the sound.
			if(!slidePuzzleLevel.buttonCanPushCube(this)) {
				return;
			}

			Polyhedron triggeredPolyhedron = face.transform.parent.gameObject.GetComponent<Polyhedron>();
			Vector3 dir = face.transform.forward;

			List<Polyhedron> others = SlidePuzzleLevel.findOthersOnSameLine(triggeredPolyhedron, dir);
			for(int i = 0; i < others.Count; i++) {
				others[i].triggerMove(dir * 10);
			}
			slidePuzzleLevel.moveTimer = 1;
		}

		if (levelIsCannon) {

			Polyhedron cubeIHit = face.transform.parent.gameObject.GetComponent<Polyhedron>();

			Vector3 dir = face.transform.right;

			// On the cube tagged "test", a press pushes along -right and raises cube 16's button;
			// on any other cube it pushes along +right and raises cube 17's.
			if (cubeIHit.tag == "test") {

				dir = -face.transform.right;

				Polyhedron buttonCube = GameController.instance.level.getPolyhedron("small cube (16)");
				Face cubeFace = buttonCube.getFace("front");
				Button bt = cubeFace.button;
				bt.activate();
			} else {
				dir = face.transform.right;

				Polyhedron buttonCube = GameController.instance.level.getPolyhedron("small cube (17)");
				Face cubeFace = buttonCube.getFace("front");
				Button bt = cubeFace.button;
				bt.activate();
			}

			List<Polyhedron> polyhedrons = new List<Polyhedron>();

		 	polyhedrons.Add(GameController.instance.level.getPolyhedron("small cube (9)"));
			polyhedrons.Add(GameController.instance.level.getPolyhedron("small cube (16)"));
			polyhedrons.Add(GameController.instance.level.getPolyhedron("small cube (17)"));


			// Moves cubes 9, 16 and 17 together by 15 units.
			for (int i = 0; i < polyhedrons.Count; i++) {

			


				polyhedrons[i].triggerMove(dir* 15);
			}

		}

		if (levelIsDropTower) {

			// The first press moves row 1 by 5 on x; every later press moves row 2.
			if (!GameController.instance.level.GetComponent<DropTowerLevel>().blockingCube1HasMoved) {
				for (int i = 0; i < GameController.instance.level.GetComponent<DropTowerLevel>().blockingCubeRow1.Length; i++) {
					GameController.instance.level.GetComponent<DropTowerLevel>().blockingCubeRow1[i].triggerMove(new Vector3(5, 0, 0));
				}

				GameController.instance.level.GetComponent<DropTowerLevel>().blockingCube1HasMoved = true;
			} else {
				for (int i = 0; i < GameController.instance.level.GetComponent<DropTowerLevel>().blockingCubeRow2.Length; i++) {
					GameController.instance.level.GetComponent<DropTowerLevel>().blockingCubeRow2[i].triggerMove(new Vector3(5, 0, 0));
				}

				GameController.instance.level.GetComponent<DropTowerLevel>().blockingCube2HasMoved = true;
			}
		}

		if (levelIsCrushers) {

			// Only an idle polyhedron named "cube" is pushed, 10 units by face name; for example,
			// a press on "left" moves it +10 on x.
			if (polyhedronButtonIsOn.gameObject.name == "cube" && polyhedronButtonIsOn.GetComponent<Polyhedron>().phase == Polyhedron.PHASE.NONE) {

				if(this.face.gameObject.name == "left") {
					polyhedronButtonIsOn.triggerMove(new Vector3(10, 0, 0));
				}

				if(this.face.gameObject.name == "right") {
					polyhedronButtonIsOn.triggerMove(new Vector3(-10, 0, 0));
				}

				if(this.face.gameObject.name == "back") {
					polyhedronButtonIsOn.triggerMove(new Vector3(0, 0, -10));
				}

				if(this.face.gameObject.name == "front") {
					polyhedronButtonIsOn.triggerMove(new Vector3(0, 0, 10));
				}
			}
		}

		if (levelIsARBox) {
			GameController.instance.level.gameObject.GetComponent<AR_BoxLevel>().openLid();
		}



		SoundManager.getInstance().playSound("button", 0.8f, false, 8);

		// Lowers the button so it cannot be pressed again until activate.
		deactivate();


	}

	public void activate() {
		position1 = true;
		sr.sprite = position1Srite;

		// Re-enables the collider that deactivate turned off.
		gameObject.GetComponent<BoxCollider2D>().enabled = true;
	}

	public void deactivate() {

		// Starts the press animation only when the button was up and not already animating.
		if (position1 && pressTimer == 0) {
			pressTimer = 1;
		}

		position1 = false;

		gameObject.GetComponent<BoxCollider2D>().enabled = false;
	}
}
