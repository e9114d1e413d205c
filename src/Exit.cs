/*
 * A level exit gate, once activated, plays an impact animation and then a looping glow that emits
 * particles. When the character enters, it waits, plays an exit animation while sitting on its
 * cube face, then plays lightning. At fixed step counts it goes to level select or hands control
 * to the 3D boss. enter calls the static unlockAndProgress to save stars, unlock levels and report
 * achievements. exitTimer and lightningTimer run one after the other, and activateTimer runs
 * alongside until the exit starts.
 */
using UnityEngine;

public class Exit : MonoBehaviour {

    public Sprite inactiveSprite;
    public Sprite[] impactSprites;
    public Sprite[] activatedSprites;
    public Sprite[] glowSprites;
    public Sprite[] exitSprites;
    public Sprite[] lightningSprites;

    public GameObject glow;
    public GameObject impact;

    public Vector3 startPos;

    SpriteRenderer sr;
    SpriteRenderer glowSr;
    SpriteRenderer impactSr;

    public int activateTimer;
    int particlesTimer;
    int waitExitTimer;
    int exitTimer;
    int lightningTimer;

    [ContextMenu("Sort Frames by Name")]
    public void DoSortFrames()
    {
        System.Array.Sort(impactSprites, (a, b) => a.name.CompareTo(b.name));
        System.Array.Sort(activatedSprites, (a, b) => a.name.CompareTo(b.name));
        System.Array.Sort(glowSprites, (a, b) => a.name.CompareTo(b.name));
        System.Array.Sort(exitSprites, (a, b) => a.name.CompareTo(b.name));
        System.Array.Sort(lightningSprites, (a, b) => a.name.CompareTo(b.name));

        Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
    }

    void Start()
    {
        if(gameObject.GetComponent<StaticObjectOnConveyorBelt>() == null)
        {
            // Objects not on a conveyor belt are shifted 0.625 on x and y before startPos is
            // recorded.
            transform.position += new Vector3(0.625f, 0.625f, 0);
        }

        sr = GetComponent<SpriteRenderer>();
        glowSr = glow.GetComponent<SpriteRenderer>();
        impactSr = impact.GetComponent<SpriteRenderer>();
        glow.SetActive(false);
        impact.SetActive(false);
        startPos = transform.position;
    }

    public void activate(bool playSound = true)
    {
        if (activateTimer == 0)
        {
            activateTimer = 1;

            gameObject.GetComponent<BoxCollider2D>().enabled = true;

            impact.SetActive(true);
            if (playSound)
            {
                SoundManager.getInstance().playSound("gate activate", 0.6f);
            }
        }
    }

	void FixedUpdate ()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            activate();
        }

        if (exitTimer > 0)
        {
            glow.SetActive(false);
            particlesTimer = 0;
            // Two steps per exit frame. With 10 frames, exitTimer 18 shows the last frame and
            // starts the lightning.
            sr.sprite = exitSprites[exitTimer / 2];
            if (exitTimer / 2 < exitSprites.Length - 1)
            {
                exitTimer++;
            }
            else
            {
                exitTimer = 0;
                lightningTimer = 1;
            }
            // Every exit step reparents the gate to its face's 3D transform, keeps the old local x
            // and y with z at -0.2, and switches it to the cube layer and scale 0.87 so it draws
            // as part of the cube.
            Vector3 savePosition = transform.localPosition;
            transform.parent = gameObject.GetComponent<MovingObject>().currentFace.transform;
            transform.localPosition = new Vector3(savePosition.x, savePosition.y, -0.2f);
            transform.rotation = gameObject.GetComponent<MovingObject>().currentFace.transform.rotation;
            gameObject.layer = LayerMask.NameToLayer("cube");
            gameObject.transform.localScale = new Vector3(0.87f, 0.87f, 0.87f);
        }
        else if (lightningTimer > 0)
        {
            // Lightning frames 0 to 6 play at two steps each. Frame 6 then holds until
            // lightningTimer 74, where lightningTimer/2 - 30 reaches 7, and frames continue from
            // 7. Past the array's end, the renderer is hidden.
            int index = 0;
            if ((lightningTimer / 2) <= 6)
            {
                index = (lightningTimer / 2);
            }
            else
            {
                index = (lightningTimer / 2) - 30;
                if (index < 6)
                {
                    index = 6;
                }
            }

            if (index < lightningSprites.Length)
            {
                sr.sprite = lightningSprites[index];
            }
            else
            {
                sr.enabled = false;
            }
            lightningTimer++;
            if (lightningTimer == 75)
            {
                SoundManager.getInstance().playMusic(SoundManager.MUSIC.WIN, 0.9f, 0f, false);
            }
            // At step 100, a level without a 3D boss fades to level select, while a boss level
            // enters its looking state. The fade at step 380 runs either way.
            if (lightningTimer == 100)
            {
                if (GameController.instance.level.boss3D == null)
                {
                    GameController.instance.transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
                }
                else
                {
                    GameController.instance.level.boss3D.lookingState();
                }
            }
            if (lightningTimer == 380)
            {
                GameController.instance.transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
            }
        }

        if (activateTimer > 0)
        {
            // The activated loop and glow use two steps per frame. The impact frames use
            // (activateTimer - 1) / 2, so they start at frame 0 on the first step. After the last
            // impact frame, the glow takes over and particles start once.
            sr.sprite = activatedSprites[(activateTimer / 2) % activatedSprites.Length];
            if (((activateTimer - 1) / 2) < impactSprites.Length)
            {
                impactSr.sprite = impactSprites[(activateTimer - 1) / 2];
            }
            else
            {
                impact.SetActive(false);
                glow.SetActive(true);
                if (particlesTimer == 0)
                {
                    particlesTimer = 1;
                }
            }

            glowSr.sprite = glowSprites[(activateTimer / 2) % glowSprites.Length];

            activateTimer++;

            // waitExitTimer advances only inside this block, so after enter the switch to the exit
            // animation happens 29 steps later, and only while activateTimer is running.
            if (waitExitTimer > 0)
            {
                waitExitTimer++;
                if (waitExitTimer == 30)
                {
                    exitTimer = 1;
                    waitExitTimer = 0;
                    activateTimer = 0;
                }
            }
        }

        if (particlesTimer > 0)
        {
            // A one-in-eight chance each step (0 to 7) spawns a particle on a 1.2 radius circle
            // around the gate, moving outward from its center.
            int random = Random.Range(0, 8);
            if (random == 0)
            {
                float angle = Random.Range(0f, Mathf.PI * 2);
                Vector3 spawnPos = transform.localPosition + new Vector3(Mathf.Cos(angle) * 1.2f, Mathf.Sin(angle) * 1.2f, 0);
                GameObject particle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().gateParticles, 0, spawnPos, gameObject.GetComponent<MovingObject>().currentFace.face2d.transform);
                if (particle != null)
                {
                    particle.GetComponent<AnimatedParticle>().reset();
                    particle.GetComponent<AnimatedParticle>().direction = spawnPos - transform.localPosition;
                }
            }
        }
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
        }
    }

    public void enter(bool testCheat = false)
    {
        // A normal enter needs an activated gate, no exit already pending, and a live character.
        if (testCheat || (activateTimer > 0 && waitExitTimer == 0 && GameController.instance.character.deadTimer == 0))
        {
            GameController.instance.character.enterGate();
            waitExitTimer = 1;
            startPos = transform.position;
            SoundManager.getInstance().playSound("gate appear", 0.75f);
            if (gameObject.GetComponent<StaticObjectOnConveyorBelt>() != null)
            {
                // Stopping the conveyor component and clearing the character's belt keeps both
                // from drifting during the exit.
                gameObject.GetComponent<StaticObjectOnConveyorBelt>().enabled = false;
                GameController.instance.character.conveyorBelt = null;
            }

            unlockAndProgress();
        }
    }

    public static void unlockAndProgress()
    {
        // The star is saved before the totals are read, so it counts toward the star achievements
        // below.
        if (GameController.hasCollectedStarInThisRun(GlobalSettings.getInstance().levelNumber))
        {
            GlobalSettings.getInstance().saveCollectedStar(GlobalSettings.getInstance().levelNumber);
            LevelSelect.starToTravel = true;
        }
        else
        {
            LevelSelect.starToTravel = false;
        }
        if (!GlobalSettings.AR_MODE)
        {
            // else-if chains report only the highest threshold reached on each call.
            if (GlobalSettings.getInstance().getTotalStarsCollected() >= 29)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.get_30_stars);
            }
            else if (GlobalSettings.getInstance().getTotalStarsCollected() >= 10)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.get_10_stars);
            }
            else if (GlobalSettings.getInstance().getTotalStarsCollected() >= 5)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.get_5_stars);
            }
        }
        if (!GlobalSettings.AR_MODE)
        {
            if (GlobalSettings.getInstance().levelNumber >= GlobalSettings.getInstance().getTotalLevels() - 1)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.complete_30_levels);
            }
            else if (GlobalSettings.getInstance().levelNumber >= 19)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.complete_20_levels);
            }
            else if (GlobalSettings.getInstance().levelNumber >= 9)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.complete_10_levels);
            }
        }
        else
        {
            if (GlobalSettings.getInstance().levelNumber >= 4)
            {
                Achievements.report(Achievements.ACHIEVEMENTS.all_AR_levels);
            }
        }
        GameServices.TrackEventWithValue("game", "level compete: " + (GlobalSettings.AR_MODE? "AR mode":"normal mode"), GlobalSettings.getInstance().levelNumber);
        // If setting the current level with value 2 returns true, the level select is told to show
        // a completion, levelNumber advances, and the same call with value 1 on the new level
        // decides whether to reveal it.
        if (GlobalSettings.getInstance().setLevelUnlocked(GlobalSettings.getInstance().levelNumber, 2))
        {
            LevelSelect.levelToComplete = true;
            GlobalSettings.getInstance().nextLevel();
            if (GlobalSettings.getInstance().setLevelUnlocked(GlobalSettings.getInstance().levelNumber, 1))
            {
                LevelSelect.levelToReveal = true;
            }
        }
        else
        {
            LevelSelect.levelToComplete = false;
            LevelSelect.levelToReveal = false;
        }
    }

    public Vector3 getPosition3D()
    {
        // The gate's local x and y, with z forced to 0, are mapped through the current face into
        // world space.
        Vector3 position = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
        Face currentFace = gameObject.GetComponent<MovingObject>().currentFace;
        Vector3 pointIn3dSpace = currentFace.transform.TransformPoint(position);
        return pointIn3dSpace;
    }

    public Vector3 getScreenPositionForGAF()
    {
        // The gate's screen point is centered on the screen, scaled by 2.9 times Screen.height
        // over 1136, shifted by (-32, -42), and given z 10. A gate at the screen center gives
        // (-32, -42, 10).
        Vector3 gafPosition = Camera.main.WorldToScreenPoint(getPosition3D());
        gafPosition -= new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        gafPosition /= 2.9f * (Screen.height / 1136f);
        gafPosition += new Vector3(-32, -42, 0);

        gafPosition = new Vector3(gafPosition.x, gafPosition.y, 10);
        return gafPosition;
    }
}
