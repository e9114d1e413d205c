/*
 * Scrolls a parallax background of animated cube sprites from the main camera's movement. Start
 * sizes the area from the screen aspect ratio and spawns the cubes; each FixedUpdate turns the
 * change in camera position and CameraController line into a scroll step, shifts this object by it
 * and wraps it, then updateCubes moves both cube layers. scrollValue and paralaxFactor are written
 * in FixedUpdate before updateCubes reads them in the same step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Background : MonoBehaviour
{
	public Sprite[] smallCubesSprites;
	public Sprite[] bigCubesSprites;

	public GameObject smallCube_pref;
	public GameObject bigCube_pref;

	public int TOTAL_SMALL_CUBES = 40;
	public int TOTAL_BIG_CUBES = 10;

	private Vector3 scrollValue;
	private float paralaxFactor;
	private Vector3 lastCameraPos;
	private Vector3 lastCameraLine;
	private GameObject[] backCubes;
	private GameObject[] frontCubes;
	private float width;
	private float height;
	private int timer;

	/// <summary>
	/// Sorting by name from the Inspector makes the array order, and so the animation frame order,
	/// follow the sprite names.
	/// </summary>
	[ContextMenu("Sort Frames by Name")] 
	void DoSortFrames() 
	{ 
		Array.Sort(this.smallCubesSprites,
			delegate(Sprite a, Sprite b) {
				return a.name.CompareTo(b.name);
			}
		);
		Array.Sort(this.bigCubesSprites,
			delegate(Sprite a, Sprite b) {
				return a.name.CompareTo(b.name);
			}
		);
		Debug.Log(this.gameObject.name+".frames have been sorted alphabetically."); 
	}

	// Use this for initialization
	void Start ()
	{
		// The area is treated as 640 units wide, so height keeps the screen ratio; for 1136x640
		// this gives 1136.
		float whRatio = (float)Screen.height / (float)Screen.width;
		this.height = 640*whRatio;

		createCubes();
	}
	
	void FixedUpdate ()
	{
		CameraController CC = Camera.main.GetComponent<CameraController>();
		Vector3 cameraLine = CC.cameraCurrentLine;
		// The factor is 1 while the camera line is still and drops toward 0 as it moves; a line
		// change of 0.002 gives 0.3, then 0.7 after inverting.
		paralaxFactor = (cameraLine-lastCameraLine).magnitude*150;
		if (paralaxFactor>1)
		{
			paralaxFactor = 1;
		}
		paralaxFactor = 1-paralaxFactor;

		Vector3 cameraPos = Camera.main.transform.position*30;
		// Scrolling opposes camera motion, scaled by 30.
		scrollValue = -(cameraPos - lastCameraPos);
		if (Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition)
		{
			// With forced positions the step comes from the camera line instead, with the opposite
			// sign.
			scrollValue = (cameraLine-lastCameraLine)*1500;
		}
		// A still line gives 0.4 of the step; a fast-moving line gives the full step.
		scrollValue*=1-paralaxFactor*0.6f;

		if (GameController.instance.character!=null && GameController.instance.character.getCharacter3D()!=null)
		{
			// Converts the step into the 3D character's local frame so the scroll follows its
			// orientation.
			scrollValue = GameController.instance.character.getCharacter3D().transform.InverseTransformVector(scrollValue);
		}

		lastCameraPos = cameraPos;
		lastCameraLine = cameraLine;
		
		this.transform.localPosition += new Vector3(scrollValue.x, scrollValue.y, 0);
		
		// Jumps by 1440 when x goes below -400 or above 1840.
		if (this.transform.localPosition.x+720<320)
		{
			this.transform.localPosition += new Vector3(1440, 0, 0);
		}
		if (this.transform.localPosition.x-1440-720>-320)
		{
			this.transform.localPosition += new Vector3(-1440, 0, 0);
		}
		// Jumps by 2272 when y goes below -2840 or above 568.
		if (this.transform.localPosition.y+1136*2+1136<568)
		{
			this.transform.localPosition += new Vector3(0, 1136*2, 0);
		}
		if (this.transform.localPosition.y-1136>-568)
		{
			this.transform.localPosition += new Vector3(0, -1136*2, 0);
		}

		updateCubes();
		timer++;
	}

	private void createCubes()
	{
		this.backCubes = new GameObject[TOTAL_SMALL_CUBES];
		this.frontCubes = new GameObject[TOTAL_BIG_CUBES];

		for (int i = 0; i<TOTAL_SMALL_CUBES; i++)
		{
			this.backCubes[i] = UnityEngine.Object.Instantiate(smallCube_pref) as GameObject;
			this.backCubes[i].name = "cube small";
			// Both layers are parented under the small prefab's parent.
			this.backCubes[i].transform.SetParent(smallCube_pref.transform.parent);

			this.backCubes[i].transform.rotation = this.transform.rotation;
			// Cubes start at random spots in a 640-wide, height-tall box centred on the origin.
			this.backCubes[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-320, 320), UnityEngine.Random.Range(-this.height/2, this.height/2), 0);
			this.backCubes[i].transform.localScale = new Vector3(1,1,1);
		}

		for (int i = 0; i<TOTAL_BIG_CUBES; i++)
		{
			this.frontCubes[i] = UnityEngine.Object.Instantiate(bigCube_pref) as GameObject;
			this.frontCubes[i].name = "cube big";
			this.frontCubes[i].transform.SetParent(smallCube_pref.transform.parent);

			this.frontCubes[i].transform.rotation = this.transform.rotation;
			this.frontCubes[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-320, 320), UnityEngine.Random.Range(-this.height/2, this.height/2), 0);
			this.frontCubes[i].transform.localScale = new Vector3(1,1,1);
		}

		// The prefabs serve only as templates and are hidden after copying.
		smallCube_pref.SetActive(false);
		bigCube_pref.SetActive(false);
	}

	private void updateCubes()
	{
		for (int i = 0; i<TOTAL_SMALL_CUBES; i++)
		{
			// The frame advances every 6 fixed steps through 10 sprites, so each array needs at
			// least 10 entries.
			this.backCubes[i].GetComponent<Image>().sprite = smallCubesSprites[timer/6%10];
			this.backCubes[i].transform.localPosition += new Vector3(scrollValue.x, scrollValue.y, 0)*(1+paralaxFactor*0.7f);
			checkOnScreen(this.backCubes[i]);
			
			// Big cubes are updated in the small-cube loop, so only indices below
			// TOTAL_SMALL_CUBES are reached. A higher parallax factor moves big cubes faster than
			// small ones, giving depth.
			if (i<TOTAL_BIG_CUBES)
			{
				this.frontCubes[i].GetComponent<Image>().sprite = bigCubesSprites[timer/6%10];
				this.frontCubes[i].transform.localPosition += new Vector3(scrollValue.x, scrollValue.y, 0)*(1+paralaxFactor*2.2f);
				checkOnScreen(this.frontCubes[i]);
			}
		}
	}

	private void checkOnScreen(GameObject go)
	{
		// Wraps a cube to the opposite edge and keeps its overshoot, using a 330 horizontal and
		// height/2+10 vertical bound; x=335 becomes -325.
		float width = 330f;
		float height = this.height/2+10;
		if (go.transform.localPosition.x>width)
		{
			float dif = go.transform.localPosition.x-width;
			go.transform.localPosition = new Vector3((-width+dif), go.transform.localPosition.y, go.transform.localPosition.z);
		}else if (go.transform.localPosition.x<-width)
		{
			// For x=-340, dif is 10 and the cube lands at 320.
			float dif = -width+(-go.transform.localPosition.x);
			go.transform.localPosition = new Vector3((width-dif), go.transform.localPosition.y, go.transform.localPosition.z);
		}

		if (go.transform.localPosition.y>height)
		{
			float dif = go.transform.localPosition.y-height;
			go.transform.localPosition = new Vector3(go.transform.localPosition.x, (-height+dif), go.transform.localPosition.z);
		}else if (go.transform.localPosition.y<-height)
		{
			float dif = -height+(-go.transform.localPosition.y);
			go.transform.localPosition = new Vector3(go.transform.localPosition.x, (height-dif), go.transform.localPosition.z);
		}
	}
}
