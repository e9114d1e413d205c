/*
 * A 3D drill bit moves by a fixed amount each physics step until a sphere overlap finds a collider
 * whose parent has a Face. It then sticks at that collider's closest bounds point, wobbles, and
 * places a 2D collider at the matching point on the face's 2D counterpart. On the next step a
 * circle overlap at that 2D collider kills the character, activates a DrillTarget, or leaves a
 * wall decal in the boss's shared list of at most 12. Call reset before reuse; after 240 active
 * steps the bit removes itself, leaving debris only if it stuck.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrillBit3D : MonoBehaviour
{
    /// <summary>
    /// Cleared by hitWall; when false, FixedUpdate runs the wobble instead of the flight.
    /// </summary>
    public bool moving = true;
    public Transform bottomPoint;

    public Vector3 velocity;
    public GameObject collider2DObject;
    /// <summary>
    /// World-space impact point: the closest point on the hit collider's bounding box.
    /// </summary>
    public Vector3 closest;

    /// <summary>
    /// Counts active steps after any delay; it drives the throw sound at 1 and the removal at 240.
    /// </summary>
    int timer;
    int shakeTimer;
    int delayTimer;
    public int delay;

    /// <summary>
    /// Unit wobble direction in the hit collider's local x-y plane.
    /// </summary>
    Vector3 shake3D;
    float shakeAmplitude;
    public Vector3 endPointOnWall;
    public Vector3 endPointOutside;
    Vector3 directionOnImpact;

    /// <summary>
    /// Impact point in the Face's local space, reused as the 2D collider's local position and as
    /// the decal position.
    /// </summary>
    Vector2 hitPoint2D;

    /// <summary>
    /// Set to 1 on impact so that the 2D overlap check runs on the following step, then cleared.
    /// </summary>
    int checkCharacterHitTimer;

    void Start()
    {
        
    }

    /// <summary>
    /// Only timers, flags and the 2D collider are reset; the caller must set position, rotation and
    /// velocity.
    /// </summary>
    public void reset(int _delay = 0)
    {
        timer = 0;
        moving = true;
        collider2DObject.SetActive(false);
        delay = _delay;
        delayTimer = 0;
        checkCharacterHitTimer = 0;
    }

	void FixedUpdate()
    {
        if (EditorController.editorMode)
        {
            return;
        }
        // delayTimer is not cleared once it reaches delay, so the wait happens once per reset. For
        // example, delay 3 skips two steps and runs on the third.
        if (delay > 0)
        {
            delayTimer++;
            if (delayTimer < delay)
            {
                return;
            }
        }
        // timer is still 0 on the first active step, so the throw sound plays on the second.
        if (timer == 1)
        {
            SoundManager.getInstance().playSound("drill throw", 0.32f);
        }
        if (checkCharacterHitTimer > 0)
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(this.collider2DObject.transform.position, 0.65f);
            if (colliders.Length > 0)
            {
                bool hitTarget = false;
                for (int i = 0; i < colliders.Length; i++)
                {
                    // A character hit ends the bit immediately, with no debris and no decal.
                    if (colliders[i].gameObject.tag == "character")
                    {
                        GameController.instance.character.die(null, false, false, 1);
                        gameObject.SetActive(false);
                        collider2DObject.SetActive(false);
                        return;
                    }
                    if (colliders[i].gameObject.GetComponent<DrillTarget>() != null)
                    {
                        colliders[i].gameObject.GetComponent<DrillTarget>().activate();
                        hitTarget = true;
                    }
                }
                // A decal is added only if the overlap found something and none of it was a
                // DrillTarget; an empty overlap adds nothing.
                if (!hitTarget)
                {
                    // The oldest decal is hidden and dropped first, so the list holds at most 12
                    // after the add.
                    if (GameController.instance.level.boss3D.wallDecals.Count >= 12)
                    {
                        GameController.instance.level.boss3D.wallDecals[0].SetActive(false);
                        GameController.instance.level.boss3D.wallDecals.Remove(GameController.instance.level.boss3D.wallDecals[0]);
                    }
                    GameObject wallDecal = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillWallDecalParticles, 0, hitPoint2D, collider2DObject.gameObject.transform.parent);
                    if (wallDecal != null)
                    {
                        GameController.instance.level.boss3D.wallDecals.Add(wallDecal);
                    }
                }
            }
            checkCharacterHitTimer = 0;
        }
        timer++;

        if (moving)
        {
            // velocity is a per-step displacement, not per second.
            transform.position += velocity;

            Collider[] colliders = Physics.OverlapSphere(transform.position, 0.7f);
            if (colliders.Length > 0)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    // The loop continues after a hit, so if several face colliders overlap, the
                    // last one sets the final impact point and wobble.
                    if (colliders[i].gameObject.transform.parent != null && colliders[i].gameObject.transform.parent.GetComponent<Face>() != null)
                    {
                        hitWall();
                        // ClosestPointOnBounds uses the axis-aligned box, so the bit snaps to the
                        // box surface rather than the mesh.
                        closest = colliders[i].ClosestPointOnBounds(transform.position);
                        transform.position = closest;
                        Vector2 random = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                        random.Normalize();
                        shake3D = colliders[i].gameObject.transform.TransformVector(random);
                        shake3D.Normalize();
                        shakeAmplitude = 2;
                        directionOnImpact = transform.forward;

                        // This point, taken in the Face's space, is applied as a local position
                        // under face2d, so the two transforms must share a local frame.
                        hitPoint2D = colliders[i].gameObject.transform.parent.GetComponent<Face>().gameObject.transform.InverseTransformPoint(closest);
                        collider2DObject.SetActive(true);
                        collider2DObject.transform.SetParent(colliders[i].gameObject.transform.parent.GetComponent<Face>().face2d.transform);
                        collider2DObject.transform.localPosition = hitPoint2D;
                        collider2DObject.transform.rotation = colliders[i].gameObject.transform.parent.GetComponent<Face>().face2d.transform.rotation;
                        Camera.main.GetComponent<CameraController>().screenShake(0.5f, 0.5f, 0.5f);
                        checkCharacterHitTimer = 1;
                    }
                    // Any other DrillBit3D within 0.7, moving or stuck, is removed with fast
                    // debris.
                    if (colliders[i].gameObject.GetComponent<DrillBit3D>() != null && colliders[i].gameObject.GetComponent<DrillBit3D>() != this)
                    {
                        colliders[i].gameObject.GetComponent<DrillBit3D>().remove(true, true);
                    }
                }
            }
        }
        else
        {
            shakeTimer++;
            // The wobble oscillates with sin(shakeTimer * 1.1) while its amplitude drops 0.07 per
            // step from 2, reaching 0 after 29 steps; shakeTimer itself is never reset.
            float sinus = Mathf.Sin(shakeTimer * 1.1f);
            endPointOnWall = transform.position + shake3D * sinus * shakeAmplitude;
            // The aim point sits back along the flight direction by the bit's length (pivot to
            // bottomPoint), so LookAt keeps the bit roughly in its impact direction while the tip
            // wobbles.
            endPointOutside = endPointOnWall + directionOnImpact * (transform.position - bottomPoint.position).magnitude;
            transform.LookAt(endPointOutside);

            shakeAmplitude -= 0.07f;
            if (shakeAmplitude < 0)
            {
                shakeAmplitude = 0;
            }
        }

        if (timer == 240)
        {
            // Debris appears only if the bit stuck; a bit still flying at step 240 just vanishes.
            remove(!moving);
        }
    }

    void hitWall()
    {
        moving = false;
        SoundManager.getInstance().playSound("breakable hit", 0.04f);
        SoundManager.getInstance().playSound("drill hit", 0.55f);
    }

    /// <summary>
    /// Hides the bit and its 2D collider. With debris, four pieces are placed 0.7, 1.4, 2.1 and 2.8
    /// units back along the bottomPoint-to-pivot axis and thrown backward: speed 5 with up to 3
    /// random per axis when fast, otherwise 3 and 1.5.
    /// </summary>
    public void remove(bool createDebris = false, bool fastDebris = false)
    {
        gameObject.SetActive(false);
        collider2DObject.SetActive(false);
        if (createDebris)
        {
            for (int j = 0; j < 4; j++)
            {
                Vector3 direction = transform.position - bottomPoint.position;
                direction.Normalize();
                GameObject debris = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillBitDebris3DParticles, j, transform.position - direction * (j + 1) * 0.7f, null);
                if (debris != null)
                {
                    debris.GetComponent<AnimatedParticle>().reset();
                    debris.transform.rotation = transform.rotation;
                    debris.transform.localScale = new Vector3(0.08f, 0.08f, 0.08f);
                    if (fastDebris)
                    {
                        debris.GetComponent<Rigidbody>().velocity = -direction * 5f + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 3f;
                    }
                    else
                    {
                        debris.GetComponent<Rigidbody>().velocity = -direction * 3f + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 1.5f;
                    }
                }
            }
        }
    }
}
