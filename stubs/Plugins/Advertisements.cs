// Stand-in for the Unity Ads plug-in: not initialised and no ad ever ready, until the host (the
// player's `ad` command, or a test) says the ad network has one (makeReady) and how it ends.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {
		private static bool initialized;
		private static Dictionary<string, ShowResult> ready = new Dictionary<string, ShowResult>();
		private static bool heldOpen;
		private static Action closeShown;

		public static bool isInitialized {
			get { return initialized; }
		}

		// No network here: the service never answers, so it stays not initialised.
		public static void Initialize(string gameId) {
		}

		public static bool IsReady(string placementId) {
			return initialized && placementId != null && ready.ContainsKey(placementId);
		}

		// A ready ad is shown once ("ad: <placement>") and ends as the host said, at once or, if
		// the host holds it open, when the host closes it; otherwise the show fails at once.
		public static void Show(string placementId, ShowOptions showOptions) {
			ShowResult result = ShowResult.Failed;
			bool held = false;
			if (IsReady(placementId)) {
				result = ready[placementId];
				ready.Remove(placementId);
				held = heldOpen;
				EngineHost.print("ad: " + placementId);
			}
			Action end = () => {
				if (showOptions != null && showOptions.resultCallback != null) {
					showOptions.resultCallback(result);
				}
			};
			if (held) closeShown = end;
			else end();
		}

		// Host side.
		public static void makeReady(string placementId, ShowResult outcome, bool holdOpen = false) {
			initialized = true;
			ready[placementId] = outcome;
			heldOpen = holdOpen;
		}

		public static void close() {
			Action end = closeShown;
			closeShown = null;
			if (end != null) end();
		}

		public static void reset() {
			initialized = false;
			ready.Clear();
			heldOpen = false;
			closeShown = null;
		}
	}
}
