/*
 * Shows a copy of a MovingObject on a neighbouring face, so an object near a face edge also
 * appears across that edge. assignBaseObject must run first, because it sets the renderers that
 * the per-frame methods use. Update places and rotates the copy. FixedUpdate copies the base
 * object's current sprite. The base position is projected onto the shared edge and carried into
 * this face's space. The offset from the object to the edge is then rotated to match how the two
 * faces' edges line up. The copy is shown only while the base object is within clippingDistance of
 * the edge and its renderer is on.
 */
using UnityEngine;

public class CloneObject : MonoBehaviour
{
	public GameObject spriteObj;

	public Face face;
	public MovingObject baseObject;
	
	SpriteRenderer baseObjectSr;
	bool spriteIsChild;

	/// <summary>
	/// Edge orientations. transformPosition defines how each one rotates an offset.
	/// </summary>
	public enum DIRECTION{UP=1, DOWN=2, RIGHT=4, LEFT=8};

	float clippingDistance;

	// Use this for initialization
	SpriteRenderer sr;
	void Start ()
	{
	}
	
	/// <summary>
	/// Caches the base object's renderer and decides whether this copy also drives boss or enemy
	/// colliders. Must be called before updatePosition or updateSprite, which assume sr and
	/// baseObjectSr are set.
	/// </summary>
	public void assignBaseObject(MovingObject obj)
	{
		baseObject = obj;
		baseObjectSr = baseObject.gameObject.GetComponent< SpriteRenderer >();

		if (baseObjectSr == null) 
		{
			// The sprite sits on a child object, so updateSprite also has to mirror that child's
			// local offset.
			baseObjectSr = baseObject.gameObject.GetComponentInChildren< SpriteRenderer >();
			spriteIsChild = true;
		}

		sr = gameObject.GetComponentInChildren< SpriteRenderer >();

		sr.color = baseObjectSr.color;

		if (gameObject.GetComponent <BossCloneObject> () != null) {
			isBossClone = true;
		}

		if (gameObject.GetComponent <EnemyCloneObject> () != null) {
			isEnemyClone = true;
		}

		if (baseObject.gameObject.GetComponent <SwitchGravityTutorialCharacter> () != null) {
			sr.material = GameController.instance.pinkTutorialTintMaterial;
		}

		// Read once here, so later changes to the base object's cloneClippingDistance are not
		// picked up.
		clippingDistance = baseObject.GetComponent< MovingObject >().cloneClippingDistance;
	}

	bool isBossClone;
	bool isEnemyClone;

	// Update is called once per frame
	void Update ()
	{
		updatePosition ();
	}

	void FixedUpdate()
	{
		updateSprite ();
	}

	/// <summary>
	/// Copies the sprite and sorting order each physics tick, so the copy stays in step with the
	/// base object's animation.
	/// </summary>
	public void updateSprite()
	{
		if (baseObjectSr != null) {
			sr.sprite = baseObjectSr.sprite;
			sr.sortingOrder = baseObjectSr.sortingOrder;

			if(spriteIsChild)
			{
				spriteObj.transform.localPosition = baseObjectSr.gameObject.transform.localPosition;
			}

		}
	}


	/// <summary>
	/// A copy is never shown on the face the base object is on, or on a face with no transition
	/// from it.
	/// </summary>
	public void updatePosition()
	{
		if(baseObject==null)
		{
			setEnabled (false);
			return;
		}
		
		if (face == baseObject.currentFace)
		{
			setEnabled (false);
			return;
		}
		
		Face.TRANSITION_INFO transitionInfo = baseObject.currentFace.getTransitionInfoForFace (face);

		if (transitionInfo.destface == null)
		{
			setEnabled (false);
			return;
		}
		
		Vector2 photonPosOnSourceFace;
		// Projects the base object's local position onto the shared edge, as that edge is given in
		// source-face coordinates. This projection is the point where the object would cross the
		// edge.
		photonPosOnSourceFace = Face.closestPointToLine (baseObject.transform.localPosition, 
		                                                 transitionInfo.v1_srcFace, 
		                                                 transitionInfo.v2_srcFace, false);

		// Goes through world space to convert from the source face's local frame into this face's
		// local frame.
		Vector3 worldPos = baseObject.currentFace.transform.TransformPoint (photonPosOnSourceFace);
		
		Vector3 result = face.transform.InverseTransformPoint (worldPos);
		
		// Uses a fixed depth of 0.3. The offset subtracted later has zero z, so this depth is
		// kept.
		transform.localPosition = new Vector3 (result.x, result.y, 0.3f);
		
		// Vector from the object to its edge point, in source-face axes with z = 0. For example,
		// an object at (1,2) with an edge point at (1,3) gives (0,1).
		Vector3 dirFromObjectToPhoton3d = photonPosOnSourceFace - new Vector2 (baseObject.transform.localPosition.x, baseObject.transform.localPosition.y);
		
		DIRECTION topBecomes = DIRECTION.UP;
		
		// Only exact axis vectors are matched. Any other transition vector leaves topBecomes at
		// UP.
		Vector3 v = transitionInfo.transitionVector_srcFace;
		
		if (v == new Vector3 (0, 1, 0))
		{
			topBecomes = DIRECTION.UP;
		} 
		else if (v == new Vector3 (0, -1, 0))
		{
			topBecomes = DIRECTION.DOWN;
		} 
		else if (v == new Vector3 (1, 0, 0))
		{
			topBecomes = DIRECTION.RIGHT;
		} 
		else if (v == new Vector3 (-1, 0, 0))
		{
			topBecomes = DIRECTION.LEFT;
		}
		
		
		// Look at the transition vector for the destination face
		
		Vector3 v2 = transitionInfo.v2_destFace - transitionInfo.v1_destFace;
		
		// Rotates the destination edge vector 90° anticlockwise. An edge from (0,0) to (2,0) gives
		// v2=(2,0), then (0,2), which normalises to (0,1), so it matches dirUp.
		Vector3 topOnDestFace = new Vector3 (-v2.y, v2.x, 0);
		topOnDestFace.Normalize ();
		
		//get possible destination directions
		Vector3 dirUp = new Vector3 (0, 1, 0);
		Vector3 dirLeft = new Vector3 (-1, 0, 0);
		Vector3 dirRight = new Vector3 (1, 0, 0);
		Vector3 dirDown = new Vector3 (0, -1, 0);
		
		// Each branch picks the rotation that turns the source transition direction into the
		// destination top. That rotation is applied both to the offset and to the copy's z angle:
		// LEFT adds 90°, RIGHT subtracts 90°, DOWN adds 180°. If no direction is within 0.1, the
		// offset stays unrotated and the previous rotation is kept.
		if (topBecomes == DIRECTION.UP) {
			
			if ((topOnDestFace - dirUp).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.UP);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirLeft).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.LEFT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+90));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirRight).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.RIGHT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z-90));
				transform.localRotation = q;				
			}
			if ((topOnDestFace - dirDown).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.DOWN);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+180));
				transform.localRotation = q;				
			}			
		} 
		else if (topBecomes == DIRECTION.LEFT) {
			
			if ((topOnDestFace - dirLeft).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.UP);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirRight).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.DOWN);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+180));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirUp).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.RIGHT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z-90));
				transform.localRotation = q;				
			}
			if ((topOnDestFace - dirDown).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.LEFT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+90));
				transform.localRotation = q;				
			}			
		}
		
		else if (topBecomes == DIRECTION.RIGHT) {
			
			if ((topOnDestFace - dirRight).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.UP);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirLeft).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.DOWN);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+180));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirUp).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.LEFT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+90));
				transform.localRotation = q;				
			}
			if ((topOnDestFace - dirDown).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.RIGHT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z-90));
				transform.localRotation = q;				
			}			
		}

		else if (topBecomes == DIRECTION.DOWN) {
			
			if ((topOnDestFace - dirUp).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.DOWN);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+180));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirLeft).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.RIGHT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z-90));
				transform.localRotation = q;
			}
			if ((topOnDestFace - dirRight).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.LEFT);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z+90));
				transform.localRotation = q;				
			}
			if ((topOnDestFace - dirDown).magnitude < 0.1f) {
				dirFromObjectToPhoton3d = transformPosition (dirFromObjectToPhoton3d, DIRECTION.UP);
				Quaternion q = Quaternion.Euler (new Vector3(0, 0, baseObject.transform.localEulerAngles.z));
				transform.localRotation = q;
			}
		}

		// Places the copy as far past the edge as the object is short of it. With an offset of
		// (0,1) and no rotation, the copy ends one unit beyond the crossing point.
		transform.localPosition -= dirFromObjectToPhoton3d;
		transform.localScale = baseObject.transform.localScale;
		spriteObj.transform.localScale = baseObjectSr.transform.localScale;

		// Uses the same vector as the unrotated offset and compares squared lengths. With
		// clippingDistance 1 and the object 0.8 from the edge, 0.64 < 1, so the copy shows.
		Vector3 difference = photonPosOnSourceFace - new Vector2 (baseObject.transform.localPosition.x, baseObject.transform.localPosition.y);
		if ( difference.sqrMagnitude > clippingDistance * clippingDistance || !baseObjectSr.enabled) {
			setEnabled (false);
		} else {
			setEnabled (true);
		}

		if (!baseObjectSr.enabled) {
			setEnabled (false);		
		}
	}

	/// <summary>
	/// Returns false until assignBaseObject has set sr.
	/// </summary>
	public bool isEnabled()
	{
		if(sr==null)
		{
			return false;
		}

		return sr.enabled;
	}

	/// <summary>
	/// Boss and enemy copies also switch their colliders, so a hidden copy has no live colliders.
	/// </summary>
	public void setEnabled(bool enabled)
	{
		sr.enabled = enabled;

		if (isBossClone) {
			gameObject.GetComponent <BossCloneObject>().setCollidersEnabled(enabled);
		}

		if (isEnemyClone && gameObject.GetComponent <EnemyCloneObject> () != null) {
			gameObject.GetComponent <EnemyCloneObject> ().setCollidersEnabled (enabled);
		}
	}
	
	/// <summary>
	/// UP leaves the offset unchanged and DOWN turns it 180°. RIGHT turns it 90° clockwise, so
	/// (1,0) becomes (0,-1). LEFT turns it 90° anticlockwise, so (1,0) becomes (0,1).
	/// </summary>
	public static Vector3 transformPosition(Vector3 pos, DIRECTION topBecomes)
	{
		if (topBecomes == DIRECTION.UP) {
			
		} 
		else if (topBecomes == DIRECTION.DOWN) {
			pos = new Vector3 (-pos.x, -pos.y, pos.z);
		} 
		else if (topBecomes == DIRECTION.RIGHT) {
			pos = new Vector3 (pos.y, -pos.x, pos.z);
		} 
		else if (topBecomes == DIRECTION.LEFT)
		{
			pos = new Vector3 (-pos.y, pos.x, pos.z);
		}
		
		return pos;
	}
}
