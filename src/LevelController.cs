/*
 * Sets up a level from its child polyhedra: it collects active faces, resolves faces lying on top
 * of each other, and builds a render texture with its camera. FixedUpdate then handles a
 * one-step-late setup, two cannon-level countdowns, re-crushing when cubesToTestCrushing has
 * entries, and adjacency recalculation when willRecalculateAdjacentFaces is set. FixedUpdate
 * clears the list, the flag and the first countdown once their work is done.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelController : MonoBehaviour {
	
	public List<Face> faces = new List<Face>();
	public List<Polyhedron> cubes = new List<Polyhedron>(); //it is used by the editor. saving cubes ref here saves time on the editor.	
	public List<Polyhedron> cubesToTestCrushing = new List<Polyhedron>(); //it is used by physics contact to detect space decreasing, and then crushing faces.
	public List<MovingObject> movingObjects = new List<MovingObject>();

	public List<List<BladePathTile>> bladeTileList = new List<List<BladePathTile>>();

	public bool useCameraMin = false;
	public float cameraMin = 10;
	public bool useCameraMax = false;
	public float cameraMax = 10;
	public float face2Dgap = 45;
	public bool willRecalculateAdjacentFaces;

	public List<Cannon> cannons = new List<Cannon>();
	public int gemsCollected = 0;
	public List<BreakableBlock> breakableBlocks = new List<BreakableBlock>();

	public Camera cameraForRenderTexture;
	public RenderTexture renderTexture;
	public static float RTSize = 1024;
	
	private int lateInitTimer = 0;

	public CameraController.CAMERA_LEVEL_SETTINGS cameraLevelSettings;

	public Exit exit; 
	public int totalBreakableBlocksBroken = 0;

	public int cannonLevelActivateSwitchTimer = 0;

	public int cannonLevelFacePlantTimer = 0;

	public bool flyingEnemiesCollideEachOthers = true;

	public float pressureSwitchSpeed = 1f;

	public float AR_SCALE = 0.024f;

	//bosses
	public Boss3D boss3D;

	//sound
	public SoundManager.MUSIC music;

	//collected shards per level
	public static List<string> collectedShardKeys = new List<string>(); //keep track of shards needing to disappear once they've been collected.

	void Awake()
	{
		// Shard keys survive only while hasExitedLastLevel is false, which FixedUpdate sets on the
		// level's second step.
		if (GlobalSettings.hasExitedLastLevel) {
			collectedShardKeys.Clear ();
		}

		faces.Clear();
		for(int i=0; i<gameObject.transform.childCount; i++)
		{
			GameObject go = gameObject.transform.GetChild(i).gameObject;	
			Polyhedron polyhedron = go.GetComponent<Polyhedron>();
			if(polyhedron == null) continue;
			
			polyhedron.listFaces();
			// Ids are child index plus one and are given before the active check, so inactive
			// polyhedra get ids too and ids match child positions.
			polyhedron.id = i+1;
			
			if(!go.activeInHierarchy) continue;
			
			cubes.Add(polyhedron);
			
			for(int j=0; j<polyhedron.faces.Count; j++)
			{		
				GameObject goFace  = polyhedron.faces[j].gameObject;
				
				if(goFace.activeInHierarchy)
				{
					faces.Add(goFace.GetComponent<Face>());
				}
			}
		}

		for(int i=faces.Count-1; i>=0; i--)
		{
			for(int j=faces.Count-1; j>=0; j--)
			{
				if(i==j) continue;

				// Faces closer than 0.01 count as coincident. If either one may not be hidden,
				// both are marked crushed; otherwise both are deactivated and dropped from the
				// list.
				if(Mathf.Abs((faces[i].transform.position - faces[j].transform.position).magnitude) < 0.01f)
				{
					if(!faces[i].allowHidden || !faces[j].allowHidden)
					{
						faces[i].isCrushed = true;
						faces[j].isCrushed = true;
					}
					else
					{
						faces[i].gameObject.SetActive(false);
						faces[j].gameObject.SetActive(false);		
						
						Face face_second_level = faces[j];

						faces.Remove(faces[i]);
						faces.Remove(face_second_level);
						// Two entries vanished, so i is lowered here on top of the outer loop's
						// own decrement, and the inner scan is left.
						i--;
						break;
					}
				}
			}
		}

		renderTexture = new RenderTexture((int)RTSize, (int)RTSize, 24);
		renderTexture.filterMode = FilterMode.Point;
		renderTexture.format = RenderTextureFormat.ARGB32;
		
		cameraForRenderTexture = (Camera)Instantiate(GameController.instance.camera2D_pref);
		// With RTSize 1024, slack is 1024/2/12.8 = 40 and the orthographic size is 40, so the
		// square view spans x -200 to -120 and y 200 to 280.
		float slack = RTSize/2/12.8f;
		
		cameraForRenderTexture.transform.position = new Vector3(-200+slack, 200+slack, 46);
		cameraForRenderTexture.targetTexture = renderTexture;
		cameraForRenderTexture.orthographicSize = RTSize/1024*40; 
		cameraForRenderTexture.backgroundColor = new Color(214/255f, 176/255f, 165/255f, 1);
		cameraForRenderTexture.enabled = true;
		cameraForRenderTexture.nearClipPlane = 0.2f;
		cameraForRenderTexture.farClipPlane = 10f;

	}

	// Use this for initialization
	void Start () {

		if(!GlobalSettings.hasExitedLastLevel)
		{
			GameController.instance.ingameButtons.slideIn();
		}
		
	}
	
	void FixedUpdate () {

		// lateInitTimer is 1 only on the second fixed step, so this setup runs once, one step
		// after the level starts.
		if (lateInitTimer == 1) {
			for (int i = 0; i < movingObjects.Count; i++) {
				movingObjects [i].createClones ();
			} 

			GameController.instance.characterMovingObject.currentFace.addOutsideTilesFromAdjacentFaces ();

			//this is to allow shards to disappear again when dust the level.
			GlobalSettings.hasExitedLastLevel = false;
		}

		lateInitTimer++;
	
		if(cannonLevelActivateSwitchTimer>0)
		{						
			cannonLevelActivateSwitchTimer++;
			// Step 290 hands the controls back and eases the camera to normal; step 350 ends the
			// countdown.
			if(cannonLevelActivateSwitchTimer==290)
			{			
				GameController.instance.character.gameObject.GetComponent<PlayerControls>().disableControls = false;
				Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedPosition = false;
				Camera.main.GetComponent<CameraController>().cameraLevelSettings.useForcedTarget = false;
				Camera.main.GetComponent<CameraController>().cameraLevelSettings.backToNormal(0.04f);
			}

			if(cannonLevelActivateSwitchTimer==350)
			{
				cannonLevelActivateSwitchTimer=0;
			}
		}

		if(cannonLevelFacePlantTimer > 0)
		{
			// This counter keeps running after step 180; only that step changes the camera easing.
			cannonLevelFacePlantTimer++;

			if(cannonLevelFacePlantTimer==180)
			{
				Camera.main.GetComponent<CameraController>().cameraLevelSettings.positionEasingValue = 1;
			}

		}
		
		// Any cube with a face still marked crushed joins the list with particles off. All faces
		// are then uncrushed and the active listed cubes crush again, so crushed flags are rebuilt
		// from the listed cubes alone.
		if(cubesToTestCrushing.Count > 0)
		{
			//search for crushed cubes
			
			for(int i=0; i<cubes.Count; i++)
			{
				for(int j=0; j<cubes[i].faces.Count; j++)
				{
					if(cubes[i].faces[j].isCrushed == true)
					{
						if(!cubesToTestCrushing.Contains(cubes[i]))
						{
							cubesToTestCrushing.Add(cubes[i]);
                            cubes[i].willCreateParticlesOnCrush = false;
						}
						break;
					}
				}
			}
			
			//uncrush faces
			
			for(int i=0; i<cubes.Count; i++)
			{
				cubes[i].uncrushFaces(false); 
			}
			
			for(int i=0; i<cubesToTestCrushing.Count; i++)
			{
                if (cubesToTestCrushing [i].gameObject.activeInHierarchy)
                {    
                    cubesToTestCrushing [i].crushFaces(cubesToTestCrushing[i].willCreateParticlesOnCrush);
                }
                
			}
			
			cubesToTestCrushing.Clear();			
		}
        
		if(willRecalculateAdjacentFaces)
		{
            // While the character is dead from crushing, the flag stays set, so the recalculation
            // waits until that ends.
            if (GameController.instance.character.deadTimer > 0 && GameController.instance.character.hasBeenCrushed)
            {
                return;
            }

			for(int i=0; i<faces.Count; i++)
			{				
				Polyhedron polyhedron = faces[i].transform.parent.gameObject.GetComponent<Polyhedron>();
				
				if(polyhedron.ignoreAdjacentFacesRecalculation) continue;
				
				faces[i].findAdjacentFaces();
				faces[i].deleteOutsideTilesInAdjacentFaces();
			}

			// The character's face gets its outside tiles back, and clones are rebuilt after every
			// face has its new neighbours.
			GameController.instance.characterMovingObject.currentFace.addOutsideTilesFromAdjacentFaces();

            for(int i=0; i<movingObjects.Count; i++)
            {
                movingObjects[i].createClones();
            }
			
            willRecalculateAdjacentFaces = false;
		}
	}

	public void saveLevelAsXmlFaces()
	{
		for(int i=0; i<faces.Count; i++)
		{
			faces[i].saveXml();
		}
		
		Debug.Log("*** LEVEL SAVED ***");
	}
	
	public Vector2 getTexturePositionForIndex(int index, float width, float height, float gap)
	{
		// Counts the columns that fit in 1024; adding one gap lets the last tile skip its trailing
		// gap. For width 100 and gap 10, nLin = 1034/110 = 9, and index 20 gives row 2, column 2,
		// position (220, 220) with height 100.
		int nLin = (1024+(int)gap)/(int)(width+gap);
		
		int y = index/nLin;
		int x = index-(y*nLin);
		
		return new Vector2(x*(width+gap), y*(height+gap));
	}

	public Polyhedron getPolyhedron(string name)
	{
		for(int i=0; i<gameObject.transform.childCount; i++)
		{
			if(gameObject.transform.GetChild(i).name == name)
			{
				return gameObject.transform.GetChild(i).GetComponent<Polyhedron>();
			}
		}

        return null;
	}

	public void turnARPreviewMaterial(bool ar)
	{
		// Nothing happens without faces or when the first face's first quad is null.
		if(faces.Count == 0) return;
		if(faces[0].quads[0] == null) return;
		
		for(int i=0; i < faces.Count; i++)
		{				
			faces[i].calculateUV();
		}
	}


}
