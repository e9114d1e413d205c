using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Interstitial ads between games on Unity Ads: one every GAMES_BETWEEN_ADS ended games, none once
/// the store reports the ads removed. Kept across scenes.
/// </summary>
public class AdsManager : MonoBehaviour {

	public static AdsManager instance;

	const string GAME_ID = "YOUR_GAME_ID";
	const int GAMES_BETWEEN_ADS = 5;

	string placementId = "video";

	int gamesSinceLastAd;

	/// <summary>
	/// True from the moment an interstitial is shown until it reports its end.
	/// </summary>
	public bool IsInterstitialDisplayed { get; private set; }

	void Awake () {
		// A second copy is destroyed so only the first one stays as the shared instance.
		if(instance){
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		LoadAd();
	}

	/// <summary>
	/// Unity Ads loads its ads by itself once initialised, so this only initialises it once.
	/// </summary>
	public void LoadAd () {
		if(!Advertisement.isInitialized){
			Advertisement.Initialize(GAME_ID);
		}
	}

	/// <summary>
	/// Counts an ended game. When enough have passed the interstitial shows as soon as one is
	/// ready; the count then starts again.
	/// </summary>
	public void EndOfGame () {
		if(AreAdsRemoved())return;

		gamesSinceLastAd++;
		if(gamesSinceLastAd < GAMES_BETWEEN_ADS)return;

		if(Advertisement.isInitialized && Advertisement.IsReady(placementId)){
			gamesSinceLastAd = 0;
			IsInterstitialDisplayed = true;
			AdResult.InterstitialAdStarted();
			Advertisement.Show(placementId, new ShowOptions {
				resultCallback = result => {
					IsInterstitialDisplayed = false;
					AdResult.InterstitialAdEnded();
				}
			});
		}
	}

	/// <summary>
	/// A watched rewarded video counts as an ad, so the next interstitial is a full count away.
	/// </summary>
	public void resetCounter () {
		gamesSinceLastAd = 0;
	}

	public bool AreAdsRemoved () {
		return PlatformServices.Store.isPaid();
	}
}
