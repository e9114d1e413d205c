/*
 * Runs an animated cannon that fires a bullet partway through each shot animation. An ordinary
 * cannon waits 119 physics ticks, plays its frames at two ticks each with a sound and a fire call
 * at set frames, then waits again. A cannon carrying CannonCustomRotation skips the wait and
 * shoots only when shoot is called. fire spawns a bullet on the cannon's face and gives it a
 * velocity based on the cannon's angle.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Cannon : MonoBehaviour
{
	public Sprite[] shootSprites;
	public Transform bulletPos;
	public GameObject bullet_pref;
	public Face face;

	private SpriteRenderer sr;

	private int pauseTimer = 1;
	private int shootTimer;
	private int fireTimer;

	public bool halfTile;

	private bool isSpecialCannon;


    /// <summary>
    /// Frame order drives the timing in FixedUpdate, so this inspector context-menu action sorts
    /// the frames by name.
    /// </summary>
    [ContextMenu("Sort Frames by Name")]
    public void DoSortFrames(){
        Array.Sort( shootSprites, (a,b) => a.name.CompareTo(b.name) );
        Debug.Log( gameObject.name + ".frames have been sorted alphabetically."  );
    }



	void Start ()
	{
		sr = GetComponent<SpriteRenderer>();

		isSpecialCannon = gameObject.GetComponent<CannonCustomRotation>() != null;
		if ( isSpecialCannon )
			pauseTimer = 0;

		if ( halfTile )
			transform.position += new Vector3( 0.625f, 0.625f, 0 );
	}

	void FixedUpdate()
	{
		if ( EditorController.editorMode )
			return;

		// pauseTimer counts up from 1 and starts a shot when it reaches 120.
		if ( pauseTimer > 0 )
		{
			pauseTimer++;
			if ( pauseTimer == 120 )
			{
				pauseTimer = 0;
				shootTimer = 1;
			}		
		}

		if ( shootTimer > 0 )
		{
			// Shows frame shootTimer/2, so each frame lasts two ticks; the reset below runs when
			// the count reaches the frame count, so the index stays within the array.
			sr.sprite = shootSprites[shootTimer / 2];

			shootTimer++;

			if ( shootTimer / 2 == 13 )
				SoundManager.getInstance().playSound("fire cannon", .65f, false, 8, false);

			// shootTimer/2 equals 16 on two ticks; fireTimer lets only the first of them spawn a
			// bullet and is cleared on all other ticks.
			if ( shootTimer / 2 == 16 )
				fire();
			else
				fireTimer = 0;

			if ( shootTimer / 2 == shootSprites.Length )
			{
				shootTimer = 0;
				if ( !isSpecialCannon )
					pauseTimer = 1;
				
				sr.sprite = shootSprites[0];
			}
		}
	}

	public void fire()
	{
		if ( fireTimer == 0 )
		{
			GameObject bullet = Instantiate( bullet_pref );
			bullet.transform.SetParent( face.face2d.transform );
			bullet.transform.position = bulletPos.position;
			bullet.transform.rotation = transform.rotation;

			bullet.GetComponent<MovingObject>().currentFace = face;

			Vector3 bulletVelocity = Vector3.zero;

			// A special cannon's bullet moves twice as fast, .18 instead of .09.
			float factor = 0.09f;
			if ( isSpecialCannon )
				factor *= 2;

			// The bullet moves along one of the four axes chosen from the cannon's z angle,
			// allowing ±1 degree; at any other angle it moves along the cannon's own -x.
			if ( transform.eulerAngles.z >= 89 && transform.eulerAngles.z < 91 )
				bulletVelocity = new Vector3( 0, -factor, 0 );
			else
			if ( transform.eulerAngles.z >= 179 && transform.eulerAngles.z < 181 )
				bulletVelocity = new Vector3( factor, 0, 0 );
			else
			if ( transform.eulerAngles.z >= 269 && transform.eulerAngles.z < 271 )
				bulletVelocity = new Vector3( 0, factor, 0 );
			else
				bulletVelocity = transform.rotation * new Vector3( -factor, 0, 0 );

			bullet.GetComponent<MovingObject>().velocity = bulletVelocity;

			fireTimer = 1;
		}
	}

	public void shoot()
	{
		// Ignored while the character is dead or while a shot is already running.
		if ( GameController.instance.character.deadTimer > 0 )
			return;

		if ( shootTimer == 0 )
			shootTimer = 1;
	}
}
