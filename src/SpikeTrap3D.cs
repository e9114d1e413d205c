/*
 * Runs a spike trap that pushes a 3D spike out of its face after a delay, holds it, then pulls it
 * back. trigger arms a 40-step countdown, and burstOut activates the spike and drives it inward by
 * decreasing outPos. A short ease, a wait until 120 steps and retract follow, each phase handing
 * off to the next through its own counter. The 2D collider is enabled a few steps into burst-out
 * and disabled a few steps into retraction. A character revive cancels any extended phase.
 */
using UnityEngine;

public class SpikeTrap3D : MonoBehaviour {

	public GameObject spike_pref;
	GameObject spike;
	BoxCollider2D spikeCollider;

	float outPos = 2.5f;
	int triggerTimer = 0;
	int burstOutTimer = 0;
	int easeTimer = 0;
	int waitTimer = 0;
	int retractTimer = 0;
	Face face;
	bool hasLateInit = false;
	int initTimer;

	// Use this for initialization
	void Start () {
		face = this.gameObject.GetComponent<ScreenOrientateObject>().face;
		
		// The loop leaves spikeCollider set to the last child's BoxCollider2D, and Start then
		// disables it.
		for (int i = 0; i < this.gameObject.transform.childCount; i++) {
            GameObject child = this.gameObject.transform.GetChild(i).gameObject;        
            spikeCollider = child.GetComponent<BoxCollider2D>();
        }
		spikeCollider.enabled = false;
		total += 1;
	}

	/// <summary>
	/// Static, so it is shared across all traps; each Start adds one and nothing here resets it.
	/// </summary>
	public static int total = 0;

	void create3DSpike() {
		spike = Instantiate(spike_pref);
		spike.name = "3D spike";
		spike.transform.parent = face.transform;
		spike.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, outPos);
		spike.transform.rotation = face.transform.rotation;
		spike.transform.rotation *= Quaternion.Euler(new Vector3(0f, 0f, this.transform.eulerAngles.z + 180f));
		spike.gameObject.SetActive(false);
	}

	void FixedUpdate() {
		initTimer += 1;

		// During a revive, any burst, ease or wait phase switches straight to retraction.
		if (GameController.instance.character.reviveTimer > 0) {
			if (burstOutTimer > 0 || easeTimer > 0 || waitTimer > 0) {
				retract();
			}
		}

		// The spike is created on the fourth physics step and parented to the face, with z taken
		// from outPos.
		if (initTimer == 4) {
			create3DSpike();
		}
		
		if (triggerTimer > 0) {
			triggerTimer += 1;
			if (triggerTimer == 40) {
				triggerTimer = 0;
				burstOut();
			}
		}

		if (burstOutTimer > 0) {
			burstOutTimer += 1;
			if (burstOutTimer == 4) {
				spikeCollider.enabled = true;
				SoundManager.getInstance().playSound("spike 3d", 0.4f, false, 8);
			}
			outPos -= 0.3f;
			spike.transform.localPosition = new Vector3(spike.transform.localPosition.x, spike.transform.localPosition.y, outPos);
			// Starting from 2.5 and moving 0.3 per step, the spike passes 0.1 after roughly eight
			// steps; it is clamped there and the ease phase begins.
			if (outPos < 0.1f) {
				outPos = 0.1f;
				spike.transform.localPosition = new Vector3(spike.transform.localPosition.x, spike.transform.localPosition.y, 0.1f);
				burstOutTimer = 0;
				easeTimer = 1;
			}
		}
		if (easeTimer > 0) {
			// The ease moves the spike back 0.05 per step for four steps but leaves outPos
			// unchanged, so retraction resumes from outPos.
			spike.transform.localPosition += new Vector3(0f, 0f, 0.05f);
			easeTimer += 1;
			if (easeTimer == 5) {
				easeTimer = 0;
				waitTimer = 1;
			}
		}
		if (waitTimer > 0) {
			waitTimer += 1;
			if (waitTimer == 120) {
				retract();
			}
		}
		if (retractTimer > 0) {
			retractTimer += 1;
			if (retractTimer == 3) {
				spikeCollider.enabled = false;
			}
			// Rising 0.2 per step from 0.1, outPos exceeds 2.5 after about twelve steps. The spike
			// is then clamped, hidden and the retract sound plays.
			outPos += 0.2f;
			spike.transform.localPosition = new Vector3(spike.transform.localPosition.x, spike.transform.localPosition.y, outPos);
			if (outPos > 2.5f) {
				spike.transform.localPosition = new Vector3(spike.transform.localPosition.x, spike.transform.localPosition.y, 2.5f);
				retractTimer = 0;
				spike.gameObject.SetActive(false);
				SoundManager.getInstance().playSound("spike 3d in", 0.3f, false, 8);
			}
		}
	}

	public void trigger() {
		// Ignored while a countdown is pending or the character is reviving.
		if (triggerTimer == 0 && GameController.instance.character.reviveTimer == 0) {
			triggerTimer = 1;
		}
	}

	void burstOut() {
		if (burstOutTimer == 0) {
			burstOutTimer = 1;
			spike.gameObject.SetActive(true);
		}
	}

	void retract() {
		// Guarded so repeated calls do not restart an ongoing retraction; it clears the other
		// phase counters so only retraction runs.
		if (retractTimer == 0) {
			waitTimer = 0;
			easeTimer = 0;
			burstOutTimer = 0;
			retractTimer = 1;
		}
	}
}
