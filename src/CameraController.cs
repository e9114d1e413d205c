/*
 * Positions and orients the main camera each physics tick around a player character walking on the
 * faces of a 3D shape. FixedUpdate takes the current face's world normal and blends in the normals
 * of adjacent faces the character is near. It then applies level overrides: forced target or
 * position, height limits, death and camera-shift cases. Next it eases a unit direction line and
 * the camera position toward their targets, and looks along the line with an up vector opposite
 * gravity. Per-level tuning lives in a settings object taken from the level in Start, and
 * screenShake and setRumble add decaying position offsets at the end of the tick.
 */
using System;
using UnityEngine;


public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Settings object for one level; Start takes the level's instance by reference, so changes
	/// made here, such as the easing reset from backToNormal, are made on the level's own object.
	/// </summary>
	[System.Serializable]
	public class CAMERA_LEVEL_SETTINGS
	{
		public float distance = 20;
		/// <summary>
		/// Divisor for the per-tick camera move toward its target position; 1 places the camera on
		/// the target in one tick, and larger values move it more slowly.
		/// </summary>
		public float positionEasingValue = 1;
		/// <summary>
		/// Divisor for easing the view direction: with 9, each tick closes one ninth of the gap
		/// between the current and target lines.
		/// </summary>
		public float targetEasingValue = 9;
		/// <summary>
		/// Divides the current face's normal before it is added to the blended neighbour normals,
		/// so larger values weaken the face's own pull.
		/// </summary>
		public float weightOfcurrentFaceDivider = 6;
		/// <summary>
		/// Minimum closeness to an edge, on a scale where 1 is on the edge, for that edge's
		/// neighbour to tilt the camera.
		/// </summary>
		public float sideFactorThreshold = .7f;
		public bool useForcedPosition;
		public Vector3 forcedPosition;
		public bool useForcedTarget;
		public Vector3 upVectorForTarget;
		public GameObject target;
		public Vector3 targetPoint;
		public bool useGravityForTarget = true;

		public int backToNormalTimer;
		public float backToNormalEasePositionAcc;

		/// <summary>
		/// Starts easing positionEasingValue back down to 1 by acc per tick; FixedUpdate only
		/// checks backToNormalTimer for being nonzero and clears it at 1. From 3 with the default
		/// .08 this takes about 25 ticks.
		/// </summary>
		public void backToNormal( float acc=.08f )
		{
			backToNormalTimer = 1;
			backToNormalEasePositionAcc = acc;
		}
	}

	private Vector3 targetPos;
	/// <summary>
	/// Eased unit direction from the character to the camera; the camera sits distance units along
	/// it and looks back along it.
	/// </summary>
	public Vector3 cameraCurrentLine;
	/// <summary>
	/// Unit direction the current line eases toward; FixedUpdate rebuilds it every tick.
	/// </summary>
	public Vector3 cameraTargetLine;
	public Vector3 cameraTargetPosition;

	/// <summary>
	/// Eased up vector for the camera, opposite to gravity as seen on the current face.
	/// </summary>
	public Vector3 gravityTarget;
	
	public float screenShakeValue;

	private float xShake=0;
	private float yShake=0;
	private float zShake=0;

	/// <summary>
	/// Nonzero while rumbling; counts ticks so that a new shake starts on every fourth one.
	/// </summary>
	private float rumbleTimer = 0;

	private Quaternion quaternionTarget;

	public CAMERA_LEVEL_SETTINGS cameraLevelSettings;

	private bool reversed;

	void Start ()
	{
		// Narrows the vertical field of view on screens wider than the 640:1136 base ratio,
		// applying 90% of the ratio change; a 1536x2048 screen gives ratio .75, factor 1.331,
		// lerped factor 1.298 and a field of view of about 46.2.
		float ratio = (float)Screen.width / (float)Screen.height;
		float baseRatio = 640f / 1136f;
		float realFOVFactorBeforeLerp = ratio / baseRatio;
		float realFOVFactor = 1f + (realFOVFactorBeforeLerp - 1f) * .9f;
		Camera.main.fieldOfView = 60f / realFOVFactor;

		if ( GameController.instance.level.gameObject.name == "Qbert" || GameController.instance.level.gameObject.name == "Qbert 2" )
		{
			// camera attach
			GameController.instance.theLight.transform.parent = null;
			GameController.instance.theLight.transform.eulerAngles = new Vector3(38.209f, -150.191f, -50.91f);
		}

		// Keeps a reference to the level's settings, not a copy.
		cameraLevelSettings = GameController.instance.level.cameraLevelSettings;
	}

	void FixedUpdate ()
	{
		Character ch = GameController.instance.character;

		if ( ch == null )
			return;

		if ( GameController.instance.characterMovingObject == null )
			return;

		// A nonzero timer means backToNormal was called: positionEasingValue falls each tick until
		// clamped at 1, which also ends the reset.
		if ( cameraLevelSettings.backToNormalTimer > 0 )
		{
			cameraLevelSettings.backToNormalTimer++;

			cameraLevelSettings.positionEasingValue -= cameraLevelSettings.backToNormalEasePositionAcc;
			if ( cameraLevelSettings.positionEasingValue < 1 )
			{
				cameraLevelSettings.positionEasingValue = 1;
				cameraLevelSettings.backToNormalTimer = 0;
			}
		}


		Face originFace = GameController.instance.characterMovingObject.currentFace;

		Vector3 normal;

		// Character position in the face's local plane, with depth dropped so it can be compared
		// with the 2D edge points below.
		Vector3 p = new Vector3( ch.transform.localPosition.x, ch.transform.localPosition.y, 0 );
		Vector3[] faceVertices = originFace.logicVertices;

		Vector3 tl = new Vector3( faceVertices[0].x, faceVertices[0].y );
		Vector3 tr = new Vector3( faceVertices[3].x, faceVertices[3].y );
		Vector3 bl = new Vector3( faceVertices[1].x, faceVertices[1].y );
		Vector3 br = new Vector3( faceVertices[2].x, faceVertices[2].y );

		// Two face edges taken into world space; their cross product, normalized, is the face's
		// world normal.
		Vector3 vectorA = tr - tl;
		Vector3 vectorB = br - tl;

		vectorA = originFace.transform.TransformVector( vectorA );
		vectorB = originFace.transform.TransformVector( vectorB );

		Vector3 crossed = new Vector3( vectorA.y * vectorB.z - vectorA.z * vectorB.y, vectorA.z * vectorB.x - vectorA.x * vectorB.z, vectorA.x * vectorB.y - vectorA.y * vectorB.x );

		crossed.Normalize();


		normal = crossed;

		Vector2 closestPointToLined;
		Vector2 closestPointToLineb;
		Vector2 closestPointToLinel;
		Vector2 closestPointToLiner;

		// Edge corners scaled by quadScale into the same units as p.
		Vector2 tlr = tl * originFace.quadScale;
		Vector2 trr = tr * originFace.quadScale;
		Vector2 blr = bl * originFace.quadScale;
		Vector2 brr = br * originFace.quadScale;

		closestPointToLined = Face.closestPointToLine( p, tlr, trr, false );
		float sideFactorD = (( Vector2 )p - closestPointToLined).magnitude;

		closestPointToLineb = Face.closestPointToLine( p, trr, blr, false );
		float sideFactorB = (( Vector2 )p - closestPointToLineb).magnitude;

		closestPointToLinel = Face.closestPointToLine( p, blr, brr, false );
		float sideFactorL = (( Vector2 )p - closestPointToLinel).magnitude;

		closestPointToLiner = Face.closestPointToLine( p, brr, tlr, false );
		float sideFactorR = (( Vector2 )p - closestPointToLiner).magnitude;

		// Turns each distance into closeness: 1 on the edge, 0 at quadScale away. With quadScale
		// 2, a distance of .4 gives .8, which passes the default .7 threshold, while .8 gives .6,
		// which is cleared below.
		sideFactorD = ( originFace.quadScale - sideFactorD ) / originFace.quadScale;
		sideFactorB = ( originFace.quadScale - sideFactorB ) / originFace.quadScale;
		sideFactorL = ( originFace.quadScale - sideFactorL ) / originFace.quadScale;
		sideFactorR = ( originFace.quadScale - sideFactorR ) / originFace.quadScale;


		// A neighbour in the same plane or with zero weight gives no tilt, so its closeness is
		// cleared; the edge-to-factor pairing here (LEFT to D, RIGHT to L, TOP to B, BOTTOM to R)
		// must match the weighted sum of neighbour normals further down.
		if ( originFace.getAdjacentFace( Face.EDGE.LEFT ) != null )
		{
			if ( originFace.isOnSamePlane( originFace.getAdjacentFace( Face.EDGE.LEFT ) ) )
				sideFactorD = 0;

			if ( originFace.getAdjacentFace( Face.EDGE.LEFT ).hasZeroWeight )
				sideFactorD = 0;
		}


		if ( originFace.getAdjacentFace( Face.EDGE.RIGHT ) != null )
		{
			if ( originFace.isOnSamePlane( originFace.getAdjacentFace( Face.EDGE.RIGHT ) ) )
				sideFactorL = 0;

			if ( originFace.getAdjacentFace( Face.EDGE.RIGHT ).hasZeroWeight )
				sideFactorL = 0;
		}

		if ( originFace.getAdjacentFace( Face.EDGE.TOP ) != null )
		{
			if ( originFace.isOnSamePlane( originFace.getAdjacentFace( Face.EDGE.TOP ) ) )
				sideFactorB = 0;

			if ( originFace.getAdjacentFace( Face.EDGE.TOP ).hasZeroWeight )
				sideFactorB = 0;
		}

		if ( originFace.getAdjacentFace( Face.EDGE.BOTTOM ) != null )
		{
			if ( originFace.isOnSamePlane( originFace.getAdjacentFace( Face.EDGE.BOTTOM ) ) )
				sideFactorR = 0;

			if ( originFace.getAdjacentFace( Face.EDGE.BOTTOM ).hasZeroWeight )
				sideFactorR = 0;
		}

		// Only edges the character is close to take part; factors below the threshold become 0.
		if ( sideFactorL < cameraLevelSettings.sideFactorThreshold )
			sideFactorL = 0;

		if ( sideFactorB < cameraLevelSettings.sideFactorThreshold )
			sideFactorB = 0;

		if ( sideFactorR < cameraLevelSettings.sideFactorThreshold )
			sideFactorR = 0;

		if ( sideFactorD < cameraLevelSettings.sideFactorThreshold )
			sideFactorD = 0;


		// Each neighbour adds the halfway vector between its normal and this face's normal,
		// weighted by closeness; for normals (0,0,-1) and (1,0,0) that is (.5,0,-.5), which tilts
		// the view over the edge.
		cameraTargetLine = getEdgeAverageNormal( originFace, Face.EDGE.LEFT, normal ) * sideFactorD;
		cameraTargetLine += getEdgeAverageNormal( originFace, Face.EDGE.RIGHT, normal ) * sideFactorL;
		cameraTargetLine += getEdgeAverageNormal( originFace, Face.EDGE.TOP, normal ) * sideFactorB;
		cameraTargetLine += getEdgeAverageNormal( originFace, Face.EDGE.BOTTOM, normal ) * sideFactorR;

		// With no close neighbour, or while the character is dead, the line is just the face
		// normal; otherwise the face normal is added at reduced weight.
		if ( cameraTargetLine == Vector3.zero || ch.deadTimer > 0 )
			cameraTargetLine = normal;
		else
			cameraTargetLine += normal / cameraLevelSettings.weightOfcurrentFaceDivider;

		// Keeps the line in the XY plane for the one level with this name.
		if ( GameController.instance.level.gameObject.name == "the fall" )
		{
			cameraTargetLine.z = 0;
		}

		if ( ch.deadTimer > 0 )
		{
			// For these deaths the line points mostly along the face's -Z, leaning toward the
			// direction of the character's local position, turned by the face's rotation.
			if ( ch.hasBeenCrushed && !ch.hasBeenCrushedOnRollingCube ||
				 ch.hasDiedOn3DSpikes )
			{
				Vector3 toward = new Vector3( 0, 0, -20 );
				Vector3 pp = GameController.instance.character.transform.localPosition;
				pp.Normalize();
				pp *= 14;
				toward += pp;
				toward = GameController.instance.characterMovingObject.currentFace.transform.rotation * toward;
				cameraTargetLine = toward;
			}
		}

		// A face flagged to shift the camera replaces everything above with its normal plus an
		// offset turned by the character's 3D rotation.
		if ( GameController.instance.characterMovingObject.currentFace.shiftCamera )
		{
			Vector3 v = GameController.instance.characterMovingObject.currentFace.shiftCameraPos;
			v = GameController.instance.character.getCharacter3D().transform.rotation * v;
			cameraTargetLine = normal + v;	
		}

		// FORCE LINE
		if ( cameraLevelSettings.useForcedTarget )
		{
			// The line runs from the target back toward the camera's current position, so looking
			// along its negative keeps the target in view.
			if ( cameraLevelSettings.target != null )
			{
				cameraTargetLine = - ( cameraLevelSettings.target.transform.position - Camera.main.transform.position );
			}
			else
			{
				cameraTargetLine = - ( cameraLevelSettings.targetPoint - Camera.main.transform.position );
			}
		}


		// Must be unit length, because every position below is this line times distance.
		cameraTargetLine.Normalize();


		// desiredPos only feeds the two height limits; when a limit applies, the target line is
		// re-aimed from the character to the clamped point.
		Vector3 desiredPos = Vector3.zero;
		if ( cameraLevelSettings.useForcedPosition )
		{
			if ( cameraLevelSettings.target != null )
			{
				desiredPos = cameraLevelSettings.target.transform.position + cameraTargetLine * cameraLevelSettings.distance;
			}
			else
			{
				desiredPos =cameraLevelSettings.targetPoint + cameraTargetLine * cameraLevelSettings.distance;
			}
		}
		else
		{
			desiredPos = ch.getCharacter3D().transform.position + cameraTargetLine * cameraLevelSettings.distance;
		}

		if ( GameController.instance.level.useCameraMin && desiredPos.y < GameController.instance.level.cameraMin )
		{
			desiredPos = new Vector3( desiredPos.x, GameController.instance.level.cameraMin, desiredPos.z );
			cameraTargetLine = desiredPos - ch.getCharacter3D().transform.position;
			cameraTargetLine.Normalize();
		}

		if (  GameController.instance.level.useCameraMax && desiredPos.y > GameController.instance.level.cameraMax )
		{
			desiredPos = new Vector3( desiredPos.x, GameController.instance.level.cameraMax, desiredPos.z );
			cameraTargetLine = desiredPos - ch.getCharacter3D().transform.position;
			cameraTargetLine.Normalize();
		}
	 
		// Eases the current line by a 1/targetEasingValue share of the gap per tick; renormalizing
		// keeps it unit length as the blend shortens it.
		cameraCurrentLine += ( cameraTargetLine - cameraCurrentLine ) / cameraLevelSettings.targetEasingValue;
		cameraCurrentLine.Normalize();


		// 2D physics gravity is taken into world space through the current face's transform; its
		// negative, eased by a ninth per tick, becomes the camera's up vector.
		Vector3 gravity = new Vector3( Physics2D.gravity.x, Physics2D.gravity.y, 0 );
		gravity = originFace.transform.TransformVector( gravity );
		gravity.Normalize();
		gravityTarget += ( -gravity - gravityTarget ) / 9f;

		// With a forced target the rotation is set here, before the early returns below.
		if ( cameraLevelSettings.useForcedTarget )
		{
			if ( cameraLevelSettings.useGravityForTarget )
			{
				quaternionTarget = Quaternion.LookRotation( -cameraCurrentLine, gravityTarget );
			}
			else
			{
				quaternionTarget = Quaternion.LookRotation( -cameraCurrentLine, cameraLevelSettings.upVectorForTarget );
			}
			Camera.main.transform.rotation = quaternionTarget;
		}


		// Candidate positions lie along the eased line and the target line; the one nearer the
		// previous target position wins, and at positionEasingValue 1 the eased line is always
		// used.
		if ( !cameraLevelSettings.useForcedPosition )
		{
			Vector3 testC = ch.getCharacter3D().transform.
				position + cameraCurrentLine * cameraLevelSettings.distance ;

			Vector3 testT = ch.getCharacter3D().transform.
				position + cameraTargetLine * cameraLevelSettings.distance ;

			if ( ( cameraTargetPosition - testC ).sqrMagnitude <
				( cameraTargetPosition - testT ).sqrMagnitude ||
				cameraLevelSettings.positionEasingValue == 1 )
			{
				cameraTargetPosition = testC;
			}
			else
			{
				cameraTargetPosition = testT;
			}
		}
		else
		{
			cameraTargetPosition = cameraLevelSettings.forcedPosition;
		}


		// Moves the camera by a 1/positionEasingValue share of the gap each tick.
		Camera.main.transform.position += ( cameraTargetPosition - Camera.main.transform.position ) / cameraLevelSettings.positionEasingValue;


		// These named levels override the position and look at the character with world up, then
		// return, skipping the rotation and shake steps.
		if ( GameController.instance.level.gameObject.name == "Qbert" || GameController.instance.level.gameObject.name == "Qbert 2" )
		{
			Camera.main.transform.position = ch.getCharacter3D().transform.position + new Vector3( .5f, .4f, .5f ) * cameraLevelSettings.distance;
			Camera.main.transform.LookAt( ch.getCharacter3D().transform.position, new Vector3( 0, 1, 0 ) );
			return;
		}


		if ( GameController.instance.level.gameObject.name == "corridor" )
		{
			Camera.main.transform.position = ch.getCharacter3D().transform.position + new Vector3( 0, .5f, -.35f ) * cameraLevelSettings.distance;
			Camera.main.transform.LookAt( ch.getCharacter3D().transform.position, new Vector3( 0, 1, 0 ) );
			return;
		}		

		// Without a forced target, the camera looks back along the eased line with its up opposite
		// gravity.
		if ( !cameraLevelSettings.useForcedTarget )
		{
			quaternionTarget = Quaternion.LookRotation( -cameraCurrentLine, gravityTarget );
			Camera.main.transform.rotation = quaternionTarget;
		}

		// Rumble restarts a .1 shake on every fourth tick of rumbleTimer: 4, 8, 12 and so on.
		if ( rumbleTimer > 0 )
		{
			if ( rumbleTimer % 4 == 0 )
				screenShake( .1f, .1f, .1f );

			rumbleTimer++;		
		}

		// Shake offsets oscillate as the phase advances .7 per tick while the amplitudes decay by
		// .92; from .1 they fall to .01 after about 28 ticks, which ends the shake.
		if ( screenShakeValue > 0 )
		{
			Camera.main.transform.position += new Vector3( Mathf.Cos( screenShakeValue ) * xShake, Mathf.Sin( screenShakeValue ) * yShake, Mathf.Cos( screenShakeValue ) * zShake );
			screenShakeValue += .7f;
			xShake *= .92f;
			yShake *= .92f;
			zShake *= .92f;

			if ( Mathf.Abs( xShake ) <= .01f && Mathf.Abs( yShake ) <= .01f && Mathf.Abs( zShake ) <= .01f )
				screenShakeValue = 0;
		}
	}

	/// <summary>
	/// Returns the average of the given normal and the adjacent face's world normal, computed from
	/// its corners as in FixedUpdate, or zero when there is no neighbour; the result is not
	/// normalized, so it shortens as the two faces diverge.
	/// </summary>
	private Vector3 getEdgeAverageNormal( Face face, Face.EDGE edge, Vector3 faceNormal )
	{
		Face edgeAdjacentFace = face.getAdjacentFace( edge );
		if ( edgeAdjacentFace == null )
			return Vector3.zero;

		Vector3[] edgeAdjacentFaceVertices = edgeAdjacentFace.logicVertices;
		Vector3 etl = new Vector3( edgeAdjacentFaceVertices[0].x, edgeAdjacentFaceVertices[0].y );
		Vector3 etr = new Vector3( edgeAdjacentFaceVertices[3].x, edgeAdjacentFaceVertices[3].y );
		Vector3 ebr = new Vector3( edgeAdjacentFaceVertices[2].x, edgeAdjacentFaceVertices[2].y );

		Vector3 evectorA = etr - etl;
		Vector3 evectorB = ebr - etl;

		evectorA = edgeAdjacentFace.transform.TransformVector( evectorA );
		evectorB = edgeAdjacentFace.transform.TransformVector( evectorB );

		Vector3 ecrossed = new Vector3( evectorA.y * evectorB.z - evectorA.z * evectorB.y, evectorA.z * evectorB.x - evectorA.x * evectorB.z, evectorA.x * evectorB.y - evectorA.y * evectorB.x );

		ecrossed.Normalize();

		return ( faceNormal + ecrossed ) / 2;
	}

	/// <summary>
	/// FixedUpdate rebuilds cameraTargetLine every tick, so the flip lasts only until then unless
	/// resetTargetLine first copies it to the current line.
	/// </summary>
	public void reverseTargetLine()
	{
		cameraTargetLine *= -1;
	}

	/// <summary>
	/// Snaps the eased line to the target line, skipping the easing.
	/// </summary>
	public void resetTargetLine()
	{
		cameraCurrentLine = cameraTargetLine;
	}

	/// <summary>
	/// Restarts the shake with these amplitudes and phase 1, replacing any shake in progress.
	/// </summary>
	public void screenShake( float x, float y, float z )
	{
		xShake = x;
		yShake = y;
		zShake = z;

		screenShakeValue = 1;
	}

	/// <summary>
	/// Passing true starts rumble only if it is not already running, so repeated calls do not reset
	/// its count; false stops new shakes but lets a running one decay.
	/// </summary>
	public void setRumble( bool rumble )
	{
		if ( rumble )
		{
			if ( rumbleTimer == 0 )
				rumbleTimer = 1;
		}
		else
		{
			rumbleTimer = 0;
		}
	}
}
