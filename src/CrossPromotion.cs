using UnityEngine;

/// <summary>
/// Link to the studio's other games. Kept across scenes, since its callers use the instance
/// without checking it.
/// </summary>
public class CrossPromotion : MonoBehaviour {

	public static CrossPromotion instance;

	public string moreGamesUrl = "https://www.ralnozo.com";

	void Awake () {
		// A second copy is destroyed so only the first one stays as the shared instance.
		if(instance){
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void OpenMoreRalnozo () {
		Application.OpenURL(moreGamesUrl);
	}
}
