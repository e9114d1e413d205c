using UnityEngine;

public class ARPositioningMenu : MonoBehaviour
{
	public static bool AR_POSITIONNING = true;
	
	public GameObject tap;
	public Sprite[] tapAnimSprites;
	private int timer;
	
	// Use this for initialization
	void Start ()
	{}
	
	// Update is called once per frame
	void Update ()
	{
		++timer;
		
		// The tap hint swaps between the first two frames every 30 frames.
		tap.GetComponent<UnityEngine.UI.Image>().sprite = tapAnimSprites[timer/30%2];
		
		// Any first tap ends placement; the static flag stays false for later scenes too.
		if (Input.GetMouseButtonDown (0))
		{
			AR_POSITIONNING = false;
			GameController.instance.setARPositionning (false);
		}
	}
}
