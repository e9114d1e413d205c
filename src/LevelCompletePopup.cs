/*
 * Runs the level-complete popup. Each frame it polls the restart and continue buttons; either one
 * closes the popup, fades to the game or level-select scene, hides the in-game star and slides the
 * in-game buttons out. animateStar starts two counters that Update advances: one plays the star
 * frames and one shakes the popup around its Awake position. showStar jumps straight to the final
 * frame.
 */
using UnityEngine;

public class LevelCompletePopup : MonoBehaviour
{
    public SimpleButton restartButton;
    public SimpleButton continueButton;
	
    /// <summary>
    /// Played in array order as animation frames, and the last entry is the finished star, so the
    /// context-menu sort by name sets the playback order.
    /// </summary>
    public Sprite[] starSprites;
    public GameObject star;

    private int starAnimTimer;
    private int starShakeTimer;
    private float amplitudeShake;
    private Vector3 startPosition;

	[ContextMenu("Sort Frames by Name")]
    public void DoSortFrames()
    {
        System.Array.Sort(starSprites, delegate(Sprite a, Sprite b)
        {
            return a.name.CompareTo(b.name);
        });
        Debug.Log(gameObject.name + ".frames have been sorted alphabetically.");
    }

    void Awake()
    {
		// A star already collected for this level is shown as finished, unless the in-game star is
		// still visible.
		if (GlobalSettings.getInstance().hasCollectedStar(GlobalSettings.getInstance().levelNumber))
		{
			if (!GameController.instance.UI_star.gameObject.activeInHierarchy)
				showStar();
		}
        // Shake offsets are measured from this position.
        startPosition = GetComponent<RectTransform>().localPosition;
    }

    void Update()
    {
        if (restartButton.isPressed())
        {
            gameObject.GetComponent<PopupWindow>().close();
            GameController.instance.transition.fadeIn(TransitionController.SCENE.GAME, true, true);
            GameController.instance.UI_star.gameObject.SetActive(false);
            GameController.instance.ingameButtons.slideOut();
        }

        if (continueButton.isPressed())
        {
            gameObject.GetComponent<PopupWindow>().close();
            GameController.instance.transition.fadeIn(TransitionController.SCENE.LEVEL_SELECT, true, true);
            GameController.instance.UI_star.gameObject.SetActive(false);
            GameController.instance.ingameButtons.slideOut();
        }

        // star animation
        if (starAnimTimer > 0)
        {
            // Each sprite holds for two frames: a timer of 1 shows index 0, and 2 and 3 show index
            // 1. After the last index, the final sprite stays while the counter keeps rising.
            if (starAnimTimer/2 < starSprites.Length)
            {
                star.GetComponent<UnityEngine.UI.Image>().sprite = (starSprites[starAnimTimer/2]);
            }
            starAnimTimer++;
        }

        if (starShakeTimer > 0)
        {
            // The radius starts at 7.5 and drops 0.17 per frame, so the shake runs 45 frames.
            Vector3 newPos = startPosition + new Vector3(Mathf.Cos(starShakeTimer / 1.5f) * amplitudeShake,
                Mathf.Sin(starShakeTimer / 1.5f) * amplitudeShake, 0);
            GetComponent<RectTransform>().localPosition = newPos;
            starShakeTimer++;
            amplitudeShake -= 0.17f;
            if (amplitudeShake <= 0)
            {
                starShakeTimer = 0;
            }

        }
    }

    public void animateStar()
    {
        star.SetActive(true);
		
        // Update only advances counters above zero, so setting them to 1 starts both effects.
        starAnimTimer = 1; // start play animation
        starShakeTimer = 1;
        amplitudeShake = 7.5f;

        SoundManager.getInstance().playSound("star popup land", 0.7f, false, 8, false);
    }

    public void showStar()
    {
        star.SetActive(true);
        star.GetComponent<UnityEngine.UI.Image>().sprite = starSprites[starSprites.Length - 1];
    }
}
