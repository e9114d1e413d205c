/*
 * Drives the 3D object shown while the character flies out of a cannon. Each physics tick it
 * advances a five-frame sprite cycle, and 140 ticks after reset it kills the character. A wall hit
 * after the first eight ticks ends the flight: the 2D character moves onto the hit wall's face at
 * the impact point, this object is deactivated, the camera is released and a face-plant plays.
 * Call reset before each launch so the tick count and rigidbody motion start from zero.
 */
using UnityEngine;

public class CharacterCannoned : MonoBehaviour
{
	public GameObject[] frames;

	private int timer=0;

	public void reset ()
	{
		setFrame (0);
		timer = 0;
		this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		this.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
	}

	private void setFrame(int f)
	{
		// Assumes frames holds at least five objects. Every index other than f is hidden, so
		// exactly one frame shows.
		for(int i=0;i<5;i++)
		{
			if(i!=f)
			{
				frames[i].SetActive(false);
			}
		}
		frames[f].SetActive(true);
	}

	void FixedUpdate ()
	{
		timer++;
		// One frame per three ticks, wrapping after five: timer 7 gives 7/3=2, frame 2; timer 15
		// gives 5%5=0.
		int frame = (timer/3)%5;
		setFrame (frame);

		// Exact match, so this fires once per launch.
		if(timer==140)
		{
			GameController.instance.character.die(null, false, false);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// Contacts during the first eight ticks after reset are ignored.
		if(timer>8)
		{
			collideWithWall(collision);
		}
	}

	void collideWithWall(Collision collision)
	{
		GameObject wallCollided = collision.gameObject;
		// Expects the hit collider to sit under a parent carrying the Face component. The impact
		// point is then taken in that parent's local frame.
		GameObject wallSprite = wallCollided.transform.parent.gameObject;

		Vector3 newPosition = wallSprite.transform.InverseTransformPoint (this.transform.position);
		GameController.instance.characterMovingObject.switchFace (wallSprite.GetComponent<Face>(), true);
		// Depth is dropped so the character lies on the face plane.
		GameController.instance.character.transform.localPosition = new Vector3 (newPosition.x, newPosition.y, 0);
		GameController.instance.character.setFrozen (false);
		GameController.instance.character.setVisible (true);
		// Deactivating stops FixedUpdate, so the tick-140 death cannot fire after a landing.
		gameObject.SetActive (false);
		GameController.instance.character.launchedCharacter3D = null;
		GameController.instance.character.hasBeenLaunchedByCannon = false;

		Camera.main.GetComponent<CameraController>().cameraLevelSettings.positionEasingValue=1;
		Camera.main.GetComponent<CameraController>().cameraLevelSettings.targetEasingValue=9;
		Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition=false;	
		Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget=false;
		Camera.main.GetComponent<CameraController>().screenShake (1,1,1);
		
		GameController.instance.character.facePlant ();
		GameController.instance.level.cannonLevelFacePlantTimer = 1;
		
		SoundManager.getInstance ().playSound ("face plant",0.7f);


		timer=0;
	}
}
