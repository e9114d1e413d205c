/*
 * Counts physics steps in timer; collect() records the level's star and sends the UI star flying
 * from this star's world position.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
		public int timer;

		public Star ()
		{
		}

		// Use this for initialization
		void Start ()
		{
		}
		
		void FixedUpdate ()
		{
				timer++;
		}

		public void collect() {
			// Local position with z dropped, converted to world space through the star's current
			// face.
			Vector3 starPos = new Vector3 (transform.localPosition.x, transform.localPosition.y, 0);
			Face starFace = gameObject.GetComponent<MovingObject> ().currentFace;
			Vector3 starWorldPos = starFace.transform.TransformPoint (starPos);
			GameController.collectStar (GlobalSettings.getInstance ().levelNumber);
			GameController.instance.UI_star.travelToCorner (starWorldPos);
		}
}
