/*
 * A target on the boss level shows its active sprite when a drill bit hits it, and asks Boss1Level
 * to move on once every registered target is active. While inactive, it makes itself the static
 * nextDrillTargetToAimAt when the character's overlap counter reaches 2.
 */
using UnityEngine;

public class DrillTarget : MonoBehaviour
{
    public Sprite inactiveSprite;
    public Sprite activeSprite;
    public Face face;
    public bool activated;

    /// <summary>
    /// Shared by all targets; the most recent one to reach the count wins.
    /// </summary>
    public static DrillTarget nextDrillTargetToAimAt;

    int characterTriggerTimer;

    void Start()
    {
        if (GameController.instance.level.gameObject.GetComponent<Boss1Level>() != null)
        {
            GameController.instance.level.gameObject.GetComponent<Boss1Level>().targets.Add(this);
        }
        // Each target clears the static on Start, so no value carries over from an earlier scene.
        nextDrillTargetToAimAt = null;
    }

    public void activate()
    {
        if (!activated)
        {
            GetComponent<SpriteRenderer>().sprite = activeSprite;
            activated = true;
            SoundManager.getInstance().playSound("button", 0.95f);
            SoundManager.getInstance().playSound("drill target activate", 0.4f);
            // Unlike Start, this assumes a Boss1Level is on the level object.
            if (GameController.instance.level.gameObject.GetComponent<Boss1Level>().allTargetsAreActivated())
            {
                GameController.instance.level.gameObject.GetComponent<Boss1Level>().triggerMove();
            }
        }
    }

	void FixedUpdate()
	{
	    // OnTriggerStay2D raises the counter; resetting it at 2 lets the target reclaim the static
	    // while the character keeps standing on it.
	    if (characterTriggerTimer == 2)
        {
            nextDrillTargetToAimAt = this;
            characterTriggerTimer = 0;
        }
	}

    public Vector3 getPosition3D()
    {
        // The position is moved from the parent's space into the Face's 3D space, so the parent's
        // local frame must match the Face's.
        Vector3 pointInFaceSpace = transform.parent.InverseTransformPoint(transform.position);
        Vector3 pointIn3dSpace = face.transform.TransformPoint(pointInFaceSpace);
        return pointIn3dSpace;
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        GameObject collidingObject = collider.gameObject;
        if (collidingObject.GetComponent<Character>() != null)
        {
            if (!activated)
            {
                characterTriggerTimer++;
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        GameObject collidingObject = collider.gameObject;
        if (collidingObject.GetComponent<Character>() != null)
        {
            if (!activated)
            {
                // Leaving the trigger before the count reaches 2 cancels the aim.
                characterTriggerTimer = 0;
            }
        }
    }
}
