/*
 * Marks one tile of a blade path, providing the start, middle and end points a Blade steers
 * through, and can spawn that blade when play starts.
 */
using UnityEngine;
using System.Xml.Serialization;

public class BladePathTile : MonoBehaviour
{
	public Sprite[] sprites;
	public Transform start;
	public Transform middle;
	public Transform end;
	private SpriteRenderer sr;

	public bool hasBlade;
	public bool bladeIsReverse;

	private string directoryName;
	private string fileName;

	public Face face;
	public int xT;
	public int yT;

	public enum DIRECTION
	{
		DOWN,
		LEFT,
		DOWN_LEFT
	}

	public DIRECTION direction;

	private int timer;

	public GameObject blade_go;

	public TestScriptableObject so;

	// Use this for initialization
	void Start ()
	{
		this.sr = this.GetComponentInChildren<SpriteRenderer>();

		if (this.hasBlade)
		{
			this.createBlade(this.bladeIsReverse);
		}
	}
	
	void FixedUpdate ()
	{
		if (EditorController.editorMode)
		{
			// Editor mode shows sprites[1] and play shows sprites[0], so at least two sprites are
			// needed.
			this.sr.sprite = this.sprites[1];
			this.timer++;
		}else
		{
			this.sr.sprite = this.sprites[0];
		}
	}

	private void createBlade(bool reverse = false)
	{
		GameObject bladeGO = GameController.instance.getPrefab("rotating_blade");
		
		this.blade_go = UnityEngine.Object.Instantiate(bladeGO) as GameObject;
		// The blade shares the tile's parent and starts at the tile's position, on the tile's
		// face, moving in the configured direction.
		this.blade_go.transform.parent = this.transform.parent;
		this.blade_go.transform.position = this.transform.position;

		this.blade_go.GetComponent<Blade>().reverse = reverse;

		this.blade_go.GetComponent<MovingObject>().currentFace = this.face;
	}
}
