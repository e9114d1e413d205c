/*
 * Animates a conveyor belt sprite and moves what rides on it. The character is registered in one
 * of its two belt slots while it overlaps the belt and is removed on exit. Objects carrying
 * StaticObjectOnConveyorBelt get the belt's velocity. On corner belts, such objects are also
 * pinned to a fixed fraction of the left-to-right span. On the level named "conveyor 2", both the
 * animation and the movement run 1.6 times faster.
 */
using UnityEngine;

public class ConveyorBelt : MonoBehaviour
{
	public Sprite[] sprites;
	SpriteRenderer sr;

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames()
	{
		System.Array.Sort( sprites, delegate(Sprite a, Sprite b) {
			return a.name.CompareTo(b.name);
		} );
		Debug.Log( this.gameObject.name + ".frames have been sorted alphabetically." );
	}

	// Use this for initialization
	void Start ()
	{
		sr = GetComponent <SpriteRenderer> ();

		// A corner whose parent is mirrored on x swaps its left and right points, so the
		// left-to-right span still runs the same way on screen.
		if (tag == "conveyor corner") {
			if(transform.parent.transform.localScale.x<0){
				Transform temp=leftPoint;
				leftPoint=rightPoint;
				rightPoint=temp;
			}
		}

		bool isLevel2 = GameController.instance.level.gameObject.name == "conveyor 2";

		if (isLevel2) {
			speedFactor = 1.6f;
		} else {
			speedFactor = 1f;		
		}


	}

	float speedFactor = 1;

	public Transform startPoint;
	public Transform endPoint;

	public Transform leftPoint;
	public Transform rightPoint;

	public bool reverse;
	public bool BType;
	public int timer=0;
	
	void FixedUpdate()
	{
		if (EditorController.editorMode) {
			return;		
		}

		// Worked case: 32 sprites, timer 10, speedFactor 1.6 gives 16. BType adds 16 for 32, which
		// wraps to 0. Reverse then gives 32-0-1=31.
		float frameF = timer*speedFactor;
		
		if(BType)frameF+=16;
		
		frameF%=sprites.Length;
		
		if(reverse)frameF=sprites.Length-frameF-1;
		
		int frame=(int)frameF;
			sr.sprite=sprites[frame];
		
		timer++;
		
		
	}

	void OnTriggerStay2D(Collider2D other) {
		
		if (EditorController.editorMode) {
			return;		
		}

		// While reviving, the character is taken off both belt slots.
		if (GameController.instance.character.reviveTimer > 0) {
			GameController.instance.character.conveyorBelt = null;
			GameController.instance.character.conveyorBelt2 = null;
			return;		
		}

		GameObject go = other.gameObject;

		// Fills the first free slot of two. A belt already in a slot is skipped, and a third
		// overlapping belt is ignored.
		if (go.tag == "character" && GameController.instance.character.disappearTimer == 0 && GameController.instance.character.conveyorBelt != this && GameController.instance.character.conveyorBelt2 != this) {
			if(GameController.instance.character.conveyorBelt==null)
			{
				GameController.instance.character.conveyorBelt=this;
				
			}
			else if(GameController.instance.character.conveyorBelt2==null)
			{
				GameController.instance.character.conveyorBelt2=this;
				
			}
		}

		if (go.GetComponent <StaticObjectOnConveyorBelt> () != null && go.GetComponent <StaticObjectOnConveyorBelt> ().enabled) {
		
			Vector2 velocity = getVelocity();

			float dist = rightPoint.localPosition.x - leftPoint.localPosition.x;
			// A negative value marks an object not yet placed on this belt. It records its
			// fraction along the span: with leftPoint at -2 and rightPoint at 2, dist is 4, and
			// local x 1 gives 3/4=0.75.
			if (go.GetComponent <StaticObjectOnConveyorBelt> ().xPosOnConveyor < 0) 
			{
				Vector3 localPos = go.transform.position;
				localPos = transform.InverseTransformPoint(localPos);
				float distFromLeft = localPos.x-leftPoint.transform.localPosition.x;
				
				go.GetComponent <StaticObjectOnConveyorBelt> ().xPosOnConveyor = Mathf.Abs(distFromLeft)/Mathf.Abs(dist);
			}
			else{

				bool overlap = GetComponent <PolygonCollider2D>() != null && GetComponent <PolygonCollider2D>().OverlapPoint(new Vector2(go.transform.position.x,go.transform.position.y));

				// Marks the object as being on a corner on first contact. After that, straight
				// belts stop setting its velocity.
				if(gameObject.tag=="conveyor corner" && go.GetComponent <StaticObjectOnConveyorBelt>().conveyorCornerTimer==0){
					go.GetComponent <StaticObjectOnConveyorBelt>().conveyorCornerTimer=1;
				}

				// While inside the corner's polygon, the object keeps its recorded fraction along
				// the span instead of drifting. Only its x along the belt is rewritten.
				if(gameObject.tag=="conveyor corner" && overlap)
				{
					go.GetComponent <MovingObject> ().velocity = (Vector3)velocity / 60.0f;
					
					Vector3 startLocalPoint=gameObject.transform.InverseTransformPoint(leftPoint.position);
					
					Vector3 newLocalPos=gameObject.transform.InverseTransformPoint(go.transform.position);
					
					newLocalPos.x=startLocalPoint.x+dist*go.GetComponent <StaticObjectOnConveyorBelt> ().xPosOnConveyor;
					
					newLocalPos=gameObject.transform.TransformPoint(newLocalPos);
					
					go.transform.position=newLocalPos;			
					
				}
				else if(go.GetComponent <StaticObjectOnConveyorBelt> ().conveyorCornerTimer==0){
					go.GetComponent <MovingObject> ().velocity = (Vector3)velocity / 60.0f;
				}
				

			}

		}
	}
	
	/// <summary>
	/// Clears whichever slot holds this belt, which frees it for another belt.
	/// </summary>
	void OnTriggerExit2D(Collider2D other) {
		GameObject go = other.gameObject;
		
		if (go.tag == "character") {
			if(GameController.instance.character.conveyorBelt==this)
			{
				GameController.instance.character.conveyorBelt=null;
			}
			
			if(GameController.instance.character.conveyorBelt2==this)
			{
				GameController.instance.character.conveyorBelt2=null;
			}
		}
	}

	/// <summary>
	/// Direction from startPoint to endPoint, scaled to 4.7 units, or 7.52 on the faster level.
	/// Start and end points at the same position give a zero vector.
	/// </summary>
	public Vector2 getVelocity()
	{
		Vector2 velocity = endPoint.position - startPoint.position;
		velocity.Normalize();
		velocity *= 4.7f * speedFactor;
		return velocity;
	}
}
