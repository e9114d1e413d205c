/*
 * Pools effect objects so they are created once and reused. getSharedInstance lazily instantiates
 * the particles prefab and runs Init, which fills each ...Particles array from its matching
 * ...Prefs array with a fixed number of inactive copies of every prefab. Callers take a copy with
 * addParticle, giving the pool and a prefab index, and return it with removeParticle, which only
 * deactivates it. Pools never grow, so when every copy of a prefab is active, addParticle yields
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class Particles : MonoBehaviour {
    public GameObject[] chipPrefs;
    public GameObject[] chipParticles;
    public GameObject[] genericPuffPrefs;
    public GameObject[] genericPuffParticles;
    public GameObject[] genericImpactPrefs;
    public GameObject[] genericImpactParticles;
    public GameObject[] landingPuffPrefs;
    public GameObject[] landingPuffParticles;
    public GameObject[] warningSignPrefs;
    public GameObject[] warningSignParticles;
    public GameObject[] gatePrefs;
    public GameObject[] gateParticles;
    public GameObject[] shardTrailPrefs;
    public GameObject[] shardTrailParticles;
    public GameObject[] hexagonalImpactPrefs;
    public GameObject[] hexagonalImpactParticles;
    public GameObject[] thiefDeathPrefs;
    public GameObject[] thiefDeathParticles;
    public GameObject[] walkerPrefs;
    public GameObject[] walkerParticles;
    public GameObject[] flyerPrefs;
    public GameObject[] flyerParticles;
    public GameObject[] thiefSlicedPrefs;
    public GameObject[] thiefSlicedParticles;
    public GameObject[] thiefCannonedPrefs;
    public GameObject[] thiefCannonedParticles;
    public GameObject[] thiefCharredPrefs;
    public GameObject[] thiefCharredParticles;
    public GameObject[] thiefPiercedPrefs;
    public GameObject[] thiefPiercedParticles;
    public GameObject[] breakableDebrisPrefs;
    public GameObject[] breakableDebrisParticles;
    public GameObject[] breakableDustPrefs;
    public GameObject[] breakableDustParticles;
    public GameObject[] breakableGreenDebrisPrefs;
    public GameObject[] breakableGreenDebrisParticles;
    public GameObject[] breakableGreenDustPrefs;
    public GameObject[] breakableGreenDustParticles;
    public GameObject[] littleFlamePrefs;
    public GameObject[] littleFlameParticles;
    public GameObject[] explosionPrefs;
    public GameObject[] explosionParticles;
    public GameObject[] drillBitPrefs;
    public GameObject[] drillBitParticles;
    public GameObject[] drillDebrisPrefs;
    public GameObject[] drillDebrisParticles;
    public GameObject[] drillBit3DPrefs;
    public GameObject[] drillBit3DParticles;
    public GameObject[] drillBitDebris3DPrefs;
    public GameObject[] drillBitDebris3DParticles;
    public GameObject[] drillWallDecalPrefs;
    public GameObject[] drillWallDecalParticles;
    public GameObject[] glassDebrisPrefs;
    public GameObject[] glassDebrisParticles;
    public GameObject[] bossExplosionPrefs;
    public GameObject[] bossExplosionParticles;
	
    public static Particles instance;
	
	/// <summary>
	/// Copies per item for each pool, keyed by that pool's first element. addParticle needs this
	/// count to find the block that belongs to an index.
	/// </summary>
	private Dictionary<GameObject, int> repeats = new Dictionary<GameObject, int>();
	/// <summary>
	/// Init runs only when this call creates the instance, so the pools are built once and later
	/// calls return the same object.
	/// </summary>
	public static Particles getSharedInstance()
	{
		if (instance == null)
		{
			instance = GameObject.Instantiate(GameController.instance.particles_pref).GetComponent<Particles>();
			instance.Init();
		}
		return instance;
	}
	
	/// <summary>
	/// Each call sets the copies per prefab and whether a Rigidbody is added. Chips get 32 copies
	/// per prefab, and every pool left at the default gets physics, including the thief, walker and
	/// flyer pools.
	/// </summary>
	public void Init()
	{
        addPrefToPool(ref chipParticles, chipPrefs, 32);
        addPrefToPool(ref genericPuffParticles, genericPuffPrefs, 8, false);
        addPrefToPool(ref genericImpactParticles, genericImpactPrefs, 4, false);
        addPrefToPool(ref landingPuffParticles, landingPuffPrefs, 3, false);
        addPrefToPool(ref warningSignParticles, warningSignPrefs, 40, false);
        addPrefToPool(ref gateParticles, gatePrefs, 20, false);
        addPrefToPool(ref shardTrailParticles, shardTrailPrefs, 20, false);
        addPrefToPool(ref hexagonalImpactParticles, hexagonalImpactPrefs, 3, false);
        addPrefToPool(ref thiefDeathParticles, thiefDeathPrefs, 1);
        addPrefToPool(ref thiefCannonedParticles, thiefCannonedPrefs, 1);
        addPrefToPool(ref thiefCharredParticles, thiefCharredPrefs, 1);
        addPrefToPool(ref thiefPiercedParticles, thiefPiercedPrefs, 1);
        addPrefToPool(ref littleFlameParticles, littleFlamePrefs, 8, false);
        addPrefToPool(ref walkerParticles, walkerPrefs, 2);
        addPrefToPool(ref flyerParticles, flyerPrefs, 4);
        addPrefToPool(ref thiefSlicedParticles, thiefSlicedPrefs, 1);
        addPrefToPool(ref breakableDebrisParticles, breakableDebrisPrefs, 4, false);
        addPrefToPool(ref breakableDustParticles, breakableDustPrefs, 3, false);
        addPrefToPool(ref breakableGreenDebrisParticles, breakableGreenDebrisPrefs, 2, false);
        addPrefToPool(ref breakableGreenDustParticles, breakableGreenDustPrefs, 2, false);
        addPrefToPool(ref explosionParticles, explosionPrefs, 10, false);
        addPrefToPool(ref drillBitParticles, drillBitPrefs, 12, false);
        addPrefToPool(ref drillDebrisParticles, drillDebrisPrefs, 4, false);
        addPrefToPool(ref drillBit3DParticles, drillBit3DPrefs, 12, false);
        addPrefToPool(ref drillBitDebris3DParticles, drillBitDebris3DPrefs, 5);
        addPrefToPool(ref drillWallDecalParticles, drillWallDecalPrefs, 12, false);
        addPrefToPool(ref glassDebrisParticles, glassDebrisPrefs, 3, false);

        addPrefToPool(ref bossExplosionParticles, bossExplosionPrefs, 4, false);
    }
	
	/// <summary>
	/// Builds a pool from sprites instead of prefabs. Each new object gets a SpriteRenderer and,
	/// with physics on, a Rigidbody2D with gravityScale 30. The slot layout and repeats entry match
	/// addPrefToPool.
	/// </summary>
	public void addSpriteToPool(string name, ref GameObject[] particles, Sprite[] sprites, int repeat, bool physics = true)
	{
		particles = new GameObject[sprites.Length*repeat];
		for (int i=0; i<sprites.Length; i++)
		{
			for (int j=0; j<repeat; j++)
			{
				GameObject p = new GameObject("particle " + name + i + " "+j);
				SpriteRenderer sr = p.AddComponent<SpriteRenderer>();
				sr.sprite = sprites[i];
				if (physics)
				{
					Rigidbody2D rb = p.AddComponent<Rigidbody2D>();
					rb.gravityScale = 30f;
				}
				p.SetActive(false);
				particles[i*repeat+j] = p;
				repeats[particles[0]] = repeat;
			}
		}
	}
	public void addPrefToPool(ref GameObject[] particles, GameObject[] prefs, int repeat, bool physics = true)
	{
		// Copies of item i fill the slots from i*repeat to i*repeat+repeat-1, so with repeat 8,
		// item 2 owns slots 16 to 23. The array is replaced, not extended, and an empty prefab
		// array gives an empty pool with no repeats entry.
		particles = new GameObject[prefs.Length*repeat];
		for (int i=0; i<prefs.Length; i++)
		{
			for (int j=0; j<repeat; j++)
			{
				GameObject p = GameObject.Instantiate(prefs[i]);
				// Copies wait inactive, parked at (-50, 100, 0), until addParticle places them.
				p.transform.position = new Vector3 (-50,100,0);
				p.SetActive(false);
				if (physics)
                {
					// This is the 3D Rigidbody, unlike the Rigidbody2D used by sprite pools.
					p.AddComponent<Rigidbody>();
                }
				particles[i*repeat+j] = p;
			    repeats[particles[0]] = repeat;
			}
		}
	}
    /// <summary>
    /// Scans only the block for the given index and returns the first inactive copy after
    /// re-parenting, placing and activating it. pos is local to transformParent, or a world
    /// position when the parent is null. The list's first element must be a key in repeats, so it
    /// has to be a non-empty pool built by one of the add...ToPool methods.
    /// </summary>
    public GameObject addParticle(GameObject[] list, int index, Vector3 pos, Transform transformParent = null)
    {
        int repeat = repeats[list[0]];
        for (int j = index * repeat; j < index * repeat + repeat; j++)
        {
            if (!list[j].activeInHierarchy)
            {
                list[j].transform.SetParent(transformParent);
                list[j].transform.localPosition = (pos);
                list[j].SetActive(true);
                return list[j];
            }
        }
		return null;
	}
	/// <summary>
	/// The object stays in its pool slot, so unparenting and deactivating it is enough for
	/// addParticle to hand it out again.
	/// </summary>
	public void removeParticle(GameObject particle)
	{
		particle.transform.parent = null;
		particle.SetActive(false);
	}
}
