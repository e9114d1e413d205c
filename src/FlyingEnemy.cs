/*
 * Runs a flying enemy that moves along its MovingObject velocity, bobbing and facing its heading
 * when that heading is horizontal. It turns back when the probe for its current direction touches
 * a collisionMask collider. A horizontal turn plays turn frames with movement paused, then
 * reverses velocity and mirrors the sprite; a vertical turn just reverses velocity. checkForDeath
 * settles a touch with the character, killing either the enemy or the character. die spawns debris
 * and may drop a star, and the next fixed step unregisters and deactivates the enemy.
 */
using UnityEngine;

public class FlyingEnemy : MonoBehaviour
{
	public Sprite[] flySprites;
	public Sprite[] turnSprites;
	public Transform collisionWallForward;
	public Transform collisionWallUp;
	public Transform collisionWallDown;
	
	public LayerMask collisionMask;
	
	public GameObject spriteObject;
	
	public bool hasStar;
	
	private SpriteRenderer sr;
	/// <summary>
	/// Starts at 1 so the enemy flies from the first step; exactly one of flyTimer and turnTimer is
	/// nonzero at any time.
	/// </summary>
	private int flyTimer = 1;
	private int turnTimer;
	private int bobTimer;
	private int deadTimer;
	private bool bobbing;

	private enum DIRECTION
	{
		UP,
		DOWN,
		RIGHT
	}
	private DIRECTION direction;
	
	[ContextMenu ("Sort Frames by Name")]
	public void DoSortFrames()
	{   
		System.Array.Sort (flySprites, delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name);
		});
		System.Array.Sort (turnSprites, delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name);
		});
		Debug.Log(this.gameObject.name + ".frames have been sorted alphabetically.");
	}
    
    // Use this for initialization
    void Start()
    {	
		sr = GetComponentInChildren<SpriteRenderer>();
		
		Vector3 vel = new Vector3(0.05f, 0, 0);
		// Initial speed is 0.05 along the enemy's local x axis, turned into world space.
		gameObject.GetComponent<MovingObject>().velocity = transform.TransformVector (vel);
    }
    
    void FixedUpdate()
    {
		if (EditorController.editorMode)
			return;
		
		// die only sets deadTimer; the clone cleanup, list removal and deactivation happen here on
		// the next fixed step.
		if (deadTimer > 0)
		{
			++deadTimer;
			gameObject.GetComponent<MovingObject>().removeAllClones();
			GameController.instance.level.movingObjects.Remove (gameObject.GetComponent<MovingObject>());
			gameObject.SetActive (false);
			return;
		}
		
		if (gameObject.GetComponent<MovingObject>().currentFace.isCrushed)
			return;
    
		bobbing = false;
		// The velocity is taken into the sprite's local space, which includes its mirrored scale:
		// after one flip x reads positive, so the flip below only corrects a sprite facing against
		// its motion.
		Vector3 currentVel = gameObject.GetComponent<MovingObject>().currentFace.face2d.transform.TransformVector (gameObject.GetComponent<MovingObject>().velocity);
		currentVel = spriteObject.transform.InverseTransformVector (currentVel);
		if (Mathf.Abs (currentVel.x) > Mathf.Abs (currentVel.y))
		{
			bobbing = true;
			direction = DIRECTION.RIGHT;
			if (currentVel.x < 0)
			{
				Vector3 scale = spriteObject.transform.localScale;
				scale.x *= -1;
				spriteObject.transform.localScale = scale;
			}
		}
		else if (currentVel.y > 0)
		{
			direction = DIRECTION.UP;
		}
		else
		{
			direction = DIRECTION.DOWN;
		}
		
		if (bobbing)
		{
			// The bob swings by 0.2 on a cosine whose period is about 63 steps (2π × 10); bobTimer
			// only advances while flying.
			float y = Mathf.Cos (bobTimer / 10.0f) * 0.2f;
			spriteObject.transform.localPosition = new Vector3 (0, y, 0);
		}
		else
		{
			spriteObject.transform.localPosition = new Vector3 (0, 0, 0);
		}
		
		if (flyTimer > 0) 
		{
			transform.position += gameObject.GetComponent<MovingObject>().velocity;
			
			// Each fly frame shows for three steps, looping.
			sr.sprite = flySprites[(flyTimer/3)%flySprites.Length];
			++flyTimer;
			// Wall checks start after ten flying steps following a spawn or a turn; checking at
			// once could reverse it again at the wall it just left.
			if (flyTimer > 10)
			{
				//Colliding with the wall?
				Collider2D[] c = null;
				if (direction == DIRECTION.RIGHT)
					c = Physics2D.OverlapCircleAll(collisionWallForward.position, 0.05f, collisionMask);	
				else if (direction == DIRECTION.UP)
					c = Physics2D.OverlapCircleAll(collisionWallUp.position, 0.05f, collisionMask);	
				else if (direction == DIRECTION.DOWN)
					c = Physics2D.OverlapCircleAll(collisionWallDown.position, 0.05f, collisionMask);	
					
				if (c != null)
				{
					for (int i = 0; i < c.Length; i++)
					{
						// The first collider other than itself decides: another flyer only causes
						// a turn when the level lets flyers collide, and the loop stops either
						// way.
						if (c[i].gameObject != gameObject)
						{
							if (c[i].gameObject.GetComponent<FlyingEnemy>() == false || GameController.instance.level.flyingEnemiesCollideEachOthers)
							{
								turnAround(direction == DIRECTION.RIGHT);
							}
							break;
						}
					}
				}
			}
			++bobTimer;
		}
		else if (turnTimer > 0)
		{
			sr.sprite = turnSprites[turnTimer/3];
			++turnTimer;
			// Ends at turnTimer 12, after frames 0 to 3 have shown for about three steps each, so
			// turnSprites needs at least four frames; velocity and mirror are reversed together,
			// which leaves the facing check above unchanged.
			if (turnTimer/3 == 4)
			{
				turnTimer = 0;
				flyTimer = 1;
				gameObject.GetComponent<MovingObject>().velocity *= -1;
				Vector3 scale = spriteObject.transform.localScale;
				scale.x *= -1;
				spriteObject.transform.localScale = scale;
			}
		}
    }
    
    private void turnAround (bool mirror)
    {
    	// Vertical hits reverse at once with no animation; horizontal ones start the turn only if
    	// no turn is running.
    	if (!mirror)
    	{
    		gameObject.GetComponent<MovingObject>().velocity *= -1;
    		return;
    	}
    	
    	if (turnTimer == 0)
    	{
    		turnTimer = 1;
    		flyTimer = 0;
    	}
    }
    
    public void die ()
    {
		if (deadTimer == 0)
		{
			//Create death fireworks
			GameObject particle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().flyerParticles, 0, new Vector3 (0, 0, 0), null);
			float velx = Random.Range (-7.0f, -1.0f);
			float vely = Random.Range (3.0f, 14.0f);
			float velz = Random.Range (-12.0f, -10.0f);
			particle.GetComponent<FallingParticle>().fall (transform, GetComponent<MovingObject>().currentFace, new Vector3 (0, -0.2f, 0.2f), new Vector3 (velx, vely, velz), true);
			
			particle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().flyerParticles, 1, new Vector3 (0, 0, 0), null);
			velx = Random.Range (1.0f, 7.0f);
			vely = Random.Range (3.0f, 14.0f);
			velz = Random.Range (-12.0f, -10.0f);
			particle.GetComponent<FallingParticle>().fall (transform, GetComponent<MovingObject>().currentFace, new Vector3 (0, 0.8f, -1), new Vector3 (velx, vely, velz), true);
			
			// This sets the global 3D gravity for every rigidbody to twice the 2D gravity, rotated
			// onto the enemy's face, so the debris falls along that face.
			Physics.gravity = (GetComponent<MovingObject>().currentFace.transform.localToWorldMatrix.MultiplyVector (Physics2D.gravity * 2f));
			
			deadTimer = 1;
			
			GameObject impactParticle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().genericImpactParticles, 0, transform.localPosition, transform.parent);
			impactParticle.GetComponent<AnimatedParticle>().reset();
			
			// The star spawns only if this level's star has not been collected yet; it takes the
			// enemy's pose, parent and face, and has its glow turned on.
			if (hasStar && !GlobalSettings.getInstance().hasCollectedStar (GlobalSettings.getInstance().levelNumber))
			{
				//Generate the star
				GameObject star = Instantiate (GameController.instance.getPrefab("star"));
				star.transform.parent = this.transform.parent;
				star.transform.position = this.transform.position;
				star.transform.rotation = this.transform.rotation;
				star.GetComponent<MovingObject>().currentFace = gameObject.GetComponent<MovingObject>().currentFace;
				star.gameObject.GetComponent<Collectible>().glowObject.GetComponent<SpriteRenderer>().enabled = true;
				
				Achievements.report (Achievements.ACHIEVEMENTS.find_gem_inside_enemy);
				
			}
			
			SoundManager.getInstance().playSound("enemy hit", 0.3f);
		}
    }
    
    public void checkForDeath()
    {
    	// The enemy dies if, in the character's local space, it is more than 0.1 above the
    	// character and the character is 1 to 39 steps into a jump. It also dies while
    	// hasKilledEnemyTimer is still above zero, which reports an achievement; otherwise the
    	// character dies.
    	if ((GameController.instance.character.transform.InverseTransformPoint (transform.position).y > 0.1f && GameController.instance.character.jumpTimer > 0 && GameController.instance.character.jumpTimer < 40) || 
    		GameController.instance.character.hasKilledEnemyTimer > 0)
    	{
    		if (GameController.instance.character.hasKilledEnemyTimer > 0)
			{
				Achievements.report (Achievements.ACHIEVEMENTS.bop_2_flyer_enemies_at_once);
			}
			die ();
			GameController.instance.character.hasKilledEnemyTimer = 1;
			// A star carrier gives the character a fixed relative velocity of (0, -4, 0);
			// otherwise the character's relative y velocity is halved.
			if (hasStar)
			{
				GameController.instance.character.setRelativeVelocity (new Vector3 (0, -4, 0), true, false);
			}
			else
			{
				GameController.instance.character.setRelativeVelocity (new Vector3 (0, GameController.instance.character.getRelativeVelocity().y / 2, 0), true, false);
			}
			Camera.main.GetComponent<CameraController>().screenShake (1.6f, Random.Range (-1.0f, 1.0f), Random.Range (-1.0f, 1.0f));
    	}
			else
			{
			GameController.instance.character.die (null, false, false, -1);
			}
    }
}
