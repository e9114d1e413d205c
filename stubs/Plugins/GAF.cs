// Stand-in for the GAF plug-in (converted Flash animations): nothing is drawn. A clip plays on
// its own from frame 1, moves on one frame per fixed step (so not while Time.timeScale is 0 or
// while its object is inactive), and stops at its last frame, or goes on from frame 1 where the
// host sets loop. The host sets totalFrames and loop.
using UnityEngine;

namespace GAF.Core
{
	public class GAFClipSettings {
		public Color animationColorMultiplier { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class GAFMovieClip : MonoBehaviour {
		public uint totalFrames = 1;
		public bool loop;
		public GAFClipSettings settings { get; set; } = new GAFClipSettings();
		// Frames count from 1.
		public uint currentFrameNumber { get; private set; } = 1;
		private bool playing = true;

		public bool isPlaying() {
			return playing;
		}

		public void play() {
			playing = true;
		}

		public void gotoAndPlay(uint frame) {
			currentFrameNumber = clampFrame(frame);
			playing = true;
		}

		public void gotoAndStop(uint frame) {
			currentFrameNumber = clampFrame(frame);
			playing = false;
		}

		// Rebuilds the clip's look from its settings: nothing to rebuild here.
		public void reload() {
		}

		private uint clampFrame(uint frame) {
			uint last = totalFrames < 1 ? 1 : totalFrames;
			return frame < 1 ? 1 : (frame > last ? last : frame);
		}

		void FixedUpdate() {
			if (!playing) {
				return;
			}
			if (currentFrameNumber < totalFrames) {
				currentFrameNumber++;
			}
			else if (loop) {
				currentFrameNumber = 1;
			}
			if (currentFrameNumber >= totalFrames && !loop) {
				playing = false;
			}
		}
	}
}
