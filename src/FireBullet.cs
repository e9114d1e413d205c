/*
 * Drives a fireball that moves by its MovingObject velocity each fixed step and loops its flight
 * frames. Once a collisionMask collider lies within 0.5 units after its first five steps, it plays
 * its explosion frames and removes itself from the level. createDeathParticles separately throws a
 * ring of flame particles around the character on its current face, unless the character is
 * already dead or disappearing. Nothing runs while the editor mode flag is set.
 */
using UnityEngine;

public class FireBullet : MonoBehaviour
{
	public Sprite[] sprites;
	public Sprite[] explosionSprites;
	public LayerMask collisionMask;

	private SpriteRenderer sr;
	private int timer;
	/// <summary>
	/// Zero while flying; explode sets it to 1, after which FixedUpdate shows only explosion
	/// frames.
	/// </summary>
	public int explosionTimer;
	
	/// <summary>
	/// Editor menu action that sorts both frame arrays by sprite name, since frames are picked by
	/// array position.
	/// </summary>
	[ContextMenu ("Sort Frames by Name")]
	public void DoSortFrames()
	{   
		System.Array.Sort (sprites, delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name);
		});
		System.Array.Sort (explosionSprites, delegate(Sprite a, Sprite b) 
		{
			return a.name.CompareTo(b.name);
		});
		Debug.Log(this.gameObject.name + ".frames have been sorted alphabetically.");
	}
	
	// Use this for initialization
	void Start ()
	{
		sr = GetComponent<SpriteRenderer>();
	}
	
	void FixedUpdate ()
	{
		if (EditorController.editorMode)
			return;
		
		if (explosionTimer > 0)
		{
			// explosionTimer is one-based, so frame index explosionTimer - 1 walks the explosion
			// frames from the first; a step after the last one (a frame may run two before the
			// bullet is gone at its end) shows the last frame again.
			sr.sprite = explosionSprites[Mathf.Clamp(explosionTimer - 1, 0, explosionSprites.Length - 1)];
			sr.sortingOrder = 5;
			++explosionTimer;
			// With four explosion frames, indices 0 to 3 show at timer 1 to 4; the timer then
			// reads 5 and the bullet is destroyed in that same step.
			if (explosionTimer - 1 == explosionSprites.Length)
				destroyObject();
			return;
		}
		
		sr.sprite = sprites[timer%sprites.Length];
		timer++;
		
		transform.position += gameObject.GetComponent<MovingObject>().velocity;
		
		Collider2D c = Physics2D.OverlapCircle(gameObject.transform.position, 0.5f, collisionMask);	
		if (c != null)
		{
			// timer was already incremented above, so hits during the first five flight steps are
			// ignored.
			if (timer > 5)
			{
				explode ();
			}
		}
	}
	
	void explode ()
	{
		// Repeated hits during the explosion neither restart it nor replay the sound.
		if (explosionTimer == 0)
		{
			explosionTimer = 1;
			SoundManager.getInstance().playSound("fire hit", 0.09f, false, 8, false);
		}
	}
	
	public void createDeathParticles ()
	{
		if (GameController.instance.character.deadTimer > 0 || GameController.instance.character.disappearTimer > 0)
		{
			return;
		}
		
		float angle = 0;
		// Eight flames spaced a quarter of PI (45 degrees) apart form a full ring around the
		// character.
		for (int i = 0; i < 8; ++i)
		{
			Vector3 direction =new Vector3 (Mathf.Cos (angle), Mathf.Sin (angle), 0);
			Vector3 charaPosWorld = GameController.instance.character.getCharacter3D().transform.position;
			// The character's world position is moved into the current face's local space, so the
			// 1.8-unit ring offset and the -0.5 depth are applied on that face.
			Vector3 charaPos = GameController.instance.characterMovingObject.currentFace.transform.InverseTransformPoint (charaPosWorld);
			charaPos += new Vector3 (direction.x * 1.8f, direction.y * 1.8f, -0.5f);
			
			GameObject particle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().littleFlameParticles, 0, charaPos, GameController.instance.characterMovingObject.currentFace.transform);
			if (particle != null)
			{
				particle.GetComponent<AnimatedParticle>().velocity = Random.Range (0.15f, 0.19f);
				particle.GetComponent<AnimatedParticle>().reset();
				// Direction points in world space from the character to this flame's spawn point.
				particle.GetComponent<AnimatedParticle>().direction = GameController.instance.characterMovingObject.currentFace.transform.TransformPoint (charaPos) - charaPosWorld;
				particle.GetComponent<AnimatedParticle>().direction.Normalize ();
				particle.GetComponent<AnimatedParticle>().acceleration = -0.0052f;
				Vector3 grav = new Vector3 (Physics2D.gravity.x, Physics2D.gravity.y, 0);
				grav = GameController.instance.characterMovingObject.currentFace.transform.TransformVector (grav);
				// The 2D gravity is rotated onto the face, reversed and divided by 400 to give the
				// particle its own gravity.
				particle.GetComponent<AnimatedParticle>().simulatedGravity = -grav / 400;
				
				// The angle only advances when a particle was obtained, so if addParticle returns
				// null the next flame reuses the same angle.
				angle += Mathf.PI / 4;
			}
		}
	}

	public void destroyObject ()
	{
		// Clones are cleared and the object is dropped from the level's movingObjects list before
		// it is destroyed.
		gameObject.GetComponent<MovingObject>().removeAllClones();
		GameController.instance.level.movingObjects.Remove (gameObject.GetComponent<MovingObject>());
		Destroy (gameObject);
		
	}
}
