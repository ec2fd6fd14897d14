/*
 * Global sound mixer for the scene. Static calls reach the mixer through GetInstance, which finds
 * the scene's AudioMixer and runs its Start on demand. Start scales voice volumes and initialises
 * every voice on this GameObject. Duck starts or extends a timed envelope that Update turns into a
 * 0 to 1 duck amount each frame. The amount rises over m_duckingAttack, holds, then falls over
 * m_duckingRelease, and goes to every voice whose duckTime is not positive. PlaySound plays the
 * first voice with a matching name.
 */
using UnityEngine;

public class AudioMixer : MonoBehaviour {
	private static AudioMixer s_instance;

	public bool m_showDebug;
	public float m_masterVolume;

	public float m_duckingAttack;
	public float m_duckingRelease;

	public VoiceInfo[] m_voices;

	public static float s_minVolume = 0.3F;

	protected bool m_duckActive;
	protected float m_duckStartTime;
	protected float m_duckDuration;
	protected float m_duckPercent;

	private void Awake() {
		useGUILayout = false;
	}
	private void Start () {
		// GetInstance may already have started this mixer.
		if (s_instance == this) {
			return;
		}
		float maxVolumeMod = 0;
		// Scales volumes so the loudest voice ends at 1; for volumes 2 and 1 the results are 1 and
		// 0.5.
		for (int i=0; i<m_voices.Length; ++i) {
			maxVolumeMod = Mathf.Max(maxVolumeMod, m_voices[i].volume);
		}
		for (int i=0; i<m_voices.Length; ++i) {
			m_voices[i].volume /= maxVolumeMod;
		}

		for (int i=0; i<m_voices.Length; ++i) {
			m_voices[i].Init(gameObject);
		}
		
		s_instance = this;
	}
	
	private void Update() {
		if (m_duckActive) {
			// Worked example with attack 0.5, release 1 and duration 3: at 0.25 s the amount is
			// 0.5, from 0.5 s to 3 s it is 1, at 3.5 s it is 0.5, and at 4 s it reaches 0 and
			// ducking ends.
			float time = Time.time - m_duckStartTime;
			if (time < m_duckingAttack) {
				m_duckPercent = Mathf.Clamp(time / m_duckingAttack, 0, 1);
			} else if(time >= m_duckDuration) {
				float releaseTime = Time.time - (m_duckStartTime + m_duckDuration);
				m_duckPercent = Mathf.Clamp(1 - releaseTime / m_duckingRelease, 0, 1);
				if (m_duckPercent > 0) {
					m_duckActive = true;
				} else {
					m_duckActive = false;
				}
			} else {
				// Holds full ducking from the end of the attack until the duck duration ends.
				m_duckPercent = 1;
			}

			for (int i=0; i<m_voices.Length; ++i) {
				if (m_voices[i].duckTime <= 0) {
					m_voices[i].Duck(m_duckPercent);
				}
			}
		}
	}

	public static void DoGUI() {
		if (!s_instance) {
			Debug.LogError("AudioMixer.PlaySound: No AudioMixer instance found!");
			return;
		}
		if (!s_instance.m_showDebug) {
			return;
		}
	}

	public static void Duck(float duration) {
		AudioMixer mixer = GetInstance();
		if (!mixer) {
			Debug.LogError("AudioMixer.Duck: No AudioMixer instance found!");
			return;
		}
		// Durations count from the first duck's start, so a new request sets elapsed time plus its
		// length only if that is longer: started at 10 with duration 2, Duck(3) at 11 gives max(2,
		// 1+3) = 4, ending at 14.
		if (!mixer.m_duckActive) {
			mixer.m_duckActive = true;
			mixer.m_duckStartTime = Time.time;
			mixer.m_duckDuration = duration;
		} else {
			// extend the ducking
			mixer.m_duckDuration = Mathf.Max(
				mixer.m_duckDuration,
				Time.time - mixer.m_duckStartTime + duration);
		}
	}

	protected static AudioMixer GetInstance() {
		if (!s_instance) {
			// A mixer found before its own Start is started here; Start sets s_instance last.
			AudioMixer mixer = (AudioMixer)FindObjectOfType(typeof(AudioMixer));
			if (mixer) {
				mixer.Start();
			}
		}
		return s_instance;
	}

	public static float GetMasterVolume() {
		AudioMixer mixer = GetInstance();
		if (!mixer) {
			Debug.LogError("AudioMixer.GetMasterVolume: No AudioMixer instance found!");
			return 1.0F;
		}
		return mixer.m_masterVolume;
	}

	public static void PlaySound(string name) {
		AudioMixer mixer = GetInstance();
		if (!mixer) {
			Debug.LogError("AudioMixer.PlaySound: No AudioMixer instance found!");
			return;
		}
		if (name == string.Empty) {
			return;
		}
		for (int i=0; i<mixer.m_voices.Length; ++i) {
			if (mixer.m_voices[i].name == name) {
				mixer.m_voices[i].Play();
				return;
			}
		}
		Debug.LogWarning("AudioMixer.PlaySound: Couldn't find sound '"+name+"'");
	}
}
