/*
 * Plays the gate's opening animation, unfreezes and shows the character midway, then deactivates
 * itself; in editor mode it holds one frame instead.
 */
using UnityEngine;
using System;

public class GateStart : MonoBehaviour {

	public Sprite[] startSprites;

	private SpriteRenderer sr;
	private int startTimer = 0;

	void Awake()
	{
		// When the last level was not exited, starting at 70 skips the first 35 frames and the
		// step-20 sound.
		if(!GlobalSettings.hasExitedLastLevel)
		{
			startTimer = 70;
			SoundManager.getInstance().playSound("gate appear_short", 0.5f, false, 8, false);
		}
	}

	void Start () {
		sr = GetComponentInChildren<SpriteRenderer>();
	}

	
	void FixedUpdate () {

		if(EditorController.editorMode)
		{
			sr.sprite = startSprites[28];
			return;
		}

		if(startTimer == 0)
			sr.enabled = false;
		else
			sr.enabled = true;
		
		// Each frame lasts two steps, so frame 50 comes up at steps 100 and 101 and the character
		// is released on both.
		if(startTimer/2 < startSprites.Length)
		{
			sr.sprite = startSprites[startTimer/2];
			if(startTimer/2 == 50) 
			{
				GameController.instance.character.setFrozen(false);
				GameController.instance.character.setVisible(true);
				GameController.instance.character.appearTimer = 1;
			}
		}
		else
		{
			gameObject.SetActive(false);
		}

		startTimer++;
		if(startTimer==20) SoundManager.getInstance().playSound("gate appear", 0.5f, false, 8, false);
	}

	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames()
	{
		Array.Sort(startSprites, (a, b) => a.name.CompareTo( b.name ));
		Debug.Log (gameObject.name + ".frames have been sorted alphabetically.");
	}

	public void resetForEditor()
	{
		gameObject.SetActive(true);
		// A count this high deactivates the gate on the next step if startSprites has fewer than
		// 500 frames.
		startTimer = 1000;
	}
}
