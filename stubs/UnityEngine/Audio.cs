// Stand-in for the engine's audio: nothing is heard. A clip is a plain object with a name and
// AudioSource.Play prints "sound: <clip name>" (music and sounds alike: SoundManager plays both
// through AudioSource.Play and stops music by turning its volume down, not by Stop).
namespace UnityEngine
{
	public class AudioClip : Object {
		public AudioClip(string name) {
			this.name = name;
		}
	}

	public class AudioSource : Behaviour {
		private float m_Volume = 1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float time { get; set; }

		public float volume {
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp(value, 0f, 1f); }
		}

		// Nothing plays without a clip, or from a disabled source or an inactive object.
		public void Play() {
			if (clip == null || !enabled || !gameObject.activeInHierarchy) {
				return;
			}
			EngineHost.print("sound: " + clip.name);
		}

		public void Stop() {
		}
	}

	public class AudioReverbFilter : Behaviour {
		public float decayTime { get; set; } = 1f;
		public float reverbLevel { get; set; }
	}
}
