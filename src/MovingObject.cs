/*
 * Keeps an object on a face of a multi-face level. Each frame, Update asks the current Face
 * whether the object's local position has left it. If it has, switchFace re-parents the object
 * onto the adjacent face and carries its position, rotation, velocities and, for characters, the
 * world gravity across the shared edge. Clones are kept one per neighbouring face: createClones
 * adds the missing ones and destroys those whose face is no longer a neighbour, so it must run
 * again after every change of currentFace.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingObject : MonoBehaviour {
	public Face currentFace;
	public Face startFace;
	
	public Vector3 velocity;
	public Vector3 targetVelocity;
	/// <summary>
	/// The key is the face the clone is parented under, so a face that borders the current face on
	/// two edges still gets only one clone.
	/// </summary>
	public Dictionary<Face, CloneObject> cloneObjects = new Dictionary<Face, CloneObject>();
	public float cloneClippingDistance = 2f;
	
	// Use this for initialization
	void Start () {
		// The Contains check stops the object from being listed twice if it was already registered
		// with the level.
		if (!GameController.instance.level.movingObjects.Contains(this))
			GameController.instance.level.movingObjects.Add(this);
		createClones();
	}
	
	// Update is called once per frame
	public void Update () {
		// isInside gives the edge the position has crossed, or NONE while it is still on the face.
		// A crossed edge with no face beyond it reaches switchFace as null.
		Face.EDGE outside = currentFace.isInside(transform.localPosition);
		if (outside != Face.EDGE.NONE)
		{
			Face newFace = currentFace.getAdjacentFace(outside);
			switchFace(newFace);
		}
	}
	
	public void createClones()
	{
		if (currentFace.transitionInfoTop.destface != null && !cloneObjects.ContainsKey(currentFace.transitionInfoTop.destface))
			createClone(currentFace.transitionInfoTop.destface);
		if (currentFace.transitionInfoRight.destface != null && !cloneObjects.ContainsKey(currentFace.transitionInfoRight.destface))
			createClone(currentFace.transitionInfoRight.destface);
		if (currentFace.transitionInfoBottom.destface != null && !cloneObjects.ContainsKey(currentFace.transitionInfoBottom.destface))
			createClone(currentFace.transitionInfoBottom.destface);
		if (currentFace.transitionInfoLeft.destface != null && !cloneObjects.ContainsKey(currentFace.transitionInfoLeft.destface))
			createClone(currentFace.transitionInfoLeft.destface);
		
		// delete clones not in adjacents
		List<Face> keys = new List<Face>(cloneObjects.Keys);
		// The keys are copied into a list first because entries are removed from the dictionary
		// inside the loop.
		foreach (Face face in keys)
		{
			if (face != currentFace.transitionInfoTop.destface && face != currentFace.transitionInfoRight.destface && 
				face != currentFace.transitionInfoBottom.destface && face != currentFace.transitionInfoLeft.destface)
			{
				Destroy(cloneObjects[face].gameObject);
				cloneObjects.Remove(face);
			}
		}
	}
	
	/// <summary>
	/// Destroys every clone and empties the dictionary, copying the keys first for the same reason
	/// as createClones.
	/// </summary>
	public void removeAllClones()
	{
		List<Face> keys = new List<Face>(cloneObjects.Keys);
		foreach (Face face in keys)
		{
			Destroy(cloneObjects[face].gameObject);
			cloneObjects.Remove(face);
		}
	}

	/// <summary>
	/// Picks the clone prefab from this object's components: a boss clone first, then an enemy
	/// clone for walkers and flyers, and the player clone for anything else. The clone is parented
	/// to the face's 2D object at its origin with no rotation. Its face and base object are set
	/// before updatePosition and updateSprite run.
	/// </summary>
	private void createClone(Face face)
	{
		GameObject cloneGO;
        
        if (gameObject.GetComponent<Boss2D>() != null)
            cloneGO = GameObject.Instantiate(GameController.instance.boss_clone_pref);
	    else if (gameObject.GetComponent<WalkerEnemy>() != null || gameObject.GetComponent<FlyingEnemy>() != null)
			cloneGO = GameObject.Instantiate(GameController.instance.enemy_clone_pref);
		else
			cloneGO = GameObject.Instantiate(GameController.instance.player_clone_pref);
		
		CloneObject cloneScript = cloneGO.GetComponent<CloneObject>();
		cloneObjects.Add(face, cloneScript);
		
		cloneGO.transform.parent = face.face2d.transform;
		cloneGO.transform.localPosition = Vector3.zero;
		Quaternion faceRot = Quaternion.Euler(new Vector3(0, 0, 0));
		cloneGO.transform.localRotation = faceRot;
		cloneScript.face = face;
		cloneScript.assignBaseObject(this);
		cloneGO.name = gameObject.name + " clone";
		
		cloneScript.updatePosition();
		cloneScript.updateSprite();
	}
	
	/// <summary>
	/// Velocities are turned into this object's own frame before it is moved and rotated, then
	/// mapped back out through the new transform. This keeps their direction relative to the object
	/// across the edge.
	/// </summary>
	public void switchFace(Face newFace, bool keepRotation = false)
	{
		// With no face across the edge, bullets are destroyed and any other object, animated
		// particles too, stays where it is.
		if (newFace == null)
		{
			if (gameObject.GetComponent<FireBullet>() != null)
			{
				gameObject.GetComponent<FireBullet>().destroyObject();
			}
			return;
		}
		Rigidbody2D rb = null;
		Vector3 gravity = Vector3.zero;
		Face oldFace = currentFace;
		// save current info
		if (gameObject.tag == "character")
		{
			rb = gameObject.GetComponent<Rigidbody2D>();
			// A character's velocity is read from its Rigidbody2D in world space. Gravity is
			// stored in the character's own frame so it can be re-aimed after the turn.
			velocity = rb.velocity;
			gravity = Physics2D.gravity;
			gravity = transform.InverseTransformVector(gravity);
		}
		else
		{
			// For other objects, the stored velocities are treated as local to the old face's 2D
			// object and are brought into world space first.
			velocity = currentFace.face2d.transform.TransformVector(velocity);
			targetVelocity = currentFace.face2d.transform.TransformVector(targetVelocity);
		}
		velocity = transform.InverseTransformVector(velocity);
		targetVelocity = transform.InverseTransformVector(targetVelocity);
		
		// get new position
		Vector3 outsidePoint = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
		// The crossing point goes from the old face's space into the new face's space through
		// world coordinates, with z flattened to 0.
		Vector3 globalPos = currentFace.transform.TransformPoint(outsidePoint);
		Vector3 insidePos = newFace.transform.InverseTransformPoint(globalPos);
		
		// move object to new face
		Face.TRANSITION_INFO newTransition = currentFace.getTransitionInfoForFace(newFace);
		float oldRotation = transform.localEulerAngles.z;
		// The nudge runs perpendicular to the shared edge as seen from the new face, moving the
		// object off the edge line by a hundredth of a unit. For an edge vector of (1, 0, 0), the
		// offset is (0, -0.01, 0).
		Vector3 connectionDirection = newTransition.v1_destFace-newTransition.v2_destFace;
		Vector3 moveOut = new Vector3(connectionDirection.y, -connectionDirection.x, 0);
		moveOut.Normalize();
		insidePos += moveOut*0.01f;
		transform.parent = newFace.face2d.transform;
		transform.localPosition = new Vector3(insidePos.x, insidePos.y, .3f);
		currentFace = newFace;
		
		// handle change in visibilities of adjacent faces
		if (gameObject.tag == "character")
		{
			// Only characters change which outside tiles are shown: the old face's neighbours drop
			// theirs before the new face's neighbours add theirs.
			oldFace.deleteOutsideTilesFromAdjacentFaces();
			newFace.addOutsideTilesFromAdjacentFaces();
		}
		
		// find new angle
		if (!keepRotation)
			transform.localRotation = findNewAngle(oldRotation, newTransition.side_srcFace, newTransition.side_destFace);
		
		// update new velocity vectors
		Matrix4x4 localToWorld = transform.localToWorldMatrix;
		// localToWorldMatrix is read after the new parent and rotation are set, so the velocities
		// come out in the new orientation.
		velocity = localToWorld.MultiplyVector(velocity);
		targetVelocity = localToWorld.MultiplyVector(targetVelocity);
		
		if (gameObject.tag == "character")
		{
			rb.velocity = velocity;
			localToWorld = transform.localToWorldMatrix;
			gravity = localToWorld.MultiplyVector(gravity);
			// Only the direction of the old gravity is kept, and its length is reset to the
			// character's gravityValue. Physics2D.gravity is global, so every 2D body feels the
			// change.
			gravity.Normalize();
			gravity *=  gameObject.GetComponent<Character>().gravityValue;
			Physics2D.gravity = gravity;
		}
		// Clones are rebuilt last, once currentFace holds the new face.
		createClones();
	}
	
	/// <summary>
	/// Adds a turn to the old z angle based on the pair of edges crossed. Entering through the
	/// opposite edge keeps the angle, entering through the same-named edge adds 180, and side pairs
	/// add plus or minus 90: leaving TOP and entering RIGHT turns 30 into 120. Any pair outside the
	/// table, such as one with NONE, returns a zero rotation instead of the old angle.
	/// </summary>
	public static Quaternion findNewAngle(float oldRotation, Face.EDGE side_srcFace, Face.EDGE side_destFace)
	{
		Quaternion newRot =  Quaternion.Euler(new Vector3(0, 0, 0));
		if (side_srcFace == Face.EDGE.TOP)
		{
			if (side_destFace == Face.EDGE.BOTTOM)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation));
			else if (side_destFace == Face.EDGE.TOP)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+180));
			else if (side_destFace == Face.EDGE.RIGHT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+90));
			else if (side_destFace == Face.EDGE.LEFT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation-90));
		}	
		else if (side_srcFace == Face.EDGE.BOTTOM)
		{
			if (side_destFace == Face.EDGE.TOP)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation));
			else if (side_destFace == Face.EDGE.BOTTOM)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+180));
			else if (side_destFace == Face.EDGE.RIGHT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation-90));
			else if (side_destFace == Face.EDGE.LEFT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+90));
		}
		else if (side_srcFace == Face.EDGE.RIGHT)
		{
			if (side_destFace == Face.EDGE.LEFT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation));
			else if (side_destFace == Face.EDGE.RIGHT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+180));
			else if (side_destFace == Face.EDGE.TOP)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation-90));
			else if (side_destFace == Face.EDGE.BOTTOM)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+90));
		}
		else if (side_srcFace == Face.EDGE.LEFT)
		{
			if (side_destFace == Face.EDGE.RIGHT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation));
			else if (side_destFace == Face.EDGE.LEFT)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+180));
			else if (side_destFace == Face.EDGE.TOP)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation+90));
			else if (side_destFace == Face.EDGE.BOTTOM)
				newRot = Quaternion.Euler(new Vector3(0, 0, oldRotation-90));
		}
		return newRot;
	}
}
