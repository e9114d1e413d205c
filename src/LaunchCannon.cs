/*
 * Runs a cannon that swallows the character when it stands near the mouth on the cannon's face
 * with the cannon upright on screen. It then plays a frame-timed animation, launches a 3D
 * rigidbody for the character and makes the camera follow it. suckInTimer marks a running sequence
 * and shootTimer the flight after it. The trigger check runs only while both are 0.
 */
using UnityEngine;
using System;

public class LaunchCannon : MonoBehaviour {

	public Transform suckInPoint;
	public Transform launchPoint;
	public BoxCollider2D topCollider;
	public Sprite[] sprites;

	private SpriteRenderer sr;
	public Face face;
	
	private int suckInTimer = 0;
	private int frame = 0;
	private int frameTimer = 0;
	private Vector3 launchVector;

	private int shootTimer;
	private Vector3 followVector = new Vector3(0f,0f,0f);

	void Start () {
		sr = GetComponentInChildren<SpriteRenderer>();
		bool isHighCannon = GameController.instance.level.gameObject.name == "cannon_new";
		// The level named "cannon_new" uses a smaller launch vector, which shoot turns from local
		// into world space.
		launchVector = new Vector3(0, 17, -41);
		if(isHighCannon)
			launchVector = new Vector3(0, 10, -38);
	}
	
	void FixedUpdate () {

		if(EditorController.editorMode)
		{
			return;
		}

		if(suckInTimer>0)
		{
			// On the first step the character is snapped to launchPoint in x and y, keeping its
			// depth, then frozen and hidden.
			if(suckInTimer==1)
			{
				GameController.instance.character.transform.position = new Vector3(
					launchPoint.position.x, 
					launchPoint.position.y, 
					GameController.instance.character.transform.position.z);			
				GameController.instance.character.setFrozen(true);
				GameController.instance.character.setVisible(false);
			}

			// Each branch sets how many steps a frame holds: 3 for frames 0-11 and 50-53, 5 for
			// 54-63 and 76, 9 for 39 and 44, and 60 for 38 and 77. Any other frame lasts one step.
			// Starting from frame 2, frame 3 is reached after three steps.
			if(frame>=0 && frame<12)
			{
				frameTimer++;
				if(frameTimer==3)
				{
					frameTimer=0;
					frame++;
				}
			}
			else if(frame==38)
			{
				frameTimer++;
				if(frameTimer==60)
				{
					frameTimer=0;
					frame++;
				}
			}
			else if(frame==39)
			{
				frameTimer++;
				if(frameTimer==9)
				{
					frameTimer=0;		
					frame++;
				}
			}
			else if(frame==44)
			{
				frameTimer++;
				if(frameTimer==9)
				{
					frameTimer=0;		
					frame++;
				}
			}
			else if(frame>=50 && frame<=53)
			{
				frameTimer++;
				if(frameTimer==3)
				{
					frameTimer=0;		
					frame++;
				}
			}
			else if(frame>=54 && frame<=63)
			{
				frameTimer++;
				if(frameTimer==5)
				{
					frameTimer = 0;
					frame++;
				}
			}
			else if(frame==76)
			{
				frameTimer++;
				if(frameTimer==5)
				{
					frameTimer=0;
					frame++;
				}
			}
			else if(frame==77)
			{
				frameTimer++;
				if(frameTimer==60)
				{
					frameTimer=0;
					frame++;
				}
			}
			else
			{
				frameTimer = 0;
				frame++;
			}

			if(suckInTimer == 9) SoundManager.getInstance().playSound("cannon enter", 0.6f, false, 8, false);
			
			suckInTimer++;

			// Sprites are indexed by frame-1, so frame 65 shows sprite 64 and fires. That frame
			// advances every step, so shoot runs once per sequence.
			if(frame-1 < sprites.Length)
			{
				sr.sprite = sprites[frame-1];
				if(frame-1==64)
				{
					shoot();
				}
			}

			// One step past the last sprite, the sequence ends and the idle sprite returns;
			// clearing shootTimer also stops the camera follow.
			if(frame-1 == sprites.Length)
			{
				shootTimer = 0;
				suckInTimer = 0;
				sr.sprite = sprites[0];
			}

		}
		else if(shootTimer==0 && GameController.instance.character.gameObject.GetComponentInChildren<SpriteRenderer>().enabled
		   && GameController.instance.characterMovingObject.currentFace == face)
		{
			Vector3 diff = suckInPoint.position - GameController.instance.character.transform.position;
			float sqrDistance = diff.sqrMagnitude;
			// Comparing squared lengths avoids a square root: the mouth must be within 1.3 units.
			if(sqrDistance < 1.3f * 1.3f)
			{
				if(isRightWayUp()) suckIn();
			}
		}

		if(shootTimer>0)
		{
			shootTimer++;

			// At step 34 the camera-to-flyer direction is fixed and scaled to 12 units. After that
			// the camera sits at that offset behind the flyer, so it trails at a constant 12 units
			// along an unchanging direction.
			if(GameController.instance.character.launchedCharacter3D!=null && shootTimer == 34)
			{			
				followVector = GameController.instance.character.launchedCharacter3D.gameObject.transform.position - Camera.main.transform.position;
				followVector.Normalize();
				followVector *= 12;
			}
				
			if(shootTimer > 34)
			{			
				if(GameController.instance.character.launchedCharacter3D == null)
				{
					//DESTROYING CANNONED CHARACTER
					shootTimer = 0;
				}
				else
				{					
					Camera.main.GetComponent<CameraController>().cameraLevelSettings.forcedPosition = 
						GameController.instance.character.launchedCharacter3D.gameObject.transform.position - followVector;
				}
			}	
		}
	}

	void suckIn()
	{	
		// Only a fresh sequence starts. The camera is forced 20 units back from the face, plus (3,
		// 12, 0) in the 3D character's local axes, and aimed at that character.
		if(suckInTimer==0)
		{
			suckInTimer=1;
			frame = 2;
			Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = true;
			Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = true;

			Camera.main.GetComponent<CameraController>().cameraLevelSettings.forcedPosition = 
				face.transform.position - face.transform.forward * 20 + 
					GameController.instance.character.getCharacter3D().transform.TransformVector(new Vector3(3, 12, 0));
			Camera.main.GetComponent<CameraController>().cameraLevelSettings.target = GameController.instance.character.getCharacter3D().gameObject;
			Camera.main.GetComponent<CameraController>().cameraLevelSettings.positionEasingValue = 17;
			Camera.main.GetComponent<CameraController>().cameraLevelSettings.targetEasingValue = 6;
		}
	}

	void shoot()
	{
		Vector3 faceUp = face.transform.TransformVector(transform.up);
		
		Matrix4x4 m = face.transform.localToWorldMatrix * this.transform.localToWorldMatrix;		
		Vector3 v = m.MultiplyVector(launchVector);

		GameController.instance.character.launchedCharacter3D = 
			Particles.getSharedInstance().addParticle(Particles.getSharedInstance().thiefCannonedParticles, 
			                                      0, new Vector3(0, 0, 0), null);

		GameController.instance.character.launchedCharacter3D.GetComponent<CharacterCannoned>().reset();
		
		GameController.instance.character.launchedCharacter3D.GetComponent<FallingParticle>().fall
				(GameController.instance.character.transform, GameController.instance.characterMovingObject.currentFace, new Vector3(0, 0, -0.7f), v, false);

		GameController.instance.character.launchedCharacter3D.GetComponent<Rigidbody>().velocity = v;
		GameController.instance.character.launchedCharacter3D.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;

		shootTimer = 1;

		// Adding the rendering_character layer shows the flyer to the main camera. Gravity becomes
		// twice the 2D gravity, rotated into the character's face.
		Camera.main.cullingMask |= 1 << LayerMask.NameToLayer("rendering_character");
		Physics.gravity = GameController.instance.character.GetComponent<MovingObject>().currentFace
			.transform.localToWorldMatrix.MultiplyVector(Physics2D.gravity * 2);
		GameController.instance.character.hasBeenLaunchedByCannon = true;

		Camera.main.GetComponent<CameraController>().cameraLevelSettings.target = GameController.instance.character.launchedCharacter3D.gameObject;
		Camera.main.GetComponent<CameraController>().cameraLevelSettings.positionEasingValue = 7;
		Camera.main.GetComponent<CameraController>().cameraLevelSettings.targetEasingValue = 1;

		SoundManager.getInstance().playSound("cannon", 0.85f, false, 8, false);
	}


	bool isRightWayUp()
	{

		// The cannon counts as upright when its z rotation matches the screen direction of the
		// face's up: exactly 0 for up, 179-181 for down, 89-91 for left, and strictly between 269
		// and 271 for right.
		EditorController.DIRECTION direction = EditorController.getScreenDirection(face, EditorController.DIRECTION.UP);

		if(direction == EditorController.DIRECTION.UP)
		{
			if(transform.localEulerAngles.z == 0) return true;
		}
		else if(direction == EditorController.DIRECTION.DOWN)
		{
			if(transform.localEulerAngles.z >= 179 && transform.localEulerAngles.z <= 181) return true;
		}
		else if(direction == EditorController.DIRECTION.LEFT)
		{
			if(transform.localEulerAngles.z >= 89 && transform.localEulerAngles.z <= 91) return true;
		}
		else if(direction == EditorController.DIRECTION.RIGHT)
		{
			if(transform.localEulerAngles.z > 269 && transform.localEulerAngles.z < 271) return true;
		}

		return false;
	}

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames()
	{
		// Frame numbers in FixedUpdate assume this name order.
		Array.Sort(sprites, (a, b) => a.name.CompareTo( b.name ));
		Debug.Log (gameObject.name + ".frames have been sorted alphabetically.");
	}
}
