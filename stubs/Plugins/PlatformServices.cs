// Stand-in for the platform services behind the game's GameServices bridge: sign-in and
// achievements (Google Play Games / Game Center), analytics, the in-app store and the store's
// review prompt. Nothing leaves the machine: a local player is signed in, achievements are kept
// in memory, analytics and review requests are printed, and the store answers unpaid unless a
// test sets it paid.
using System.Collections.Generic;
using UnityEngine;

namespace PlatformServices
{
	/// <summary>
	/// The local player starts signed in, as after a silent sign-in at launch, and signs in again
	/// at once when asked.
	/// </summary>
	public static class SignIn
	{
		static bool signedIn = true;

		public static bool isSignedIn()
		{
			return signedIn;
		}

		public static void signIn()
		{
			signedIn = true;
			EngineHost.print("sign-in: local player signed in");
		}

		/// <summary>
		/// The confirm dialog: the local player answers yes at once, so the player is signed out
		/// and the answer goes to objectName.method.
		/// </summary>
		public static void showSignOutConfirm(string objectName, string method)
		{
			signedIn = false;
			EngineHost.print("sign-in: sign out confirmed, answer to " + objectName + "." + method);
		}
	}

	/// <summary>
	/// Unlocked achievement ids, in the order they came, for the run.
	/// </summary>
	public static class Achievements
	{
		public static List<string> unlocked = new List<string>();

		public static void unlock(string id)
		{
			if (!unlocked.Contains(id)) unlocked.Add(id);
			EngineHost.print("achievement: " + id);
		}

		public static void show()
		{
			EngineHost.print("achievements: " + string.Join(", ", unlocked));
		}
	}

	public static class Analytics
	{
		public static void screenView(string name)
		{
			EngineHost.print("analytics: screen " + name);
		}

		public static void trackEvent(string category, string action, string label)
		{
			EngineHost.print("analytics: " + category + " / " + action + " / " + label);
		}

		public static void trackEvent(string category, string action, int value)
		{
			EngineHost.print("analytics: " + category + " / " + action + " / " + value);
		}
	}

	/// <summary>
	/// The one product is "remove ads". Unpaid, so a purchase fails, unless a test sets it paid.
	/// </summary>
	public static class Store
	{
		static bool paid;

		public static void setPaidForTest(bool p)
		{
			paid = p;
		}

		public static bool isPaid()
		{
			return paid;
		}

		public static void purchase()
		{
			EngineHost.print("store: remove ads " + (paid ? "paid" : "unpaid, purchase failed"));
		}
	}

	public static class Review
	{
		public static void request()
		{
			EngineHost.print("review: in-app review requested");
		}
	}
}
