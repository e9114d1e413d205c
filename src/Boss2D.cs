/*
 * Runs a 2D boss that lands on a face of the level, chases or avoids the player character, fires
 * drill bits and loses its glass over three hits. jumpInFrom3D caches the renderers and starts two
 * parallel frame counters: the turn-in animation and a landing shockwave. FixedUpdate then steps
 * through mutually exclusive turn, move and glass-hit states; movement and shooting wait until the
 * shockwave has finished. A character collision either kills the character or reaches
 * checkForBreakGlass, whose breakGlass starts the hit sequence and raises phase. After the first
 * two hits the boss replays its turn frames in reverse and hands itself to boss3D; after the third
 * it explodes, slows time and starts the ending scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boss2D : MonoBehaviour
{
    /// <summary>
    /// Turn arrays are indexed by turnTimer / 3 and idle arrays by a timer / 2 with wraparound;
    /// phase 1 uses the full-glass sets, phase 2 the half-glass sets and phase 3 the no-glass sets.
    /// </summary>
    public Sprite[] fullGlassTurnSprites;
    public Sprite[] fullGlassIdleSprites;
    public Sprite[] halfGlassTurnSprites;
    public Sprite[] halfGlassIdleSprites;
    public Sprite[] noGlassTurnSprites;
    public Sprite[] noGlassIdleSprites;
    /// <summary>
    /// Cycled every 2 steps during the final destruction, once phase has gone past 3.
    /// </summary>
    public Sprite[] emptyShipSprites;

    /// <summary>
    /// Chooses the sprite set, the speed cap and the hit sound; breakGlass raises it by one on each
    /// hit, and any value above 3 means the boss is being destroyed.
    /// </summary>
    public int phase = 1;

    /// <summary>
    /// Root of the landing shockwave; hidden until fireImpactTimer reaches 10, then moved under the
    /// boss's parent so it stays where the boss landed.
    /// </summary>
    public GameObject fireImpact_go;
    public AnimatedParticle fireImpact1;
    public AnimatedParticle fireImpact2;
    public AnimatedParticle fireImpact3;
    public AnimatedParticle fireImpact4;

    /// <summary>
    /// Twelve sizes, one per 2-step frame of the shockwave; FixedUpdate divides each by 12.8 to get
    /// a hit radius, e.g. 14 gives about 1.09 and 64 gives 5.
    /// </summary>
    float[] impactSize = {14f, 12f, 9f, 23f, 40f, 51f, 56f, 60f, 62f, 62f, 64f, 64f};

    public GameObject spriteObject;
    public GameObject shineObject;
    
    public GameObject arm;
    public Sprite[] armDrillSprites;

    public Transform drillLaunchPoint;

    public Boss3D boss3D;

    public GameObject character2D_pref;

    /// <summary>
    /// While true, the move step still updates target velocity, the arm and shooting, but never
    /// adds velocity to the position.
    /// </summary>
    public bool needsToBreakBlocks;
    /// <summary>
    /// Activated and placed on the boss's current face when the final destruction begins.
    /// </summary>
    public BossCharacter bossCharacter;

    /// <summary>
    /// Passed to DrillBit.reset for each shot and set back to 21 before each firing check.
    /// </summary>
    int nextStartingSortingOrder = 21;

    DIRECTION direction;

    Boss2Level boss2Level;

    SpriteRenderer sr;
    SpriteRenderer armSr;

    /// <summary>
    /// turnTimer and moveTimer are 0 when their state is inactive; fireImpactTimer counts from 1 up
    /// to 100 and then stops at 0.
    /// </summary>
    int turnTimer;
    int moveTimer;
    int fireImpactTimer;

    /// <summary>
    /// prepareShootTimer plays the drill frames and fires when they run out; aimingTimer is a cycle
    /// that aims at 120 and tries to fire at 150 and 180.
    /// </summary>
    int prepareShootTimer;
    int aimingTimer;

    int armRotateFrequency;
    /// <summary>
    /// Both angles are in radians, in the arm's local space.
    /// </summary>
    float armCurrentRotation;
    float armTargetRotation;

    /// <summary>
    /// 0 means no hit in progress; it is set to 1 by breakGlass and reset to 0 only by
    /// jumpInFrom3D, so each 2D visit accepts a single hit.
    /// </summary>
    int glassHitTimer;
    Face lastFace;
    int bobTimer;

    /// <summary>
    /// Debris moved by hand each FixedUpdate and dropped from the list once it is no longer active.
    /// </summary>
    List<GameObject> glassParticles = new List<GameObject>();
    Vector3 target;

    private enum DIRECTION
    {
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Written by findTargetFace; NONE when no neighbouring face is one step closer along the path.
    /// </summary>
    DIRECTION targetFaceDirection;

    /// <summary>
    /// Editor menu action that sorts the frame arrays by name, so that indexing them by a timer
    /// plays the frames in name order.
    /// </summary>
    [ContextMenu ("Sort Frames by Name")]
    void DoSortFrames()
    {
        System.Array.Sort(fullGlassTurnSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        System.Array.Sort(fullGlassIdleSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        System.Array.Sort(halfGlassTurnSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        System.Array.Sort(halfGlassIdleSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        System.Array.Sort(noGlassTurnSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        System.Array.Sort(noGlassIdleSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });

        System.Array.Sort(armDrillSprites, delegate(Sprite a, Sprite b) { return a.name.CompareTo(b.name); });
        
        Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
    }
    
    void Start()
    {
        // findTargetFace needs this Boss2Level to read path values and passages between faces.
        boss2Level = GameController.instance.level.gameObject.GetComponent<Boss2Level>();
    }

    /// <summary>
    /// Entry point when the boss arrives from 3D. The renderers are cached here, so the sprite work
    /// in FixedUpdate relies on this having run first.
    /// </summary>
    public void jumpInFrom3D(Face face, Vector3 position3D, Quaternion rotation)
    {
        sr = GetComponentInChildren<SpriteRenderer>();
        armSr = arm.GetComponent<SpriteRenderer>();

        GetComponent<MovingObject>().currentFace = face;

        gameObject.SetActive(true);

        fireImpact1.gameObject.SetActive(true);
        fireImpact2.gameObject.SetActive(true);
        fireImpact3.gameObject.SetActive(true);
        fireImpact4.gameObject.SetActive(true);

        // The impact children are switched on, but the root stays hidden until fireImpactTimer
        // reaches 10.
        fireImpact_go.SetActive(false);
        arm.SetActive(false);

        // turnTimer starts the turn-in animation and fireImpactTimer starts the shockwave
        // countdown; moveTimer 0 keeps the move state off until the turn ends.
        turnTimer = 1;
        fireImpactTimer = 1;
        moveTimer = 0;

        glassHitTimer = 0;

        // Converts the 3D world point into the face's local space, then drops z so the boss sits
        // flat on the face plane.
        Vector3 localPos = face.transform.InverseTransformPoint(position3D);
        GetComponent<MovingObject>().switchFace(face, true);
        transform.localPosition = new Vector3(localPos.x, localPos.y, 0f);
        transform.localRotation = rotation;

        Camera.main.GetComponent<CameraController>().screenShake(1.2f, 1.2f, 1.2f);

        // Shows the first turn frame straight away, before the first FixedUpdate.
        sr.sprite = fullGlassTurnSprites[0];
    }

    void FixedUpdate()
    {
        // In editor mode nothing advances, timers included.
        if (EditorController.editorMode)
        {
            return;
        }

        if (glassParticles.Count > 0)
        {
            // Iterates backwards so that RemoveAt does not skip the next entry. Velocity eases
            // 1/25 of the gap toward its target each step, e.g. an upward velocity of 0.15 with a
            // target of -0.25 becomes 0.15 - 0.4/25 = 0.134.
            for (int i = (glassParticles.Count - 1); i >= 0; i--)
            {
                glassParticles[i].GetComponent<MovingObject>().velocity += (glassParticles[i].GetComponent<MovingObject>().targetVelocity - glassParticles[i].GetComponent<MovingObject>().velocity) / 25f;
                glassParticles[i].transform.localPosition += glassParticles[i].GetComponent<MovingObject>().velocity;

                if (!glassParticles[i].activeInHierarchy)
                {
                    glassParticles.RemoveAt(i);
                }
            }
        }

        bobTimer++;

        // During the first 59 steps of a hit the sprite shakes quickly with amplitude 1/7 (about
        // 0.14); otherwise it bobs slowly with amplitude 0.25 and a period of about 88 steps
        // (2π·14).
        if ((glassHitTimer > 0) && (glassHitTimer < 60))
        {
            spriteObject.transform.localPosition = new Vector3(0f, Mathf.Cos(bobTimer * 1.2f) / 7f, 0f);
        }
        else
        {
            spriteObject.transform.localPosition = new Vector3(0f, Mathf.Cos(bobTimer / 14f) / 4f, 0f);
        }

        if (lastFace != GetComponent<MovingObject>().currentFace)
        {
            lastFace = GetComponent<MovingObject>().currentFace;
        }
                
        // Turn, move and glass-hit states are checked in that order and only one runs per step.
        if (turnTimer > 0)
        {
            if (phase == 1)
            {
                // Each frame is held for 3 steps; turnTimer starts at 1, so frame 0 shows for only
                // 2 steps.
                sr.sprite = fullGlassTurnSprites[turnTimer / 3];   
            }
            else if (phase == 2)
            {
                sr.sprite = halfGlassTurnSprites[turnTimer / 3];   
            }
            else if (phase == 3)
            {
                sr.sprite = noGlassTurnSprites[turnTimer / 3];   
            }
        
            turnTimer++;
            
            // The end test uses the full-glass length in every phase, so the half- and no-glass
            // turn arrays need at least that many frames. With 30 frames, turnTimer reaches 90,
            // and 90 / 3 = 30 ends the turn, starts movement, shows the arm and releases the
            // forced camera.
            if ((turnTimer / 3) == fullGlassTurnSprites.Length)
            {
                turnTimer = 0;
                moveTimer = 1;
                arm.SetActive(true);

                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = false;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = false;
                Camera.main.GetComponent<CameraController>().cameraLevelSettings.backToNormal(0.08f);
            }
        }
        else if (moveTimer > 0)
        {
            if (phase == 1)
            {
                // One idle frame per 2 steps, wrapped by the modulo.
                sr.sprite = fullGlassIdleSprites[(moveTimer / 2) % fullGlassIdleSprites.Length];   
            }
            else if (phase == 2)
            {
                sr.sprite = halfGlassIdleSprites[(moveTimer / 2) % halfGlassIdleSprites.Length];   
            }
            else if (phase == 3)
            {
                sr.sprite = noGlassIdleSprites[(moveTimer / 2) % noGlassIdleSprites.Length];   
            }
            
            moveTimer++;

            // move movement
            if (fireImpactTimer == 0)
            {
                bool doIt = false;
                float checkDist = 0.4f;

                // On another face the boss heads for the neighbouring face toward the character.
                // It only steps off once it is within 0.4 of the face centre on the axis across
                // its path; until then the target velocity points at the face centre. Example:
                // target UP with local x 0.3 moves it up; with x 1.0 it steers toward the centre.
                if (GetComponent<MovingObject>().currentFace != GameController.instance.characterMovingObject.currentFace)
                {
                    findTargetFace();

                    if ((targetFaceDirection == DIRECTION.UP) || (targetFaceDirection == DIRECTION.DOWN))
                    {
                        if (transform.localPosition.x > -checkDist)
                        {
                            if (transform.localPosition.x < checkDist)
                            {
                                doIt = true;
                            }
                        }
                    }
                    else if ((targetFaceDirection == DIRECTION.LEFT) || (targetFaceDirection == DIRECTION.RIGHT))
                    {
                        if (transform.localPosition.y > -checkDist)
                        {
                            if (transform.localPosition.y < checkDist)
                            {
                                doIt = true;
                            }
                        }
                    }

                    if (doIt)
                    {
                        setVelocityToTargetFace();
                    }
                    else
                    {
                        GetComponent<MovingObject>().targetVelocity = -new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
                    }
                }
                else
                {
                    // The target velocity is the vector from the boss to a point 1.4 units from
                    // the face centre, on the side away from the character, so the boss keeps its
                    // distance.
                    Vector3 dir = new Vector3(transform.localPosition.x - GameController.instance.character.transform.localPosition.x, transform.localPosition.y - GameController.instance.character.transform.localPosition.y, 0f);
                    dir.Normalize();
                    GetComponent<MovingObject>().targetVelocity = -new Vector3(transform.localPosition.x, transform.localPosition.y, 0f) + (dir * 1.4f);
                }

                // Speed caps are 0.055 in phase 1, 0.09 in phase 3 and 0.065 otherwise. The 0.12
                // from setVelocityToTargetFace is capped as well.
                float maxVel = 0.065f;

                if (phase == 1)
                {
                    maxVel = 0.055f;
                }

                if (phase == 3)
                {
                    maxVel = 0.09f;
                }

                if (GetComponent<MovingObject>().targetVelocity.magnitude > maxVel)
                {
                    GetComponent<MovingObject>().targetVelocity.Normalize();
                    GetComponent<MovingObject>().targetVelocity *= maxVel;
                }
            
                if (!needsToBreakBlocks)
                {
                    // Velocity eases 1/20 of the gap toward the capped target each step.
                    GetComponent<MovingObject>().velocity += (GetComponent<MovingObject>().targetVelocity - GetComponent<MovingObject>().velocity) / 20f;
                    transform.position += GetComponent<MovingObject>().velocity;
                }

                // minimumAngle wraps the difference so the arm turns the short way, closing a
                // quarter of the remaining gap each step; the angle is then converted from radians
                // to degrees for Euler.
                armCurrentRotation += Face.minimumAngle(armTargetRotation - armCurrentRotation) / 4f;
                Quaternion q = Quaternion.Euler(new Vector3(0f, 0f, ((armCurrentRotation * 180f) / Mathf.PI)));
                arm.transform.localRotation = q;

                if (prepareShootTimer > 0)
                {
                    // One drill frame per 2 steps. When the frames run out the bit is fired and
                    // the arm goes back to frame 0.
                    armSr.sprite = armDrillSprites[prepareShootTimer / 2];
                    
                    prepareShootTimer++;

                    if ((prepareShootTimer / 2) == armDrillSprites.Length)
                    {
                        prepareShootTimer = 0;
                        shoot();
                        
                        armSr.sprite = armDrillSprites[0];
                    }
                }

                // The cycle lasts 181 steps: aim at 120, try to fire at 150 and 180, then wrap
                // once the counter passes 180.
                aimingTimer++;
                if (aimingTimer == 120)
                {
                    findArmAngle();
                }

                if ((aimingTimer == 150) || (aimingTimer == 180))
                {
                    nextStartingSortingOrder = 21;

                    // On the same face it fires only if the squared world distance is over 15.21,
                    // i.e. more than 3.9 units away. From another face it fires only from phase 2
                    // onward.
                    if (GameController.instance.characterMovingObject.currentFace == GetComponent<MovingObject>().currentFace)
                    {
                        Vector2 dif = new Vector2(transform.position.x - GameController.instance.character.transform.position.x, transform.position.y - GameController.instance.character.transform.position.y);
                        float dist = dif.sqrMagnitude;
                        if (dist > 15.21f)
                        {
                            prepareShoot();
                        }
                    }
                    else if (phase > 1)
                    {
                        prepareShoot();
                    }
                }

                if (aimingTimer > 180)
                {
                    aimingTimer = 0;
                }
            }
        }
        else if (glassHitTimer > 0)
        {
            // Reached only once turnTimer and moveTimer are 0; breakGlass clears moveTimer for
            // this.
            glassHitTimer++;

            // phase has already been raised by breakGlass, so 2 and 3 here follow the first and
            // second hits, and anything above 3 follows the third.
            if (phase <= 3)
            {
                if (glassHitTimer < 60)
                {
                    if (phase == 1)
                    {
                        sr.sprite = fullGlassIdleSprites[(glassHitTimer / 2) % fullGlassIdleSprites.Length];   
                    }
                    else if (phase == 2)
                    {
                        sr.sprite = halfGlassIdleSprites[(glassHitTimer / 2) % halfGlassIdleSprites.Length];   
                    }
                    else if (phase == 3)
                    {
                        sr.sprite = noGlassIdleSprites[(glassHitTimer / 2) % noGlassIdleSprites.Length];   
                    }
                }
                else if (glassHitTimer >= 60)
                {
                    arm.SetActive(false);

                    // Plays the turn frames backwards, one every 3 steps from step 60. With 30
                    // frames, step 60 shows frame 29, and once the index falls to 6 (at step 129)
                    // the boss jumps to 3D. The frame count always comes from the half-glass
                    // array.
                    int showFrame = (glassHitTimer - 60) / 3;
                    showFrame = halfGlassTurnSprites.Length - showFrame - 1;

                    if (showFrame > 6)
                    {
                        if (phase == 2)
                        {
                            sr.sprite = halfGlassTurnSprites[showFrame];   
                        }
                        else if (phase == 3)
                        {
                            sr.sprite = noGlassTurnSprites[showFrame];   
                        }
                    }
                    else
                    {
                        jumpTo3D();
                    }
                }
            }
            else
            {
                // Final destruction: the empty ship animates while explosions, sound and slowdown
                // run on the same counter.
                sr.sprite = emptyShipSprites[(glassHitTimer / 2) % emptyShipSprites.Length];

                // The boss character is activated once and parented to the 2D object of the boss's
                // current face.
                if (!bossCharacter.gameObject.activeInHierarchy)
                {
                    bossCharacter.gameObject.SetActive(true);
                    bossCharacter.gameObject.GetComponent<MovingObject>().currentFace = GetComponent<MovingObject>().currentFace;
                    bossCharacter.transform.SetParent(GetComponent<MovingObject>().currentFace.face2d.transform);
                }

                // An explosion spawns on every 6th step, with a 1-in-6 chance on the others, at a
                // random point 3 units from the boss in 3D.
                if ((glassHitTimer % 6 == 0) || (Random.Range(0, 6) == 0))
                {
                    Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                    dir.Normalize();
                    dir *= 3f;

                    GameObject explosion = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().bossExplosionParticles, 0, transform.position + dir, null);
                    // The shared pool can return null when it has no free entry, and then no shake
                    // is added.
                    if (explosion != null)
                    {
                        explosion.GetComponent<AnimatedParticle>().reset();
                        Camera.main.GetComponent<CameraController>().screenShake(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f));
                    }
                }

                // An explosion sound plays every 12 steps.
                if (glassHitTimer % 12 == 0)
                {
                    SoundManager.getInstance().playSound("boss explosion", 0.15f, false, 8, false);
                }

                // From step 5, timeScale drops by 0.07 per step down to 0.14; starting from 1 it
                // reaches the floor after 13 steps. Unity's fixed steps are measured in scaled
                // time, so they then come less often in real time.
                if (glassHitTimer > 4)
                {
                    float ts = Time.timeScale;
                    ts -= 0.07f;
                    if (ts < 0.14f)
                    {
                        ts = 0.14f;
                    }
                    Time.timeScale = ts;
                }

                // The equality check means progression and the fade to the ending run once, even
                // though the counter keeps rising.
                if (glassHitTimer == 50)
                {
                    Exit.unlockAndProgress();
                    GameController.instance.transition.fadeIn(TransitionController.SCENE.ENDING, false, false);
                }
            }
        }

        // The shockwave runs alongside whichever state is active.
        if (fireImpactTimer > 0)
        {
            fireImpactTimer++;

            if (fireImpactTimer == 10)
            {
                // At step 10 the shockwave is shown and moved under the boss's parent at the
                // boss's local position, so it stays put while the boss moves.
                fireImpact_go.SetActive(true);

                fireImpact_go.transform.SetParent(transform.parent);
                fireImpact_go.transform.localPosition = transform.localPosition;

                fireImpact1.reset();
                fireImpact2.reset();
                fireImpact3.reset();
                fireImpact4.reset();
            }

            if (fireImpactTimer >= 10)
            {
                // frame = (fireImpactTimer - 10) / 2, so damage covers steps 10 to 33 (frames 0 to
                // 11) and then stops until the counter resets at 100.
                int frame = (fireImpactTimer - 10) / 2;
                if (frame <= 11)
                {
                    // For example, frame 4 gives 40 / 12.8 = 3.125 local units.
                    float hitDist = impactSize[frame] / 12.8f;

                    // The character can be killed only if it is on the boss's face; the distance
                    // is taken between local positions on that face.
                    if (GetComponent<MovingObject>().currentFace == GameController.instance.characterMovingObject.currentFace)
                    {
                        float d = new Vector2(GameController.instance.character.transform.localPosition.x - fireImpact_go.transform.localPosition.x, GameController.instance.character.transform.localPosition.y - fireImpact_go.transform.localPosition.y).magnitude;
                        if (d < hitDist)
                        {
                            GameController.instance.character.die();
                        }
                    }

                    // Every breakable block on the boss's face within the same radius is hit.
                    for (int i = 0; i < GetComponent<MovingObject>().currentFace.breakableBlocks.Count; i++)
                    {
                        float d = new Vector2(GetComponent<MovingObject>().currentFace.breakableBlocks[i].transform.localPosition.x - fireImpact_go.transform.localPosition.x, GetComponent<MovingObject>().currentFace.breakableBlocks[i].transform.localPosition.y - fireImpact_go.transform.localPosition.y).magnitude;
                        if (d < hitDist)
                        {
                            GetComponent<MovingObject>().currentFace.breakableBlocks[i].hit(false, true);
                        }
                    }
                    
                }
            }

            // Going back to 0 here is what lets the move step in the state above run.
            if (fireImpactTimer == 100)
            {
                fireImpactTimer = 0;
            }
        }
    }

    /// <summary>
    /// Sets armTargetRotation in radians. On the same face it uses the direction from the character
    /// to the boss. From another face, phase 1 maps the 3D character's position into this face's
    /// local space. Later phases use a point 5 units past the edge shared with the character's
    /// face; with no shared edge that point stays at the centre.
    /// </summary>
    void findArmAngle()
    {
        if (GameController.instance.characterMovingObject.currentFace == GetComponent<MovingObject>().currentFace)
        {
            Vector2 dir = transform.localPosition - GameController.instance.character.transform.localPosition;
            dir.Normalize();

            armTargetRotation = Mathf.Atan2(dir.y, dir.x);
        }
        else
        {
            if (phase == 1)
            {
                Vector3 localPos = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
                Vector3 worldPosition = GetComponent<MovingObject>().currentFace.transform.TransformPoint(localPos);

                Vector3 dif = worldPosition - GameController.instance.character.getCharacter3D().transform.position;
                dif.Normalize();
                dif = GetComponent<MovingObject>().currentFace.transform.InverseTransformVector(dif);

                armTargetRotation = Mathf.Atan2(dif.y, dif.x);
            }
            else
            {
                Vector3 dif = new Vector3();

                if (GetComponent<MovingObject>().currentFace.transitionInfoTop.destface == GameController.instance.characterMovingObject.currentFace)
                {
                    dif = new Vector3(0f, 5f, 0f);
                }
                else if (GetComponent<MovingObject>().currentFace.transitionInfoBottom.destface == GameController.instance.characterMovingObject.currentFace)
                {
                    dif = new Vector3(0f, -5f, 0f);
                }
                else if (GetComponent<MovingObject>().currentFace.transitionInfoLeft.destface == GameController.instance.characterMovingObject.currentFace)
                {
                    dif = new Vector3(-5f, 0f, 0f);
                }
                else if (GetComponent<MovingObject>().currentFace.transitionInfoRight.destface == GameController.instance.characterMovingObject.currentFace)
                {
                    dif = new Vector3(5f, 0f, 0f);
                }
                
                Vector2 dir = transform.localPosition - dif;
                dir.Normalize();

                armTargetRotation = Mathf.Atan2(dir.y, dir.x);
            }
        }
        
        // rotate arm in world space so that magically it works in local space

        Quaternion rotBackup = transform.rotation;

        Quaternion q = Quaternion.Euler(new Vector3(0f, 0f, ((armTargetRotation * 180f) / Mathf.PI)));
        arm.transform.rotation = q;

        Quaternion r = arm.transform.localRotation;
        // eulerAngles.z lies in [0, 360), so the target ends up in [0, 2π); the minimumAngle step
        // in FixedUpdate handles the wrap.
        armTargetRotation = (r.eulerAngles.z * Mathf.PI) / 180f;
        transform.rotation = rotBackup;
    }

    /// <summary>
    /// Looks for a neighbour whose path value is one less than the current face's and that has a
    /// passage to it, checking top, bottom, left and right in that order. With no match the
    /// direction stays NONE and the move step steers to the face centre.
    /// </summary>
    void findTargetFace()
    {        
        Face f = GetComponent<MovingObject>().currentFace;
        int pathValue = boss2Level.getPathValue(f);

        int topPathValue = boss2Level.getPathValue(f.transitionInfoTop.destface);
        int bottomPathValue = boss2Level.getPathValue(f.transitionInfoBottom.destface);
        int leftPathValue = boss2Level.getPathValue(f.transitionInfoLeft.destface);
        int rightPathValue = boss2Level.getPathValue(f.transitionInfoRight.destface);
        
        targetFaceDirection = DIRECTION.NONE;

        if ((topPathValue == (pathValue - 1)) && boss2Level.passageBetweenFaces(f, Face.EDGE.TOP, f.transitionInfoTop.destface, f.transitionInfoTop.side_destFace))
        {
            targetFaceDirection = DIRECTION.UP;
        }
        else if ((bottomPathValue == (pathValue - 1)) && boss2Level.passageBetweenFaces(f, Face.EDGE.BOTTOM, f.transitionInfoBottom.destface, f.transitionInfoBottom.side_destFace))
        {
            targetFaceDirection = DIRECTION.DOWN;
        }
        else if ((leftPathValue == (pathValue - 1)) && boss2Level.passageBetweenFaces(f, Face.EDGE.LEFT, f.transitionInfoLeft.destface, f.transitionInfoLeft.side_destFace))
        {
            targetFaceDirection = DIRECTION.LEFT;
        }
        else if ((rightPathValue == (pathValue - 1)) && boss2Level.passageBetweenFaces(f, Face.EDGE.RIGHT, f.transitionInfoRight.destface, f.transitionInfoRight.side_destFace))
        {
            targetFaceDirection = DIRECTION.RIGHT;
        }
    }

    void setVelocityToTargetFace()
    {
        // Fixed speed of 0.12 along one axis; the move step's cap lowers it to the phase limit.
        float vel = 0.12f;
        if (targetFaceDirection == DIRECTION.UP)
        {
            GetComponent<MovingObject>().targetVelocity = new Vector3(0f, vel, 0f);
        }
        else if (targetFaceDirection == DIRECTION.DOWN)
        {
            GetComponent<MovingObject>().targetVelocity = new Vector3(0f, -vel, 0f);
        }
        else if (targetFaceDirection == DIRECTION.LEFT)
        {
            GetComponent<MovingObject>().targetVelocity = new Vector3(-vel, 0f, 0f);
        }
        else if (targetFaceDirection == DIRECTION.RIGHT)
        {
            GetComponent<MovingObject>().targetVelocity = new Vector3(vel, 0f, 0f);
        }
    }

    public void prepareShoot()
    {
        // Does nothing while a drill animation is already running, so repeated calls do not
        // restart it.
        if (prepareShootTimer == 0)
        {
            prepareShootTimer = 1;
        }
    }

    void shoot()
    {
        // Asks the shared drill-bit pool for a free bit at the launch point.
        GameObject bit = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillBitParticles, 0, drillLaunchPoint.position, null);
        if (bit == null)
        {
            // When the pool is full, the bit with the highest index among those that have hit a
            // wall is freed so it can be reused. The loop assumes the pool holds 12 entries. With
            // none stuck there is no shot.
            for (int i = 11; i >= 0; i--)
            {
                if (Particles.getSharedInstance().drillBitParticles[i].GetComponent<DrillBit>().hitWallTimer > 0)
                {
                    Particles.getSharedInstance().drillBitParticles[i].SetActive(false);
                    break;
                }
            }
            
            bit = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().drillBitParticles, 0, drillLaunchPoint.position, null);
            if (bit == null)
            {
                return;
            }
        }
        // The bit copies the arm's world rotation, lives under the boss's parent on the same face,
        // and flies at 0.24 along the line from the arm pivot to the launch point.
        bit.transform.rotation = arm.transform.rotation;
        bit.transform.parent = transform.parent;
        bit.GetComponent<MovingObject>().currentFace = GetComponent<MovingObject>().currentFace;

        bit.GetComponent<DrillBit>().reset(nextStartingSortingOrder);
        bit.GetComponent<DrillBit>().repositionOnWall = false;
        bit.GetComponent<DrillBit>().canBreakBlocks = true;
        Vector3 v = drillLaunchPoint.position - arm.transform.position;
        v.Normalize();
        v *= 0.24f;
        bit.GetComponent<MovingObject>().velocity = v;
    }

    /// <summary>
    /// Handles collisions with the character by checking which of the boss's own colliders were
    /// touched.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll.gameObject.tag == "character")
        {
            bool nonCollider = false;
            bool deadly = false;
            for (int i = 0; i < coll.contacts.Length; i++)
            {
                // In Collision2D, otherCollider is the collider on this object, so the tag names
                // the part of the boss that was touched.
                Collider2D other = coll.contacts[i].otherCollider;

                // A deadly part kills the character; the main body also kills it but keeps
                // scanning; any other part stops the loop and leads to the glass check.
                if (other.gameObject.tag == "boss deadly")
                {
                    deadly = true;
                    break;
                }
                else if (other.gameObject.tag == "boss main")
                {
                    GameController.instance.character.die();
                }
                else
                {
                    nonCollider = true;
                    break;
                }
            }

            if (deadly)
            {
                GameController.instance.character.die();
            }
            else if (nonCollider)
            {
                checkForBreakGlass();
            }
        }
    }

    /// <summary>
    /// deadly here means the hit harms the boss. It counts only mid-jump (jumpTimer from 1 to 39),
    /// when the character is not upright relative to the boss, and when the boss is high enough
    /// above the character; failing any of these kills the character.
    /// </summary>
    void checkForBreakGlass()
    {
        if (glassHitTimer > 0)
        {
            return;
        }

        bool deadly = true;

        if ((GameController.instance.character.jumpTimer <= 0) || (GameController.instance.character.jumpTimer >= 40))
        {
            deadly = false;
        }

        float angle = transform.localEulerAngles.z;
        float characterAngle = GameController.instance.character.transform.localEulerAngles.z;
        // The relative angle is snapped: e.g. 175 becomes 180, 85 becomes 90, -85 becomes -90 and
        // 30 becomes 0, which can never be a hit.
        float relativeAngle = Face.minimumAngleDegrees(angle - characterAngle);

        if ((relativeAngle > 170f) || (relativeAngle < -170f))
        {
            relativeAngle = 180f;
        } 
        else if (relativeAngle > 80f)
        {
            relativeAngle = 90f;
        }
        else if (relativeAngle < -80f)
        {
            relativeAngle = -90f;
        }
        else
        {
            relativeAngle = 0;
        }

        if (relativeAngle == 0f)
        {
            deadly = false;
        }

        // calculate character height

        Vector3 relativePos = GameController.instance.character.transform.InverseTransformPoint(transform.position);

        if (relativeAngle == 180f)
        {
            if (relativePos.y < 2.5f)
            {
                deadly = false;
            }
        }
        else
        {
            if (relativePos.y < 1.6f)
            {
                deadly = false;
            }
        }
        

        if (!deadly)
        {
            GameController.instance.character.die();
            return;
        }

        if (glassHitTimer == 0)
        {
            breakGlass();
        }
    }

    /// <summary>
    /// Public entry that starts the hit sequence. The guard allows only one hit until jumpInFrom3D
    /// clears glassHitTimer again.
    /// </summary>
    public void breakGlass()
    {
        if (glassHitTimer > 0)
        {
            return;
        }

        glassHitTimer = 1;
        moveTimer = 0;

        Camera.main.GetComponent<CameraController>().screenShake(1.2f, 1.2f, 1.2f);

        // The sound is chosen by phase before the increment at the end.
        if (phase == 1)
        {
            SoundManager.getInstance().playSound("boss glass hit", 0.9f, false, 8, false);
        }

        if (phase == 2)
        {
            SoundManager.getInstance().playSound("boss glass break", 0.9f, false, 8, false);
        }

        if (phase == 3)
        {
            SoundManager.getInstance().playSound("boss glass hit", 0.9f, false, 8, false);
        }
         
        // Debris appears only for the first two hits. Its direction is the face's on-screen up: it
        // starts moving that way with random spread, and its target velocity of -0.25 along that
        // direction pulls it back down through the easing in FixedUpdate.
        if (phase < 3)
        {
            // add glass
            Vector3 dir = Vector3.zero;
            EditorController.DIRECTION up = EditorController.getScreenDirection(GetComponent<MovingObject>().currentFace, EditorController.DIRECTION.UP);
            if (up == EditorController.DIRECTION.UP)
            {
                dir = new Vector3(0f, 1f, 0f);
            }
            if (up == EditorController.DIRECTION.DOWN)
            {
                dir = new Vector3(0f, -1f, 0f);
            }
            if (up == EditorController.DIRECTION.RIGHT)
            {
                dir = new Vector3(1f, 0f, 0f);
            }
            if (up == EditorController.DIRECTION.LEFT)
            {
                dir = new Vector3(-1f, 0f, 0f);
            }
            
            for (int i = 0; i < 12; i++)
            {
                // Twelve spawn attempts with a random variant from 0 to 5 within 0.6 of the boss;
                // a full pool can give fewer pieces.
                GameObject glassParticle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().glassDebrisParticles, Random.Range(0, 6), transform.localPosition + new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(-0.6f, 0.6f), 0f), transform.parent);
                if (glassParticle != null)
                {
                    glassParticle.GetComponent<MovingObject>().velocity = (dir * 0.15f) + new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), 0f);
                    glassParticle.GetComponent<MovingObject>().targetVelocity = -dir * 0.25f;
                    glassParticle.GetComponent<AnimatedParticle>().reset();
                    glassParticle.transform.localScale = new Vector3(1f, 1f, 1f);
                    glassParticle.GetComponent<MovingObject>().currentFace = GetComponent<MovingObject>().currentFace;

                    glassParticles.Add(glassParticle);
                }
            }
        }

        // Raised last, so this hit's sound and debris depend on the phase before it.
        phase++;
    }

    /// <summary>
    /// Turns the 2D boss off and passes its face and transform to boss3D, then removes its clones
    /// and plays the reveal sound.
    /// </summary>
    void jumpTo3D()
    {
        gameObject.SetActive(false);
        boss3D.jumpOutState(GetComponent<MovingObject>().currentFace, transform);

        GetComponent<MovingObject>().removeAllClones();
        SoundManager.getInstance().playSound("level reveal", 0.7f, false, 8, false);
    }
}
