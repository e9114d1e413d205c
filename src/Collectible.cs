/*
 * Animates a pickable shard or star and handles its collection. A shard whose key was recorded
 * earlier starts grey: it is counted toward the shard counter at once and never animates.
 * Otherwise the object pauses, then spins through its sprites while its glow bobs along the face's
 * screen-up direction. Each spin flips the bob direction. collect starts a one-time collect
 * animation. When that animation ends, FixedUpdate deactivates the object and its linked inner or
 * outer collectible.
 */
using UnityEngine;

public class Collectible : MonoBehaviour
{
	public int value=1;
	public bool bobbing = true;

	public Collectible outsideCollectible;
	public Collectible mainCollectible;

	public GameObject spriteObject;
	public GameObject glowObject;
	public Sprite[] sprites;
	public Sprite[] glowSprites;

	public Sprite[] collectSprites;
	public Sprite[] glowCollectSprites;
	public Sprite greySprite;

	SpriteRenderer sr;
	public SpriteRenderer glowSr;

	int pauseTimer = 1;

	int rotateTimer=0;
	int glowTimer=0;

	int collectTimer=0;

	bool goingUp = true;

	public int xT;
	public int yT;

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames()
	{
		System.Array.Sort( sprites, delegate(Sprite a, Sprite b) {
			return a.name.CompareTo(b.name);
		} );
		System.Array.Sort( collectSprites, delegate(Sprite a, Sprite b) {
			return a.name.CompareTo(b.name);
		} );
		System.Array.Sort( glowCollectSprites, delegate(Sprite a, Sprite b) {
			return a.name.CompareTo(b.name);
		} );
		
		Debug.Log( this.gameObject.name + ".frames have been sorted alphabetically." );
	}
	
	// Use this for initialization
	void Start ()
	{
		// Stars never take the grey path. Only shards are tracked through collectedShardKeys.
		if (gameObject.GetComponent <Star> () == null && LevelController.collectedShardKeys.Contains (getKey ())) {
			spriteObject.GetComponent <SpriteRenderer> ().sprite = greySprite;
			
			GetComponent <MovingObject> ().removeAllClones ();
			glowObject.GetComponent <SpriteRenderer> ().enabled = false;
			GameController.instance.UI_shardCounter.collectShard (1, false);
			
			isGrey = true;
		}
		
		if (spriteObject != null) {
			sr = spriteObject.GetComponent <SpriteRenderer> ();
			glowSr = glowObject.GetComponent <SpriteRenderer> ();
		}


		if(this.gameObject.name=="shard_gem_offset")
		{
			this.transform.localPosition+=new Vector3(0.5625f,0.5625f,0);
		}

	}

	bool isGrey;

	void FixedUpdate()
	{
		// With no spin sprites, the glow does not animate either.
		if(sprites.Length==0){
			return;
		}

		if (isGrey) {
			return;		
		}

		// Collect frames advance every two ticks starting at tick 1. With six collect sprites,
		// frames 0–5 show at ticks 1–11. At tick 12, 12/2=6 hides the sprite.
		if (collectTimer > 0) {
		
			if(collectSprites.Length>0 && collectTimer/2<collectSprites.Length){
				sr.sprite=collectSprites[collectTimer/2];
			}

			if(glowCollectSprites.Length>0 && collectTimer/2<glowCollectSprites.Length){
				glowSr.sprite=glowCollectSprites[collectTimer/2];
				}

			collectTimer++;

			if(collectTimer/2>=collectSprites.Length)
			{
				sr.enabled = false;
			}

			if(collectTimer/2>=glowCollectSprites.Length)
			{
				glowSr.enabled = false;
			}


			// Deactivation waits until both the sprite and glow sequences have run out.
			if(collectTimer/2>=collectSprites.Length && collectTimer/2>=glowCollectSprites.Length)
			{
				this.gameObject.SetActive( false );

				if(outsideCollectible!=null)
				{
					outsideCollectible.gameObject.SetActive(false);
				}
				else if(mainCollectible!=null)
				{
					mainCollectible.gameObject.SetActive(false);
				}
			}

			return;
		}



		// The pause lasts from 1 to 12, which is 11 ticks, before a spin starts.
		if(pauseTimer>0)
		{
			pauseTimer++;
			
			if(pauseTimer==12)
			{
				pauseTimer=0;
				rotateTimer=1;
			}
		}

		if(rotateTimer>0)
		{
			
			// Three ticks per sprite. With four sprites, rotateTimer 1–11 shows frames 0–3, and at
			// 12 the check below ends the spin.
			sr.sprite=sprites[rotateTimer/3];
			rotateTimer++;

			if(bobbing)
			{
			// Fraction of the spin completed, running from near 0 to 1. -cos(πt) then runs from -1
			// to 1, and cos(πt) runs back. The glow therefore swings between -0.35 and +0.35 along
			// screen-up and reverses every spin.
			float cosT=((float)rotateTimer/(sprites.Length*3f));
			
			if(goingUp)
			{
				cosT=-Mathf.Cos(cosT*Mathf.PI);
			}
			else
				{
				cosT=Mathf.Cos(cosT*Mathf.PI);
				}
			
			Vector3 listDirVector=Vector3.zero;
			
			EditorController.DIRECTION dir=EditorController.getScreenDirection( this.gameObject. GetComponent< MovingObject >().currentFace, EditorController.DIRECTION.UP);
			
			if(dir==EditorController.DIRECTION.UP)
			{
				listDirVector=new Vector3(0,1,0);
			}
			
			if(dir==EditorController.DIRECTION.DOWN)
			{
				listDirVector=new Vector3(0,-1,0);
			}
			
			if(dir==EditorController.DIRECTION.RIGHT)
			{
				listDirVector=new Vector3(1,0,0);
			}
			

			if(dir==EditorController.DIRECTION.LEFT)
			{
				listDirVector=new Vector3(-1,0,0);
			}
			
			this.glowObject.transform.position=this.transform.position+listDirVector*cosT*0.35f;

			}

			if(rotateTimer/3==sprites.Length) 
			{
				rotateTimer=0;
				pauseTimer=1;
				
				goingUp=!goingUp;
			}
		}
		
		glowTimer++;
		
		glowSr.sprite=glowSprites[glowTimer/3%glowSprites.Length];
	}

	/// <summary>
	/// Only the first accepted call has effect, since collectTimer stays non-zero afterwards. Calls
	/// in editor mode, on grey shards, or on stars younger than 60 ticks are dropped.
	/// </summary>
	public void collect()
	{

		if (EditorController.editorMode) {
			return;		
		}

		if (isGrey) {
			return;		
		}

		// wait for a while before collecting the star
		if (gameObject.GetComponent <Star> () != null && gameObject.GetComponent <Star> ().timer < 60) {
			return;		
		}

		if (collectTimer == 0) {
			collectTimer = 1;

			if (gameObject.GetComponent <Star> () == null) {
				SoundManager.getInstance ().playSound ("shard 2", 0.6f);
				SoundManager.getInstance ().playSound ("shard click", 0.2f);
				SoundManager.getInstance ().playSound ("shard trail", 0.2f);
			} else {
				SoundManager.getInstance ().playSound ("star collect", 0.55f);
			}

			sr.sortingOrder = 5;


			if (gameObject.GetComponent <Star> () != null) {
				gameObject.GetComponent <Star> ().collect ();
			} else {
				// The count is read before this shard's key is added.
				ShardTrail.create (this, GameController.instance.level.gemsCollected);
				LevelController.collectedShardKeys.Add (getKey ());
			}



			GetComponent <MovingObject> ().removeAllClones ();
			GameController.instance.level.movingObjects.Remove (GetComponent <MovingObject> ());
		}
	}

	/// <summary>
	/// A start face named F with xT 2 and yT 5 gives "F,2,5". The key is stable across reloads as
	/// long as the face name and tile coordinates are.
	/// </summary>
	public string getKey()
	{	
		string key = GetComponent <MovingObject> ().startFace.name;
		key += "," + xT.ToString() + "," + yT.ToString ();
		return key;
	}
}
