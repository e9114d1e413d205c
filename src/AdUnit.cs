/*
 * Holds one promoted-game entry and downloads its image. Init stores the link and the image
 * address, and Load starts a web request whose coroutine copies the downloaded texture into image
 * once it completes without error.
 */
using UnityEngine;
using System.Collections;

public class AdUnit : MonoBehaviour {

	public string url;
	public string imageUrl;
	public Texture2D image;

	public string urlScheme;

	public string packageName;

	public string gameName;
	
	public void Init(string url, string imageUrl) {
		this.url = url;
		this.imageUrl = imageUrl;
	}
	
	public void Load() {
		WWW www = new WWW(imageUrl);
		if(www.error == null) {

		}
		else {
			Debug.Log("WWW ERROR");
		}
		
		StartCoroutine(LoadImage(www));
		
	}

	IEnumerator LoadImage(WWW www) {
		yield return www;
		if(www != null && www.error == null) {
			image = www.texture;
		}
	}
}
