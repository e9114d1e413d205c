/*
 * Turns a cannon on a chessboard-level enemy cube and triggers its shots. Each tick it aims at the
 * character when the character stands on the cannon's face or when no neighbouring face lies off
 * the cube. Otherwise it aims along the edge toward such a neighbour, snapped to one of four axes.
 * The cannon turns toward the aim by at most 6 degrees per tick. Aiming at the character also
 * calls prepareToShoot, which after 14 ticks calls Cannon.shoot if the face borders a non-cube
 * face or the request was forced.
 */
using UnityEngine;

public class CannonCustomRotation : MonoBehaviour
{
	Face face;
	Polyhedron enemyCube;
	float rotationTarget;
	float rotation;
	public int prepareToShootTimer;

	bool forcingNext;
	
	void Start()
	{
		face = gameObject.GetComponent<Cannon>().face;
		
		// Uses only the first enemy cube of the level's ChessBoardLevel component.
		enemyCube = GameController.instance.level.gameObject.GetComponent<ChessBoardLevel>().enemyCubes[0];
		
		rotation = transform.eulerAngles.z;
	}
	
	bool faceBelongsToCube( Face face )
	{
		for ( int i = 0; i < enemyCube.faces.Count; i++ )
		{
			if ( face == enemyCube.faces[i] )
				return true;
		}

		return false;
	}

	/// <summary>
	/// True as soon as one of the four transitions leads to a face outside the enemy cube; false
	/// when all are missing or lie on the cube.
	/// </summary>
	public bool isAdjacantToFloor()
	{
		bool r = false;
		if ( face.transitionInfoTop.destface != null )
		{
			r = !faceBelongsToCube(face.transitionInfoTop.destface);
			if (r) 
				return r;
		}

		if ( face.transitionInfoBottom.destface != null )
		{
			r = !faceBelongsToCube(face.transitionInfoBottom.destface);
			if (r) 
				return r;
		}

		if ( face.transitionInfoRight.destface != null )
		{
			r = !faceBelongsToCube(face.transitionInfoRight.destface);
			if (r) 
				return r;
		}

		if ( face.transitionInfoLeft.destface != null )
		{
			r = !faceBelongsToCube(face.transitionInfoLeft.destface);
			if (r) 
				return r;
		}

		return false;
	}
	

	void FixedUpdate()
	{
		if ( prepareToShootTimer > 0 )
		{
			prepareToShootTimer++;
			if ( prepareToShootTimer == 15 )
			{
				if ( isAdjacantToFloor() || forcingNext )
					gameObject.GetComponent<Cannon>().shoot();
				
				prepareToShootTimer = 0;
			}
		}
		
		// Transition vector toward a neighbour off the cube; the checks below run top, bottom,
		// right, left, and each match overwrites the last, so left wins when several qualify.
		Vector3 neighborFaceLineShooter = Vector3.zero;
		
		// Table less than Cube
		if ( face.transitionInfoTop.destface != null && !faceBelongsToCube( face.transitionInfoTop.destface ) )
		{
			neighborFaceLineShooter = face.transitionInfoTop.transitionVector_srcFace;
		}
		
		if ( face.transitionInfoBottom.destface != null && !faceBelongsToCube( face.transitionInfoBottom.destface ) )
		{
			neighborFaceLineShooter = face.transitionInfoBottom.transitionVector_srcFace;
		}

		if ( face.transitionInfoRight.destface != null && !faceBelongsToCube( face.transitionInfoRight.destface ) )
		{
			neighborFaceLineShooter = face.transitionInfoRight.transitionVector_srcFace;
		}
		
		if ( face.transitionInfoLeft.destface != null && !faceBelongsToCube( face.transitionInfoLeft.destface ) )
		{
			neighborFaceLineShooter = face.transitionInfoLeft.transitionVector_srcFace;
		}

		// Table and Cube are on the same plane
		bool aimAtCharacter = false;
		// Aims at the character, in the face's local frame, when it shares the face or when no
		// off-cube neighbour was found; only the shared-face case counts as aiming at the
		// character.
		if ( face == GameController.instance.characterMovingObject.currentFace ||
			 neighborFaceLineShooter == Vector3.zero )
		{
			Vector3 cp = new Vector3( transform.localPosition.x, transform.localPosition.y, 0 );
			Vector3 point = face.transform.TransformPoint( cp );

			neighborFaceLineShooter = GameController.instance.character.getCharacter3D().transform.position - point;

			neighborFaceLineShooter = face.transform.InverseTransformVector( neighborFaceLineShooter );

			neighborFaceLineShooter.Normalize();
			if ( face == GameController.instance.characterMovingObject.currentFace )
				aimAtCharacter = true;
		}

		if ( neighborFaceLineShooter != Vector3.zero )
		{
			if ( aimAtCharacter )
			{
				// Adds 180 degrees because the cannon fires along its -X: a character straight
				// along +X gives atan2 0 and a target of 180, which Cannon.fire maps to +X.
				rotationTarget = Mathf.Atan2(neighborFaceLineShooter.y, neighborFaceLineShooter.x);
				rotationTarget *= Mathf.Rad2Deg;
				rotationTarget += 180;

				prepareToShoot( true );
			}
			else
			if ( Mathf.Abs( neighborFaceLineShooter.x ) > Mathf.Abs( neighborFaceLineShooter.y ) )
			{
				// Otherwise snaps to the dominant axis so that the cannon's -X points toward the
				// neighbour: +X gives 180 and +Y gives -90.
				if ( neighborFaceLineShooter.x > 0 )
					rotationTarget = 180;
				else
					rotationTarget = 0;
			}
			else
			{
				if ( neighborFaceLineShooter.y > 0 )
					rotationTarget = -90;
				else
					rotationTarget = 90;
			}

			transform.localEulerAngles = new Vector3( 0, 0, rotationTarget );
			
			// Turns at most 6 degrees per tick toward the target, using the difference from
			// Face.minimumAngleDegrees, and snaps to the target once within 6; a difference of 90
			// takes 15 ticks.
			float angleDiff = Face.minimumAngleDegrees( rotationTarget - rotation );
			float margin = 6;
			if ( Mathf.Abs( angleDiff ) <= margin )
			{
				rotation = rotationTarget;
			}
			else
			if ( angleDiff > 0 )
			{
				rotation += margin;
			}
			else
			{
				rotation -= margin;
			}
			transform.localEulerAngles = new Vector3( 0, 0, rotation );
		}
	}

	/// <summary>
	/// Each call updates forcingNext, but the countdown starts only when idle, so repeated calls do
	/// not delay the shot.
	/// </summary>
	public void prepareToShoot( bool forcing = false )
	{
		forcingNext = forcing;

		if ( prepareToShootTimer == 0 )
			prepareToShootTimer = 1;
	}
}
