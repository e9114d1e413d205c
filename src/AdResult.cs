/*
 * Static ad-outcome callbacks: a watched video unlocks the level chosen in level select and resets
 * the ads counter, while the other callbacks only log or do nothing.
 */
using UnityEngine;

public class AdResult : MonoBehaviour
{
	public static void VideoWatched()
	{
		Debug.Log ("Video watched");
		if(LevelSelect.instance != null) LevelSelect.instance.unlockSelectedLevel();
		
		if(AdsManager.instance != null) AdsManager.instance.resetCounter();
	}

	public static void VideoNotWatched()
	{
		Debug.Log ("Video not watched");
	}

	public static void InterstitialAdStarted()
	{
	}

	public static void InterstitialAdEnded()
	{
	}
}
