/*
 * Animates a flap door whose collider blocks only while the character is more than 0.2 below the
 * door in the door's local space and no animation runs. enter starts opening only when that
 * collider is off. FixedUpdate plays the opening frames, waits for the character to move away,
 * then plays the frames back to close.
 */
using UnityEngine;

public class FlapDoor : MonoBehaviour
{
	public Sprite[] sprites;
	private BoxCollider2D theCollider;
	private SpriteRenderer sr;
	
	private int enteringTimer;
	private int closingTimer;
	
	[ContextMenu ("Sort Frames by Name")]
	private void DoSortFrames()
	{   
		System.Array.Sort (sprites, delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name);
		});
		Debug.Log(this.gameObject.name + ".frames have been sorted alphabetically.");
	}
	
	// Use this for initialization
	void Start ()
	{
		theCollider = GetComponent<BoxCollider2D>();
		sr = GetComponentInChildren<SpriteRenderer>();
	}
	
	void FixedUpdate ()
	{
		if (transform.InverseTransformPoint (GameController.instance.character.transform.position).y < -0.2f && enteringTimer == 0 && closingTimer == 0)
		{
			theCollider.enabled = true;
		}
		else
		{
			theCollider.enabled = false;
		}
		
		if (enteringTimer > 0)
		{
			sr.sprite = sprites[enteringTimer/2];
			
			// Opening shows each frame for two steps and holds the last one until the character is
			// more than one unit away (squared distance above 1).
			if (enteringTimer/2 < sprites.Length-1)
				++enteringTimer;

			float distance = (transform.position - GameController.instance.character.transform.position).sqrMagnitude;

			if (distance > 1 && enteringTimer/2 >= sprites.Length-1)
			{
				closingTimer = 1;
				enteringTimer = 0;
				SoundManager.getInstance().playSound("flap door close", 0.4f);
			}
		}

		if (closingTimer > 0)
		{
			// Closing counts the frame index down from 9 whatever the array length: with ten
			// frames, closingTimer 1 to 9 shows frames 9 to 1, and at 9 the timer resets to 0.
			int phase = 10-closingTimer; //BIG hack
			sr.sprite = sprites[phase];
			if (closingTimer < sprites.Length-1)
				++closingTimer;
			else
				closingTimer = 0;
		}
	}
	
	public void enter()
	{
		// enter is ignored while the collider blocks or an opening is already running.
		if (enteringTimer == 0 && !theCollider.enabled)
		{
			enteringTimer = 1;
			SoundManager.getInstance().playSound("flap door", 0.4f);
		}
	}
}
