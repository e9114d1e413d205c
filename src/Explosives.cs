/*
 * Attaches the explosives to their face, keeping local x and y, using a fixed depth and matching
 * the face's rotation; one named variant also places a cloned auto tile.
 */
using UnityEngine;

public class Explosives : MonoBehaviour
{
	public Face face;

	// Use this for initialization
	void Start ()
	{
		if(gameObject.name == "explosives_greentil")
		{
			GameObject obj = this.face.createAutoTile("0tile_0" + (29).ToString(), false, 20);

			GameObject objclone = GameObject.Instantiate(obj);
			objclone.transform.position = transform.position;
		}
		
		Vector3 p = transform.localPosition;
		transform.parent = this.face.transform;
		transform.localPosition = new Vector3(p.x, p.y, -0.58f);
		transform.rotation = this.face.transform.rotation;
	}
}
