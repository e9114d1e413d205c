/*
 * A block that cracks through sprite stages when the player character strikes it while jumping,
 * and breaks after enough hits. hit checks the hit, pushes the character back, and either forwards
 * the hit to mainBlock or raises damage. updateState then swaps the sprite or breaks the block,
 * spawning particles through createParticles. FixedUpdate moves those particles, plays a short
 * shake after each hit, and hides the block a while after it breaks. Blocks with a star also lock
 * the character's jump for part of the shake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BreakableBlock : MonoBehaviour {

	public Sprite[] sprites;
	public Face face;
	/// <summary>
	/// When set, hits on this block are passed on to this block, which keeps the damage.
	/// </summary>
	public BreakableBlock mainBlock;
	/// <summary>
	/// Hidden as soon as this block breaks, and again when its removal delay ends.
	/// </summary>
	public BreakableBlock outsideBlock;
	public int xT;
	public int yT;
	/// <summary>
	/// A star makes hits throw three dust particles and lock jumping during the shake, and it
	/// lights the star's glow on break.
	/// </summary>
	public Star star;

	SpriteRenderer sr;
	/// <summary>
	/// Hit count: values 0 to 3 pick a sprite, and anything higher means broken.
	/// </summary>
	int damage;
	/// <summary>
	/// 0 when idle; otherwise counts the shake's fixed steps from 1 up to 20.
	/// </summary>
	int shakeTimer;
	/// <summary>
	/// Set to 1 on break; at 50 the block is deactivated.
	/// </summary>
	public int brokenTimer;
	Vector2 startPos;
	Vector2 shakeDirection;
	List<GameObject> particles = new List<GameObject>();

	public bool greenParticles;


	void Start() {
		sr = GetComponentInChildren<SpriteRenderer>();
		// Rest position that the shake offsets from and returns to.
		startPos = transform.localPosition;
	}

	void FixedUpdate() {

		if (particles.Count > 0) {

			// Walks backwards so that RemoveAt does not skip the next particle.
			for (int i = particles.Count - 1; i >= 0; i--) {

				// Eases velocity a 25th of the way toward targetVelocity each step. For example, a
				// particle launched at -0.2 along the shake direction with a target of +0.2 gains
				// 0.016 on the first step, so it slows down and then drifts back.
				particles[i].GetComponent<MovingObject>().velocity += (particles[i].GetComponent<MovingObject>().targetVelocity - particles[i].GetComponent<MovingObject>().velocity) / 25f;
				particles[i].transform.localPosition += particles[i].GetComponent<MovingObject>().velocity;

				// A particle deactivated elsewhere stops being moved here.
				if (!particles[i].activeInHierarchy) {
					particles.RemoveAt(i);
				}
			}
		}


		if (shakeTimer > 0) {

			float shakeInt = 30 - shakeTimer;
			shakeInt /= 36f;
			shakeInt = 30f / 180f;

			if (star == null) {
				// Plain blocks swing to either side of the rest position along shakeDirection,
				// with an amplitude of 30/180, about 0.17.
				transform.localPosition = startPos + shakeDirection * Mathf.Cos(shakeTimer * 0.8f) * shakeInt;
			} else {
				// Star blocks only move against shakeDirection: (cos+1)/2 stays between 0 and 1,
				// so the offset ranges from 0 to 0.2.
				float amp = Mathf.Cos(shakeTimer);
				amp++;
				amp /= 2;
				transform.localPosition = startPos - shakeDirection * amp * shakeInt*1.2f;
			}

			shakeTimer++;
			// Gives jumping back partway through the shake, before the shake ends at 20.
			if (shakeTimer == 14 && star != null) {
				GameController.instance.character.gameObject.GetComponent<PlayerControls>().disableJump = false;
			}
			if (shakeTimer == 20) {
				transform.localPosition = startPos;
				shakeTimer = 0;
			}
		}

		if (brokenTimer > 0) {
			// About 49 fixed steps after the break, hides this block and its outside block.
			if (brokenTimer == 50) {
				removeBlock();
				if (outsideBlock != null) {
					outsideBlock.removeBlock();
				}
			}
			brokenTimer++;
		}
	}

	/// <summary>
	/// indirectlyFromOutside skips the position check for hits forwarded from another block.
	/// destroyedByCrushBlock skips the jump and position checks and breaks the block outright.
	/// </summary>
	public void hit(bool indirectlyFromOutside=false, bool destroyedByCrushBlock=false) {

		if (EditorController.editorMode) {
			return;
		}

		// Ignores repeat hits during the first four steps of a shake.
		if (shakeTimer > 0 && shakeTimer < 5) {
			return;
		}

		// Unless crushed, the block only counts a hit while the character is jumping now or was
		// jumping in the previous step.
		if (!destroyedByCrushBlock && GameController.instance.character.jumpTimer == 0 && GameController.instance.character.jumpTimer_last == 0) {
			return;
		}

		// The block's position in the character's own frame, so "above" follows the character's
		// current orientation.
		Vector3 inPos = GameController.instance.character.transform.InverseTransformPoint(transform.position);

		if (!indirectlyFromOutside && !destroyedByCrushBlock) {

			// A direct hit needs the block within 1.225 units sideways and not below the character
			// in that frame.
			if (Mathf.Abs(inPos.x) > 1.225f || inPos.y < 0) {
				return;
			}
		}

		if (!destroyedByCrushBlock) {
			Vector3 vel = GameController.instance.character.body.velocity;
			vel = GameController.instance.character.transform.InverseTransformVector(vel);

			// Sets the character's velocity to 2 units toward its own feet, bouncing it off the
			// block.
			vel = GameController.instance.character.transform.localToWorldMatrix.MultiplyVector(
				new Vector3(0, -2, 0)
			);

			GameController.instance.character.body.velocity = vel;

			// Only the block that takes the damage resets jumpTimer.
			if (mainBlock == null) {
				GameController.instance.character.jumpTimer = 0;
			}
		}
	
		if (mainBlock != null) {
			mainBlock.hit(true, destroyedByCrushBlock);
		} else {
			damage++;
			if (destroyedByCrushBlock) {
				// 100 is past every sprite stage, so updateState breaks the block at once.
				damage = 100;
			}
			// Set before updateState, whose particles fly along this hit's shake direction.
			Vector2 dir = face.face2d.transform.InverseTransformVector(Physics2D.gravity);

			shakeDirection = dir.normalized;
			updateState();

			// Starts the shake, which also blocks further hits until shakeTimer reaches 5.
			shakeTimer = 1;

			if (star != null) {
				GameController.instance.character.gameObject.GetComponent<PlayerControls>().disableJump = true;
			}
		}


	}

	void updateState() {

		// Hits 1 to 3 show sprites[1] to sprites[3]; the fourth hit breaks the block.
		if (damage <= 3) {
			sr.sprite = sprites[damage];

			createParticles();

		} else {
			createParticles(true);

			// The block is hidden and has no collision now, but its object stays active until
			// brokenTimer reaches 50.
			sr.enabled = false;
			gameObject.GetComponent<BoxCollider2D>().enabled = false;
			brokenTimer = 1;
			GameObject part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().genericImpactParticles, 0, transform.localPosition, transform.parent);

			if (part != null) {
				part.GetComponent<AnimatedParticle>().reset();
			}

			if (outsideBlock != null) {
				outsideBlock.removeBlock();
			}

			if (star != null) {
				star.gameObject.GetComponent<Collectible>().glowSr.enabled = true;
			}

			// Counts breaks across the level; when every listed breakable is broken on the level
			// named "gravity switch", the achievement is reported.
			GameController.instance.level.totalBreakableBlocksBroken++;
			if (GameController.instance.level.totalBreakableBlocksBroken == GameController.instance.level.breakableBlocks.Count) {
				if (GameController.instance.level.gameObject.name == "gravity switch") {

					Achievements.report(Achievements.ACHIEVEMENTS.break_all_breakables);

				}
			}

		}
	}

	/// <summary>
	/// Spawns particles at random offsets within 0.6 of the block. They fly out opposite
	/// shakeDirection, then drift back along it. Each is registered so FixedUpdate moves it: debris
	/// on a break, dust on a hit.
	/// </summary>
	void createParticles(bool debris=false) {

		if (debris) {

			for (int i = 0; i < 5; i++) {

				GameObject part=null;
				if (greenParticles) {
					part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().breakableGreenDebrisParticles, UnityEngine.Random.Range(0, 3), transform.localPosition + 
					                                                 new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.6f, 0.6f), 0), transform.parent);
				} else {
					// The loop index picks the variant, so the five pieces use variants 0 to 4.
					part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().breakableDebrisParticles, i, transform.localPosition + 
					                                                 new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.6f, 0.6f), 0), transform.parent);
				}
				if (part != null) {
					part.GetComponent<MovingObject>().velocity = -shakeDirection * 0.2f + new Vector2(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
					part.GetComponent<MovingObject>().targetVelocity = (shakeDirection*0.2f);

					part.GetComponent<AnimatedParticle>().reset();
					part.transform.localScale = new Vector3(1, 1, 1);
					part.GetComponent<MovingObject>().currentFace = face;

					particles.Add(part);
				}
			}

			SoundManager.getInstance().playSound("breakable destroy", 0.4f, false, 8);
		} else {

			// Star blocks throw three dust particles per hit instead of one.
			int numberOfDustTiles = 1;
			if (star != null) {
				numberOfDustTiles = 3;
			}

			for (int i = 0; i < numberOfDustTiles; i++) {

				GameObject part=null;
				if (greenParticles) {
					part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().breakableGreenDustParticles, UnityEngine.Random.Range(0, 3), transform.localPosition + 
					                                                 new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.6f, 0.6f), 0), transform.parent);
				} else {
					part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().breakableDustParticles, UnityEngine.Random.Range(0, 8), transform.localPosition + 
					                                                 new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.6f, 0.6f), 0), transform.parent);
				}
				if (part != null) {
					part.GetComponent<MovingObject>().velocity = -shakeDirection * 0.2f + new Vector2(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
					part.GetComponent<MovingObject>().targetVelocity = (shakeDirection*0.2f);

					part.GetComponent<AnimatedParticle>().reset();
					part.transform.localScale = new Vector3(1, 1, 1);
					part.GetComponent<MovingObject>().currentFace = face;

					particles.Add(part);
				}
			}

			SoundManager.getInstance().playSound("breakable hit", 0.3f, false, 12);
		}


	}

	public void removeBlock() {
		gameObject.SetActive(false);
	}
}
