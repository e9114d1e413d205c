/*
 * Plays a staged explosion that destroys the polyhedron. Calling explode() sets a frame counter to
 * 1, spawns the first blast and plays the sound, and FixedUpdate then advances the counter once
 * per physics step. As the counter rises it fires extra bursts, hides the polyhedron, removes its
 * faces from the level and finally releases the camera. While editor mode is on, the counter is
 * held where it is.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
	public Polyhedron polyhedron;
	
	private int explodeTimer;

	// Use this for initialization
	void Start ()
	{
		for(int i=0; i<this.polyhedron.faces.Count; i++)
		{
			if(this.polyhedron.faces[i].warningSign != null)
			{
				this.polyhedron.faces[i].warningSign.active = false;
				this.polyhedron.faces[i].warningSign.showOnlyWhenCharacterIsInFace = false;
			}
		}
	}

	void FixedUpdate ()
	{
		if(EditorController.editorMode)
		{
			return;
		}
		// A zero counter means explode() has not been called yet, so nothing happens.
		if(this.explodeTimer > 0)
		{
			// On four steps there are two large bursts, and each burst throws three chip
			// particles, which gives twenty-four chips in all.
			if(this.explodeTimer == 5 || this.explodeTimer == 8 || this.explodeTimer == 12 || this.explodeTimer == 17)
			{
				for(int i=0; i<2; i++)
				{
					GameObject particle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().explosionParticles, 0, Vector3.zero, null);
					particle.GetComponent<AnimatedParticle>().reset();
					particle.transform.parent = transform;
					particle.transform.rotation = transform.rotation;
					// The burst lands at a random spot within plus or minus 5 units on local x and
					// y, and half a unit toward negative local z.
					particle.transform.localPosition = new Vector3(Random.Range(-5f,5f), Random.Range(-5f,5f), -0.5f);
					particle.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
					
					for(int j=0; j<3; j++)
					{
						Vector3 pos = particle.transform.position + new Vector3(Random.Range(-2f,2f), Random.Range(-2f,2f), Random.Range(-2f,2f));
						GameObject secondaryParticle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().chipParticles, 0, pos, null);
						secondaryParticle.GetComponent<AnimatedParticle>().reset();
						
						// Chips fly backward from the burst's facing with jitter of up to 0.4 on
						// each axis, and that direction is then scaled by 15.
						Vector3 dir = -particle.transform.forward;
						dir += new Vector3( Random.Range(-0.4f, 0.4f), Random.Range(-0.4f, 0.4f), Random.Range(-0.4f, 0.4f) );
						float scale = Random.Range(0.05f, 0.08f);
						secondaryParticle.transform.localScale = new Vector3(scale, scale, scale);
						secondaryParticle.GetComponent<Rigidbody>().velocity = dir * 15;
						secondaryParticle.GetComponent<Rigidbody>().angularVelocity = new Vector3(10,10,10);
					}
				}
			}
			// The polyhedron is hidden one step before its faces leave the level data at step 7.
			if(this.explodeTimer == 6)
			{
				this.polyhedron.gameObject.SetActive(false);
			}
			if(this.explodeTimer == 7)
			{
				for(int i=0; i<this.polyhedron.faces.Count; i++)
				{
					// A character standing on any of these faces dies.
					if(GameController.instance.characterMovingObject.currentFace == this.polyhedron.faces[i])
					{
						GameController.instance.character.die();
						GameController.instance.hasWatchedVideo = true;
					}
					this.polyhedron.faces[i].deleteOutsideTilesFromAdjacentFaces();
					GameController.instance.level.faces.Remove(this.polyhedron.faces[i]);
				}

				GameController.instance.level.cubes.Remove(this.polyhedron);
				// The polyhedron goes into the crushing test without crush particles, and
				// adjacency is rebuilt after these faces are gone.
				GameController.instance.level.cubesToTestCrushing.Add(this.polyhedron);
				this.polyhedron.willCreateParticlesOnCrush = false;
				GameController.instance.level.willRecalculateAdjacentFaces = true;
			}
			// Eighty-nine steps after the trigger, forced camera placement is cleared and the
			// camera eases back.
			if(this.explodeTimer == 90)
			{
				(Camera.main.GetComponent("CameraController") as CameraController).cameraLevelSettings.useForcedPosition = false;
				(Camera.main.GetComponent("CameraController") as CameraController).cameraLevelSettings.useForcedTarget = false;
				GameController.instance.level.cameraLevelSettings.backToNormal(0.08f);
			}
			
			this.explodeTimer += 1;
		}
	}

	public void explode()
	{
		// The guard lets a polyhedron explode only once.
		if(this.explodeTimer == 0)
		{
			this.explodeTimer = 1;
		
			GameObject exp = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().explosionParticles, 0, Vector3.zero, null);
			exp.GetComponent<AnimatedParticle>().reset();
			exp.transform.parent = transform;
			exp.transform.rotation = transform.rotation;
			exp.transform.localPosition = new Vector3(0,0,0);
			exp.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f);
			
			// The explosion is moved 6.5 units toward the camera.
			Vector3 dir = Camera.main.transform.position - transform.position;
			dir.Normalize();
			transform.position += dir * 6.5f;
			
			// Once detached, this object no longer follows any transform changes made to its
			// former parent.
			transform.parent = null;
			
			(Camera.main.GetComponent("CameraController") as CameraController).screenShake(2f, 1f, 2f);

			
			for(int i=0; i<2; i++)
			{				
				Vector3 pos = exp.transform.position + new Vector3(Random.Range(-2f,2f), Random.Range(-2f,2f), Random.Range(-2f,2f));
				GameObject secondaryParticle = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().chipParticles, 0, pos, null);
				secondaryParticle.GetComponent<AnimatedParticle>().reset();
				
				Vector3 dirS = -exp.transform.forward;
				dirS += new Vector3( Random.Range(-0.4f, 0.4f), Random.Range(-0.4f, 0.4f), Random.Range(-0.4f, 0.4f) );
				float scale = Random.Range(0.08f, 0.16f);
				secondaryParticle.transform.localScale = new Vector3(scale, scale, scale);
				secondaryParticle.GetComponent<Rigidbody>().velocity = dirS * 15;
				secondaryParticle.GetComponent<Rigidbody>().angularVelocity = new Vector3(10,10,10);
			}
			SoundManager.getInstance().playSound("explosion", 0.6f, false);
		}
	}
}
