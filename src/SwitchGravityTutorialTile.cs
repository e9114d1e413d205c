/*
 * Registers its face and its own object with the tutorial at start, and lets the tutorial tint the
 * tile through the material's _Intensity float.
 */
using UnityEngine;

public class SwitchGravityTutorialTile : MonoBehaviour
{
		public Face face;

		// Use this for initialization
		void Start ()
		{

				GameController.instance.tutorial.GetComponent<Tutorial>().gravitySwitchTutorialFaces.Add(face);
				GameController.instance.tutorial.GetComponent<Tutorial>().pinkTiles.Add(gameObject);
		}
		
		void FixedUpdate ()
		{
	
		}

		public void setPinkColor(float intensity) {
				gameObject.GetComponent<SpriteRenderer> ().material.SetFloat ("_Intensity", intensity);
		}
}
