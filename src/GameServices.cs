using System;

/// <summary>
/// The game's one door to the platform: sign-in and achievements, analytics, the store and the
/// review prompt.
/// </summary>
public static class GameServices {

	/// <summary>
	/// Achievements only reach the service while the player is signed in.
	/// </summary>
	public static void ReportAchievement(string id) {
		if(!IsPlayerSignedIn())return;
		PlatformServices.Achievements.unlock(id);
	}

	public static void TrackScreenView(string name) {
		PlatformServices.Analytics.screenView(name);
	}

	public static void TrackEvent(string category, string action, string label) {
		PlatformServices.Analytics.trackEvent(category, action, label);
	}

	public static void TrackEventWithValue(string category, string action, int value) {
		PlatformServices.Analytics.trackEvent(category, action, value);
	}

	/// <summary>
	/// Starts the purchase; once paid, the store reports the ads as removed (AdsManager reads it).
	/// </summary>
	public static void RemoveAdsInApp() {
		PlatformServices.Store.purchase();
	}

	public static void requestInAppReview() {
		PlatformServices.Review.request();
	}

	public static bool IsPlayerSignedIn() {
		return PlatformServices.SignIn.isSignedIn();
	}

	public static void ShowAchievements() {
		PlatformServices.Achievements.show();
	}

	/// <summary>
	/// Once the player confirms, they are signed out and the answer goes to method on the object
	/// named objectName.
	/// </summary>
	public static void ShowSignOutConfirm(string objectName, string method) {
		PlatformServices.SignIn.showSignOutConfirm(objectName, method);
	}

	/// <summary>
	/// The callback, when given, hears whether the player is now signed in.
	/// </summary>
	public static void ForceSignIn(Action<bool> callback) {
		PlatformServices.SignIn.signIn();
		if(callback != null)callback(IsPlayerSignedIn());
	}
}
