/*
 * Turns a particle into a physics debris piece that starts at a 2D object's pose on a 3D face.
 * fall places it, converts the given face-relative offset and velocity into world space and
 * detaches it from the face, and FixedUpdate then spins it once and hides it. The FixedUpdate
 * timer only runs after fall is called with falling true.
 */
using UnityEngine;

public class FallingParticle : MonoBehaviour
{
	private int fallTimer;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	public void fall (Transform obj2dTransform, Face face3d, Vector3 offset, Vector3 vel, bool falling = true)
	{
		Vector3 localPosition = obj2dTransform.localPosition;
		Quaternion localRotation = obj2dTransform.localRotation;
		
		transform.parent = face3d.transform;
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		
		// The matrix is taken while the particle is still a child of the face, so offset and
		// velocity follow the face's orientation; both results are divided by the particle's x
		// scale.
		Matrix4x4 faceMatrix = transform.localToWorldMatrix;
		
		vel = faceMatrix.MultiplyVector (vel);
		GetComponent<Rigidbody>().velocity = vel * 1 / transform.localScale.x;
		
		offset = faceMatrix.MultiplyVector (offset);
		transform.position += offset * 1 / transform.localScale.x;
		
		if (falling)
		{
			fallTimer = 1;
		}
		
		transform.parent = null;
		
		// Particles with an x scale at or below 0.01 keep their size; larger ones are multiplied
		// by the level's AR_SCALE.
		if (transform.localScale.x > 0.01f)
		{
			transform.localScale *= GameController.instance.level.AR_SCALE;
		}
	}
	
	void FixedUpdate ()
	{
		if (fallTimer > 0)
		{
			++fallTimer;

			// The random spin is added 24 steps after falling starts, and the object is
			// deactivated at step 140.
			if (fallTimer == 25)
			{
				this.gameObject.GetComponent<Rigidbody>().angularVelocity = new Vector3 (Random.Range (-7.0f, 7.0f), Random.Range (-7.0f, 7.0f), Random.Range (-7.0f, 7.0f));
			}

			if (fallTimer == 140)
			{
				this.gameObject.SetActive (false);
			}
		}
	}
}
