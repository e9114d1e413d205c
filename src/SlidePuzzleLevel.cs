/*
 * Drives the buttons of a sliding-block level whose blocks are Polyhedron children of the level
 * object. On the first fixed step, every face button is switched on or off according to
 * buttonCanPushCube. That check refuses if another block shares the pushed block's line; otherwise
 * it predicts positions after a push along the button face's forward axis and tests how they line
 * up in x and z. moveTimer is a step counter that runs only after something sets it above zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlidePuzzleLevel : MonoBehaviour
{
	private bool hasInit = false;
	
	public enum AXIS
	{
		X,
		Y,
		Z
	}
	public int moveTimer = 0;
	// Use this for initialization
	void Start () {
		
	}
	
	private void FixedUpdate()
	{
		if (!hasInit)
		{
			// Buttons are first evaluated on the first fixed step, not in Start.
			updateButtons();
			hasInit = true;
		}
			
		// Once set above zero, the timer adds one per fixed step and drops back to 0 on reaching
		// 55. Set to 1, it is idle again 54 steps later.
		if (moveTimer > 0)
		{
			moveTimer++;
			if (moveTimer == 55)
				moveTimer = 0;
		}
	}

	/// <summary>
	/// The axis is the first of x, y, z whose offset is larger than 0.1 in size, or X if none is.
	/// Another active child joins when its other two coordinates are within 0.1 of p's. The list
	/// always starts with p, so a count of 1 means no others.
	/// </summary>
	public static List<Polyhedron> findOthersOnSameLine(Polyhedron p, Vector3 offset)
	{
		List<Polyhedron> othersOnSameLine = new List<Polyhedron>();
		othersOnSameLine.Add(p);
		// check other bricks that are on the same line
		for (int i=0; i<GameController.instance.level.gameObject.transform.childCount; i++)
		{
			GameObject otherBoxGO = GameController.instance.level.gameObject.transform.GetChild(i).gameObject;
			if (otherBoxGO == p.gameObject)
				continue;
			if (!otherBoxGO.activeInHierarchy)
				continue;
            AXIS axis = AXIS.X;
            if (Mathf.Abs(offset.x) > 0.1f)
                axis = AXIS.X;
            else if (Mathf.Abs(offset.y) > 0.1f)
                axis = AXIS.Y;
            else if (Mathf.Abs(offset.z) > 0.1f)
                axis = AXIS.Z;

			if (axis == AXIS.X) // horizontal
			{
				if (Mathf.Abs(otherBoxGO.transform.position.y - p.transform.position.y) < .1f)
				{
					if (Mathf.Abs(otherBoxGO.transform.position.z - p.transform.position.z) < .1f)
					{
						othersOnSameLine.Add(otherBoxGO.GetComponent<Polyhedron>());
					}
				}
			}
			else if (axis == AXIS.Y)
			{
				if (Mathf.Abs(otherBoxGO.transform.position.x - p.transform.position.x) < .1f)
				{
					if (Mathf.Abs(otherBoxGO.transform.position.z - p.transform.position.z) < .1f)
					{
						othersOnSameLine.Add(otherBoxGO.GetComponent<Polyhedron>());
					}
				}
			}
			else if (axis == AXIS.Z)
			{
				if (Mathf.Abs(otherBoxGO.transform.position.y - p.transform.position.y) < .1f)
				{
					if (Mathf.Abs(otherBoxGO.transform.position.x - p.transform.position.x) < .1f)
					{
						othersOnSameLine.Add(otherBoxGO.GetComponent<Polyhedron>());
					}
				}
			}
		}
		return othersOnSameLine;
	}
	
	/// <summary>
	/// Uses the SlidePuzzleLevel on the level object and skips faces with no button.
	/// </summary>
	public void updateButtons()
	{
		for (int i=0; i<GameController.instance.level.faces.Count; i++)
		{
			if (GameController.instance.level.faces[i].button != null)
			{
				if (GameController.instance.level.gameObject.GetComponent<SlidePuzzleLevel>().buttonCanPushCube(GameController.instance.level.faces[i].button))
					GameController.instance.level.faces[i].button.activate();
				else
					GameController.instance.level.faces[i].button.deactivate();
			}
		}
	}

	public bool buttonCanPushCube(Button button)
	{
		// The block is the parent of the button's face, and the push runs along that face's
		// forward axis.
		Polyhedron p = button.face.transform.parent.gameObject.GetComponent<Polyhedron>();
		Vector3 dirVec = button.face.transform.forward;
		List<Polyhedron> others = findOthersOnSameLine(p, dirVec);
		if (others.Count > 1) // if any other, dont push
		{
			return false;
		}
		
		// Holds one predicted position per active Polyhedron child, in child order, with only the
		// pushed block moved 10 units along dirVec. Unfilled slots stay at zero.
		Vector3[] newPos = new Vector3[3]; // after push, i predict this nbewPos
		int current = 0;
		for (int i=0; i<GameController.instance.level.transform.childCount; i++)
		{
			GameObject child = GameController.instance.level.transform.GetChild(i).gameObject;
			if (!child.activeInHierarchy)
				continue;
			if (child.GetComponent<Polyhedron>() == null)
				continue;
			newPos[current] = child.transform.position;
			for (int k=0; k<others.Count; k++)
			{
				if (child == others[k].gameObject) // compute after push
				{
					newPos[current] += dirVec * 10;
					break;
				}
			}
			current++;
		}
		// The push is refused if any predicted position differs from every other by at least 0.1
		// in both x and z. For (0,0,0), (10,0,0) and (10,0,10), each position shares x or z with
		// another, so that push is allowed; y is never compared.
		for (int i=0; i<3; i++)
		{
			bool accept = true;
			for (int j=0; j<3; j++)
			{
				if (i==j)
					continue;
				if (Mathf.Abs(newPos[i].x-newPos[j].x) < 0.1f || Mathf.Abs(newPos[i].z-newPos[j].z) < .1f)
				{
					accept = false;
					break;
				}
			}
			if (accept)
			{
				return false;
			}
		}
		// here means u can slide
		return true;
	}
}
