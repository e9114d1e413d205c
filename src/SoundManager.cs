/*
 * Keeps one persistent sound manager, loaded from the "sound manager" resource when no instance
 * exists. Awake reads the music and effects toggles from PlayerPrefs and builds name-to-clip
 * dictionaries. It creates a round-robin pool of seven effect sources plus one music source.
 * playSound and playMusic look clips up by name. Update advances the repeat-gap counter each frame
 * and drives music fades started by fadeOutMusic.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {

    [System.Serializable]
    public class SOUND {
        public AudioClip clip;
        public string name;
    }
    public enum MUSIC {INTRO, MAIN_1, MAIN_2, BOSS, WIN, FAIL, NONE};


    protected AudioClip lastSoundPlayed;
    protected int lastSoundTimer = 0;
    protected int indexSound = 0;
    private const int MAX_SOUNDS = 7;
    /// <summary>
    /// Fixed pool; playSound reuses the sources in rotation, so the eighth sound in a row takes
    /// over the first source.
    /// </summary>
    protected AudioSource[] audioSources = new AudioSource[MAX_SOUNDS];
    protected AudioSource musicAudioSource;
    private bool musicFadingOut;

        private float musicCurrentVolume = 1f;
        private float musicTargetVolume = 1f;
        private float musicVolumeChangeValue = 0.15f;

    public bool musicIsPlaying = false;
	public static SoundManager instance;

	public SOUND[] musicNames;
	public SOUND[] soundNames;

	public int musicEnabled = 1;
	public int sfxEnabled = 1;


	public Dictionary<string, AudioClip> musics = new Dictionary<string, AudioClip>();
	public Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();

	
    /// <summary>
    /// Lazily instantiates the prefab. Its Awake then assigns instance, so the GetComponent here
    /// returns that same object.
    /// </summary>
    public static SoundManager getInstance() {
        if (instance == null) {
			Object obj = Resources.Load("sound manager");
            GameObject go = (GameObject)Instantiate(obj);
            instance = go.GetComponent<SoundManager>();
        }

        return instance;
    }


    void Awake () {
        // A second copy destroys itself, so only the first manager survives scene loads.
        if (instance) {
            Destroy(gameObject);
            return;
        }

		if (!PlayerPrefs.HasKey("music enabled")) {
			musicEnabled = 1;
		} else {
			musicEnabled = PlayerPrefs.GetInt("music enabled");
		}
		
		if (!PlayerPrefs.HasKey("sfx enabled")) {
			sfxEnabled = 1;
		} else {
			sfxEnabled = PlayerPrefs.GetInt("sfx enabled");
		}

        instance = this;

        for (int i = 0; i < MAX_SOUNDS; i++) {
            audioSources[i] = gameObject.AddComponent<AudioSource>();
        }

        musicAudioSource = gameObject.AddComponent<AudioSource>();

		// Dictionary.Add throws on a duplicate name. Music entries are added even if their clip is
		// null, while sound entries with a null clip are skipped.
		for (int i = 0; i < musicNames.Length; i++) {
			musics.Add(musicNames[i].name, musicNames[i].clip);
		}

		for (int i = 0; i < soundNames.Length; i++) {
			if (soundNames[i].clip != null) {
				sounds.Add(soundNames[i].name, soundNames[i].clip);
			}
		}

        DontDestroyOnLoad(gameObject);
	}

    void Update() {
        lastSoundTimer += 1;

        if (musicFadingOut) {

                // Moves toward the target by musicVolumeChangeValue per frame and clamps on
                // arrival. For example, 0.9 toward 0 at 0.15 reaches 0 in six frames; stopMusic
                // then runs because the volume is ≤ 0.
                if (musicCurrentVolume <= musicTargetVolume) {
                    musicCurrentVolume += musicVolumeChangeValue;
                    if (musicCurrentVolume >= musicTargetVolume) {
                        musicCurrentVolume = musicTargetVolume;
                        musicFadingOut = false;
                    }
                } else if (musicCurrentVolume > musicTargetVolume) {
    			    musicCurrentVolume -= musicVolumeChangeValue;
                    if (musicCurrentVolume <= musicTargetVolume) {
                        musicCurrentVolume = musicTargetVolume;
                        musicFadingOut = false;
                    }
                }
                if (musicCurrentVolume <= 0f) {
    				stopMusic();
                }
    			musicAudioSource.volume = musicCurrentVolume;
        }

		voiceTimer -= 1;
		if (voiceTimer < 0) {
			voiceTimer = 0;
		}
    }

	private int voiceTimer = 0;

	public void playVoice(string clipName, float v, int duration) {
		if (voiceTimer > 0) {
			return;
		}
		voiceTimer = duration;
	}

    public void playSound(string clipName, float v = 0.7f, bool loop = false, int minimumSoundGap = 8, bool stopSameSound = false) {
		if (sfxEnabled == 0) {
			return;
		}
		// The indexer throws for an unknown name, and sounds with null clips were never added.
		AudioClip clip = sounds[clipName];
		// Repeats of the same clip are dropped until minimumSoundGap frames have passed since it
		// last played. stopSameSound first stops every pooled source still holding that clip.
		if (clip == lastSoundPlayed && lastSoundTimer < minimumSoundGap) {
			return;
		}
		if (clip == lastSoundPlayed && stopSameSound) {
			stopSound(clipName);
		}
        audioSources[indexSound].volume = v;
        audioSources[indexSound].clip = clip;
        // A reused source takes the new sound's loop flag, so later one-shot sounds do not loop.
        audioSources[indexSound].loop = loop;
        audioSources[indexSound].Play();
        lastSoundPlayed = clip;
        lastSoundTimer = 0;
        // Advances the pool cursor modulo 7, wrapping 6 back to 0.
        indexSound += 1;
        indexSound %= MAX_SOUNDS;
    }

    public void stopSound(string clipName) {
        AudioClip clip = sounds[clipName];
        for (int i = 0; i < MAX_SOUNDS; i++) {
            if (audioSources[i].clip == clip) {
                audioSources[i].Stop();
				audioSources[i].clip = null;
            }
        }
    }

    public bool playMusic(MUSIC music, float v = 0.9f, float startTime = 0f, bool loop = true) {
		// Uses the enum's numeric value as an index into musicNames, so that array's order must
		// match MUSIC.
		return playMusic(musicNames[(int)music].name, v, startTime, loop);
	}

    public bool playMusic(string musicName, float v = 0.9f, float startTime = 0f, bool loop = true) {
		if (musicEnabled == 0) {
			return false;
		}
        AudioClip clip = musics[musicName];
        // Volume is applied before the same-clip check, so re-requesting the current track still
        // changes its volume but does not restart it.
        musicCurrentVolume = v;
        musicAudioSource.volume = musicCurrentVolume;
        if (musicIsPlaying) {
            if (clip == musicAudioSource.clip) {
                return false;
            }
        }
        musicAudioSource.clip = clip;
		musicAudioSource.loop = loop;
		if (startTime > 0f) {
			musicAudioSource.time = startTime;
		}
        musicAudioSource.Play();
        musicIsPlaying = true;
        musicFadingOut = false;

		return true;
    }
        

    /// <summary>
    /// Zeroes the volume and clears the flags; the source itself is not stopped. Because
    /// musicIsPlaying becomes false, a later playMusic with the same clip restarts it.
    /// </summary>
    public void stopMusic() {
		if (musicEnabled == 0) {
			return;
		}
        musicCurrentVolume = 0f;
        musicFadingOut = false;
        musicIsPlaying = false;
        musicAudioSource.volume = musicCurrentVolume;
    }

    public bool fadeOutMusic(float target = 0f, float changeValue = 0.15f) {
        if (musicEnabled == 0) {
			return false;
		}
        if (!musicIsPlaying) {
			return false;
        }
        // While a fade is running, new target and speed values are ignored. A target above the
        // current volume fades up instead.
        if (!musicFadingOut) {
		    musicFadingOut = true;
            musicTargetVolume = target;
            musicVolumeChangeValue = changeValue;
		}
		return true;
    }

    public void addReverbFilter() {
        Camera.main.gameObject.AddComponent<AudioReverbFilter>();
        Camera.main.gameObject.GetComponent<AudioReverbFilter>().decayTime = 4f;
        Camera.main.gameObject.GetComponent<AudioReverbFilter>().reverbLevel = 180f;
    }

    public void removeReverbFilter() {
        Destroy(Camera.main.gameObject.GetComponent<AudioReverbFilter>());
    }
}
