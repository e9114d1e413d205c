/*
 * A wall-mounted launcher watches a 2D ray for the character, plays a firing animation, shoots a
 * pooled DrillBit, pauses, then plays a rearm animation that ends on the idle frame. FixedUpdate
 * checks three timers in the order trigger, pause, rearm, and looks for the character only when
 * all three are zero. Frames 0 to 16 are the rearm sequence ending at idle frame 16, and frames
 * after 16 are the firing sequence, so the array must be in order and hold at least 17 sprites.
 */
using UnityEngine;

public class DrillRearm : MonoBehaviour
{

    public Sprite[] rearmSprites;
    public Transform arrowBitPos;
    public Transform raycastStart;
    public LayerMask collisionMask;
    public Face face;

    SpriteRenderer sr;
    int triggerTimer;
    int pauseTimer;
    int rearmTimer;

    /// <summary>
    /// Number of physics steps between the shot and the start of rearming.
    /// </summary>
    const int PAUSE_TIME = 20;

    [ContextMenu("Sort Frames by Name")]
    public void DoSortFrames()
    {
        // Plain string comparison puts "10" before "2", so frame names need zero-padded numbers
        // for this sort to keep play order.
        System.Array.Sort(rearmSprites, (a, b) => a.name.CompareTo(b.name));

        Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
    }

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        sr.sprite = rearmSprites[16];
    }

	void FixedUpdate()
	{
        if (EditorController.editorMode)
        {
            return;
        }
        if (triggerTimer > 0)
        {
            // One firing frame per step starting at frame 17. With 24 sprites, frames 17 to 23
            // show over seven steps, and the bit fires on the eighth.
            int index = 16 + triggerTimer;
            if (index < rearmSprites.Length)
            {
                sr.sprite = rearmSprites[index];
                triggerTimer++;
            }
            else
            {
                triggerTimer = 0;
                pauseTimer = 1;
                sr.sprite = rearmSprites[0];
                launchDrillBit();
            }
        }
        else if (pauseTimer > 0)
        {
            pauseTimer++;
            if(pauseTimer > PAUSE_TIME)
            {
                pauseTimer = 0;
                // pauseTimer starts at 1, so rearming begins on the twentieth pause step.
                rearmTimer = 1;
            }
        }
        else if (rearmTimer > 0)
        {
            // Three steps per frame, except frame 0, which gets two (rearmTimer 1 and 2). Frame 16
            // is reached at rearmTimer 48 to 50, and the cycle ends at 51.
            int index = rearmTimer / 3;
            if (index <= 16)
            {
                sr.sprite = rearmSprites[index];
                rearmTimer++;
            }
            else
            {
                rearmTimer = 0;
            }
        }
        else
        {
            characterIsInFront();
        }
    }

    void characterIsInFront()
    {
        // A dead character, or one on another face, never triggers the launcher.
        if (GameController.instance.character.deadTimer > 0)
        {
            return;
        }
        if (face != GameController.instance.characterMovingObject.currentFace)
        {
            return;
        }
        // The ray runs 10 units along the launcher's local left, filtered by collisionMask.
        // Several character hits are harmless because trigger ignores repeats.
        RaycastHit2D[] hits = Physics2D.RaycastAll(raycastStart.position, -transform.right, 10, collisionMask);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider != null && hits[i].collider.gameObject.tag == "character")
                {
                    trigger();
                }
            }
        }
    }

    void trigger()
    {
        // A trigger during a firing animation is ignored. The pause and rearm phases never reach
        // this check.
        if(triggerTimer == 0)
        {
            triggerTimer = 1;
        }
    }

    void launchDrillBit()
    {
        // If the pool is empty, the highest-index bit already stuck in a wall is hidden to free a
        // slot; only the first 12 entries are searched. With none stuck there is no shot.
        GameObject drillBit = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillBitParticles, 0, arrowBitPos.position, null);
        if (drillBit == null)
        {
            for (int i = 11; i >= 0; i--)
            {
                if (Particles.getSharedInstance().drillBitParticles[i].GetComponent<DrillBit>().hitWallTimer > 0)
                {
                    Particles.getSharedInstance().drillBitParticles[i].SetActive(false);
                    break;
                }
            }
            drillBit = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillBitParticles, 0, arrowBitPos.position, null);
            if (drillBit == null)
            {
                return;
            }
        }
        drillBit.transform.rotation = transform.rotation;
        // Parenting to the launcher's parent keeps the bit in the same face space as the launcher.
        drillBit.transform.parent = transform.parent;
        drillBit.GetComponent<MovingObject>().currentFace = face;
        // The new bit is drawn at sorting order 9, under the walls (16).
        drillBit.GetComponent<DrillBit>().reset(9);

        // Speed 0.6 per step, along the line from the launcher's pivot to arrowBitPos.
        Vector3 direction = arrowBitPos.position - transform.position;
        direction.Normalize();
        direction *= 0.6f;
        drillBit.GetComponent<MovingObject>().velocity = direction;
    }
}
