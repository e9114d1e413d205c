/*
 * Moves a blade along a chain of BladePathTile tiles on its MovingObject's current face and
 * bounces it back at the ends. Each FixedUpdate advances the sprite animation, finds the tile
 * under the blade, steps toward the tile's middle point and then toward its end or start depending
 * on reverse, flipping reverse once that point is passed. Leaving the path restores the face and
 * position last recorded on a path tile.
 */
using UnityEngine;
using System;

public class Blade : MonoBehaviour
{
	public LayerMask collisionMask;
	public Sprite[] sprites;

	private SpriteRenderer sr;
	private int timer = 0;

	public bool hasReachedMiddle;
	private int xT_last;
	private int yT_last;
	private Vector3 position_last;
	private Face face_last;
	public bool reverse;

	/// <summary>
	/// Each step moves speed/12.8, here about 0.047 units.
	/// </summary>
	private float speed = 0.6f;

	[ContextMenu("Sort Frames by Name")] 
	void DoSortFrames() 
	{ 
		Array.Sort(this.sprites,
			delegate(Sprite a, Sprite b) {
				return a.name.CompareTo(b.name);
			}
		);
		Debug.Log(this.gameObject.name+".frames have been sorted alphabetically."); 
	}

	// Use this for initialization
	void Start ()
	{
		this.sr = this.GetComponentInChildren<SpriteRenderer>();
	}

	public GameObject getTile()
	{
		// Shifts by half the face size so the face's left or bottom edge maps to tile 0, and flips
		// y so row 0 is at the top.
		int xT = (int)((this.transform.localPosition.x+this.gameObject.GetComponent<MovingObject>().currentFace.quadScale/2)/Face.tileSizeInMeters);
		int yT = this.gameObject.GetComponent<MovingObject>().currentFace.H-1 - (int)((this.transform.localPosition.y+this.gameObject.GetComponent<MovingObject>().currentFace.quadScale/2)/Face.tileSizeInMeters);
		
		return this.gameObject.GetComponent<MovingObject>().currentFace.getTile(xT, yT);
	}
	
	void FixedUpdate ()
	{
		if (EditorController.editorMode)
			return;

		// The sprite keeps animating even on a crushed face.
		this.sr.sprite = this.sprites[this.timer%this.sprites.Length];
		this.timer++;


		if (this.gameObject.GetComponent<MovingObject>().currentFace.isCrushed)	
			return;

		float xP = (this.transform.localPosition.x+this.gameObject.GetComponent<MovingObject>().currentFace.quadScale/2)/Face.tileSizeInMeters;
		float yP = this.gameObject.GetComponent<MovingObject>().currentFace.H-1 - (int)((this.transform.localPosition.y+this.gameObject.GetComponent<MovingObject>().currentFace.quadScale/2)/Face.tileSizeInMeters);

		int xT = (int)Mathf.Floor(xP);
		int yT = (int)Mathf.Floor(yP);

		if(xT < 0)
		{
			xT = 0; 
		}
		if(yT < 0)
		{
			yT = 0;
		}
		// Clamps keep the indices inside the face before the tile lookup.
		if(xT > this.gameObject.GetComponent<MovingObject>().currentFace.W-1)
		{
			xT = this.gameObject.GetComponent<MovingObject>().currentFace.W-1;
		}
		if(yT > this.gameObject.GetComponent<MovingObject>().currentFace.W-1)
		{
			yT = this.gameObject.GetComponent<MovingObject>().currentFace.W-1;
		}

		// Entering a new tile means its middle point must be reached again.
		if (xT != this.xT_last || yT != this.yT_last)
		{
			this.hasReachedMiddle = false;
		}

		this.xT_last = xT;
		this.yT_last = yT;

		BladePathTile tile = null;
		GameObject t = this.gameObject.GetComponent<MovingObject>().currentFace.getTile(xT, yT);
		if (t != null)
		{
			tile = t.GetComponent<BladePathTile>();
		}
		
		if (tile != null)
		{
			// Saved as the position and face to restore if the blade later lands outside the path.
			this.position_last = this.transform.localPosition;
			this.face_last = this.gameObject.GetComponent<MovingObject>().currentFace;
			
			if (tile.middle != null && !this.hasReachedMiddle)
			{
				Vector3 dir = tile.middle.position-this.transform.position;
				dir.Normalize();
				this.transform.position += dir/12.8f*this.speed;
				
				if (this.reverse)
				{
					Vector3 midToStartDir = tile.middle.position-tile.end.position;
					midToStartDir.Normalize();
					// A value under 0.5 is taken as having passed the middle; the blade then snaps
					// onto it.
					if (Face.dotProd(dir, midToStartDir) < 0.5f)
					{
						this.hasReachedMiddle = true;
						this.transform.position = tile.middle.position;
					}
				}else
				{
					Vector3 midToEndDir = tile.middle.position-tile.start.position;
					midToEndDir.Normalize();
					if (Face.dotProd(dir, midToEndDir) < 0.5f)
					{
						this.hasReachedMiddle = true;
						this.transform.position = tile.middle.position;
					}
				}
			}else
			{
				if (this.reverse)
				{
					Vector3 dirToStart = tile.start.position-this.transform.position;
					dirToStart.Normalize();
					
					Vector3 endToStartDir = tile.start.position-tile.end.position;
					endToStartDir.Normalize();
					// Passing the start turns the blade around, though this step still moves
					// toward the start.
					if (Face.dotProd(dirToStart, endToStartDir) < 0.5f)
					{
						this.reverse = !this.reverse;
					}

					this.transform.position += dirToStart/12.8f*this.speed;
				}else
				{
					Vector3 dirToEnd = tile.end.position-this.transform.position;
					dirToEnd.Normalize();
					
					Vector3 startToEndDir = tile.end.position-tile.start.position;
					startToEndDir.Normalize();
					if (Face.dotProd(dirToEnd, startToEndDir) < 0.5f)
					{
						this.reverse = !this.reverse;
					}
					this.transform.position += dirToEnd/12.8f*this.speed;
				}
			}
		}else
		{
			// Off the path: turn around and return to the last recorded face and position.
			this.reverse = !this.reverse;
			this.gameObject.GetComponent<MovingObject>().switchFace(this.face_last, false);
			this.transform.localPosition = this.position_last;
		}
	}
}
