/*
 * Plays a sprite-frame animation on a SpriteRenderer or UI Image each physics tick while moving
 * the object along a direction with changing speed. It hides the object after the last frame or
 * once its lifetime ends. reset() sets the starting speed and registers any MovingObject with the
 * level; hiding the object removes that MovingObject from the level and clears its clones.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedParticle : MonoBehaviour {

	public Sprite[] sprites;
	public bool destroyOnEnd;
	public bool billboard;
	public int lifetime;
	public int shrinkStartTime;
	public Vector3 direction;
	public float velocity;
	public float acceleration;
	private float currentVelocity;
	public Vector3 simulatedGravity;
	public int fpsFactor = 1;
	private SpriteRenderer sr;
	private Image image;
	private int timer;

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames() {
		System.Array.Sort(sprites,
			delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name); 
		});
		Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
	}

	void Start () {
		if (GetComponent<SpriteRenderer>() != null) {
			sr = GetComponent<SpriteRenderer>();
		}
		if (GetComponent<Image>() != null) {
			image = GetComponent<Image>();
		}

	}

	public void reset () {
		timer = 0;
		// Speed is divided by the level's AR_SCALE so movement matches that scale.
		currentVelocity = velocity/GameController.instance.level.AR_SCALE;
		if (sr != null && sprites.Length > 0) {
			sr.sprite = sprites[0];
		}
		if (image != null) {
			image.sprite = sprites[0];
		}
		if (gameObject.GetComponent<MovingObject>() != null && !GameController.instance.level.movingObjects.Contains(gameObject.GetComponent<MovingObject>())) {
			GameController.instance.level.movingObjects.Add(gameObject.GetComponent<MovingObject>());
		}
	}

	void FixedUpdate () {
		// Each frame is held for fpsFactor ticks, and the object hides once every frame has been
		// shown: e.g. with 5 sprites and fpsFactor 2, it hides at timer 10.
		if (destroyOnEnd && timer/fpsFactor == sprites.Length) {
			gameObject.SetActive(false);
			if (gameObject.GetComponent<MovingObject>() != null) {
				gameObject.GetComponent<MovingObject>().removeAllClones();
				GameController.instance.level.movingObjects.Remove(gameObject.GetComponent<MovingObject>());
			}
			return;
		}
		if (lifetime > 0) {
			if (shrinkStartTime > 0 && timer >= shrinkStartTime) {
				// Shrinks by 12% each tick from shrinkStartTime on.
				gameObject.transform.localScale *= 0.88f;
			}
			if (timer >= lifetime) {
				gameObject.SetActive(false);
				if (gameObject.GetComponent<MovingObject>() != null) {
					gameObject.GetComponent<MovingObject>().removeAllClones();
					GameController.instance.level.movingObjects.Remove(gameObject.GetComponent<MovingObject>());
				}
				return;
			}
		}
		if (direction != Vector3.zero) {
			// simulatedGravity is a fixed per-tick offset, not accumulated, and is only applied
			// while direction is non-zero.
			transform.position += direction*currentVelocity+simulatedGravity;
		}
		if (sprites != null && sprites.Length > 0) {
			if (sr != null) {
				sr.sprite = sprites[(timer/fpsFactor)%sprites.Length];
			}
			if (image != null) {
				image.sprite = sprites[(timer/fpsFactor)%sprites.Length];
			}
			// Speed changes only when sprites exist and never drops below zero, so a negative
			// acceleration brings the object to a stop.
			currentVelocity += acceleration;
			if (currentVelocity < 0f) {
				currentVelocity = 0f;
			}
		}
		timer++;
		if (billboard) {
			transform.rotation = Camera.main.transform.rotation;
		}
	}
}
