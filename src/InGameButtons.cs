/*
 * Manages a panel of in-game buttons at the bottom of the screen. slideIn and slideOut each set
 * one of two flags, and Update eases the panel toward its on-screen or off-screen position while
 * fading the Google Play button's alpha. Button presses are read every frame. The panel is shown
 * only when no ads manager exists or ads are not removed, and it is hidden once a slide-out has
 * both arrived and faded.
 */
using UnityEngine;

public class InGameButtons : MonoBehaviour
{
	public SimpleButton removeAdsButton;
	public SimpleButton ralnozoButton;
	public SimpleButton googlePlayButton;
	
	public GameObject slideButtons;
	
	private float posOut;
	private float posIn;
	private int slideInTimer;
	private int slideOutTimer;
	private float opacity;
	
	// Use this for initialization
	void Awake ()
	{
		slideButtons.gameObject.SetActive (false);
	}
	
	void Start ()
	{
		float screenRatio = (float)Screen.height / (float) Screen.width;
		// Height in units of a 640-wide layout: a 1136x640 screen gives 1136, so posIn is -523 and
		// posOut is 90 lower at -613.
		float deviceHeight = 640 * screenRatio;
		
		posIn = -deviceHeight / 2 + 45;
		posOut = posIn - 90;
		slideButtons.GetComponent<RectTransform>().localPosition = new Vector3 (0, posOut, 0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (removeAdsButton.isPressed())
		{
			GameServices.RemoveAdsInApp();
			GameServices.TrackEvent ("Purchase", "button pressed", "in-game");
		}
		if (ralnozoButton.isPressed())
		{
			CrossPromotion.instance.OpenMoreRalnozo ();
		}
		if (googlePlayButton.isPressed())
		{
		}
		
		// Both timers are only ever 0 or 1 and act as flags; sliding in closes a third of the
		// remaining distance each frame and reaches full opacity on the 13th frame.
		if (slideInTimer > 0)
		{
			slideButtons.GetComponent<RectTransform>().localPosition += new Vector3 (0, (posIn - slideButtons.GetComponent<RectTransform>().localPosition.y) / 3, 0);
			opacity += 0.08f;
			if (opacity > 1)
				opacity = 1;
			googlePlayButton.gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color (1, 1, 1, opacity);
		}
		
		if (slideOutTimer > 0)
		{
			// Sliding out halves the remaining distance each frame, and the fade at 0.035 per
			// frame takes 29 frames from full; the panel is deactivated only once it is within 1
			// unit of posOut and opacity is zero.
			slideButtons.GetComponent<RectTransform>().localPosition += new Vector3 (0, (posOut - slideButtons.GetComponent<RectTransform>().localPosition.y) / 2, 0);
			opacity -= 0.035f;
			if (opacity < 0)
			{
				opacity = 0;
				googlePlayButton.setActive (false);
			}
			googlePlayButton.gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color (1, 1, 1, opacity);
			if (Mathf.Abs (posOut - slideButtons.GetComponent<RectTransform>().localPosition.y) < 1 && opacity <= 0.0f)
			{
				slideButtons.gameObject.SetActive (false);
			}
		}
	}
	
	public void slideIn ()
	{
		if (slideInTimer == 0)
		{
			slideInTimer = 1;
			slideOutTimer = 0;
			// slideInTimer is set even when ads are removed, so a later slideIn is ignored until
			// slideOut clears it.
			if (AdsManager.instance == null || !AdsManager.instance.AreAdsRemoved())
			{
				slideButtons.gameObject.SetActive (true);
			}
		}
	}
	
	public void slideOut ()
	{
		if (slideOutTimer == 0)
		{
			slideOutTimer = 1;
			slideInTimer = 0;
		}
	}
	
	public bool isIn ()
	{
		// Reports true during a slide-out until the panel is deactivated.
		return slideButtons.gameObject.activeInHierarchy;
	}
}
