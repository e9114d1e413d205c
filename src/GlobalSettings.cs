/*
 * Keeps level progress, stars and the AR preference in PlayerPrefs, through one persistent object
 * built on demand from a Resources prefab. In AR mode every progress key gets an "AR" prefix and
 * the AR level list replaces the normal one, so AR_MODE must be set before any progress is read or
 * written. Each level has an int status, and setLevelUnlocked only ever raises it.
 */
using System;
using UnityEngine;

public class GlobalSettings : MonoBehaviour {

    public static bool hasExitedLastLevel = true;

	public int levelNumber = -1;

	private static GlobalSettings instance;

	private string[] levelOrder = {"intro level", "gravity switch", "cube slam_new", "flying enemies_new", "blow up tower", "rotating tower",
		"cannon_new", "Qbert", "spiky conveyor belt", "telemachus", "saw blades_new", "chess board", "slide puzzle", "boss 1", "arrows", "crusher", "tube2",
		"crusher and breakable", "arrows and gravity switch", "conveyor 2", "the fall", "cannon travelling", "pyramid cruchers", "blow up and run", "platformer", "Qbert 2", "spike course", "chess board 2", "boss 2"};

	private string[] AR_levelOrder = {"AR_level_1", "AR_box_2", "AR_star", "AR_cube chase", "AR_cannons"};

	public const bool ALL_LEVELS_UNLOCKED = false;

	public const bool ALL_AR_LEVELS_UNLOCKED = true;

	public const int VERSION = 14;
    public const bool RESET_DATA_WITH_VERSION = false;
	
	[System.Serializable]
	public class LEVEL_DATA
	{
		public GameObject level_pref;
		public string name;
		public Sprite levelIcon;
		public Sprite levelIconGrey;
	}

	public LEVEL_DATA[] level_data;

	public static bool AR_IS_SUPPORTED = false;
	public static bool AR_MODE = false;

	public static GlobalSettings getInstance()
	{			
		// Instantiating the prefab runs Awake, which loads the settings and marks the object
		// DontDestroyOnLoad, so later calls reuse it.
		if(instance == null)
		{			
			UnityEngine.Object prefab = Resources.Load("GlobalSettings");
			GameObject go = (GameObject)Instantiate(prefab);
			instance = go.GetComponent<GlobalSettings>();
		}
		
		return instance;
	}

	void Awake()
	{
		// With AR_IS_SUPPORTED forced false here, Awake takes the setAREnabled(false) branch,
		// storing 0 under "AR enabled" before the level is read with unprefixed keys.
		AR_IS_SUPPORTED=false;
		if(AR_IS_SUPPORTED) readAREnabled();
		else setAREnabled(false);

		readCurrentLevel();

        // A level at status 2 whose successor is still 0 lifts that successor to 1. At the last
        // index, getLevelUnlocked returns 0 for i+1 and setLevelUnlocked clamps back to i, which
        // already holds 2, so nothing is written.
        for (int i=0; i<levelOrder.Length; i++)
        {
            if(getLevelUnlocked(i)==2 && getLevelUnlocked(i+1)==0) setLevelUnlocked(i+1, 1);
        }

        DontDestroyOnLoad(gameObject);
	}

	private string getARStringPrefix()
	{
		string arString = String.Empty;
		// The prefix turns "lvl3" into "ARlvl3", keeping AR progress apart from normal progress.
		if(AR_MODE) arString = "AR";

		return arString;
	}

	public void nextLevel()
	{
		levelNumber++;
		if(levelNumber >= getTotalLevels()) levelNumber = getTotalLevels()-1;

		PlayerPrefs.SetInt(getARStringPrefix()+"level number", levelNumber);
		PlayerPrefs.Save ();
	}

	public void previousLevel()
	{
		levelNumber--;
		if(levelNumber < 0) levelNumber = 0;
		
		PlayerPrefs.SetInt(getARStringPrefix()+"level number", levelNumber);
		PlayerPrefs.Save ();
	}

	public void setCurrentLevel(int n)
	{
		levelNumber = n;
		
		PlayerPrefs.SetInt(getARStringPrefix()+"level number", n);
		PlayerPrefs.Save ();
	}

	public int readCurrentLevel()
	{	
		levelNumber = PlayerPrefs.GetInt(getARStringPrefix()+"level number");
		return levelNumber;
	}
	
	public int getLevelUnlocked(int n)
	{
		if(n >= getTotalLevels()) return 0;

		// Level 0, and every AR level, reads as 1 when its stored value is 0, so these never
		// report 0.
		if(n==0)
		{
			if(PlayerPrefs.GetInt(getARStringPrefix()+"lvl"+n) == 0) return 1;
		}
		else if(AR_MODE)
		{
			if(PlayerPrefs.GetInt(getARStringPrefix()+"lvl"+n) == 0) return 1;
		}

		return PlayerPrefs.GetInt(getARStringPrefix()+"lvl"+n);
	}

	public bool setLevelUnlocked(int n, int status)
	{
		if(n > getTotalLevels()-1) n = getTotalLevels()-1;
		else if(n < 0) n = 0;

		// Status only rises: asking for 1 on a level already at 2 writes nothing and returns
		// false.
		if(getLevelUnlocked(n) >= status) return false;

		PlayerPrefs.SetInt(getARStringPrefix()+"lvl"+n, status);
		PlayerPrefs.Save ();
		
		return true; //returns true if it unlocked a new level
	}

	public bool hasCollectedStar(int indexLevel)
	{
		return PlayerPrefs.GetInt(getARStringPrefix()+"star"+indexLevel) == 1;
	}

	public void saveCollectedStar(int indexLevel)
	{
		PlayerPrefs.SetInt(getARStringPrefix()+"star"+indexLevel, 1);
		PlayerPrefs.Save ();
	}

	public int getTotalStarsCollected()
	{
		int result = 0;
		for(int i=0; i<getTotalLevels(); i++)
		{
			if(hasCollectedStar(i)) result++;
		}

		return result;
	}

	public int getTotalLevels()
	{
		if(AR_MODE) return AR_levelOrder.Length;
		else return levelOrder.Length;
	}

	public LEVEL_DATA getLevelData(int indexLevel)
	{
		if(AR_MODE)
		{
			for(int i=0; i<level_data.Length; i++)
			{
				// Matches by prefab name against the ordered list. indexLevel must be below
				// getTotalLevels, and null comes back when no entry matches.
				if(level_data[i].level_pref.name == AR_levelOrder[indexLevel])
				{
					return level_data[i];
				}
			}
		}
		else
		{
			for(int i=0; i<level_data.Length; i++)
			{
				if(level_data[i].level_pref.name == levelOrder[indexLevel])
				{
					return level_data[i];
				}
			}
		}

		return null;
	}

	public bool readAREnabled()
	{
		if(PlayerPrefs.GetInt("AR enabled") == 1)
		{
			AR_MODE = true;
			return true;
		}
		
		AR_MODE = false;
		return false;
	}
	
	public void setAREnabled(bool enabled)
	{
		AR_MODE = enabled;
		
		if(enabled) PlayerPrefs.SetInt("AR enabled", 1);
		else PlayerPrefs.SetInt("AR enabled", 0);

		PlayerPrefs.Save();
	}

	public void resetData()
	{
		// DeleteAll also clears the "AR enabled" and current-level keys, while AR_MODE and
		// levelNumber keep their in-memory values.
		PlayerPrefs.DeleteAll();

		ARPositioningMenu.AR_POSITIONNING = false;

		hasExitedLastLevel = true;
	}
}
