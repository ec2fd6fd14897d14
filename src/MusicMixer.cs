/*
 * Plays random tracks from m_playlist while music is enabled in Settings and Play has been called.
 * Play only sets a flag, and Update starts a track whenever the AudioSource is idle. Stop clears
 * the flag and halts the AudioSource at once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicMixer : MonoBehaviour {
	private static MusicMixer s_instance;
	
	public bool m_autoStart;
	public AudioClip[] m_playlist;

	protected bool m_isPlaying;
	protected int m_currentIndex = -1;

	protected Settings m_settings;

	private void Awake() {
		useGUILayout = false;
	}
	private void Start () {
		m_settings = Settings.Bind();
		if (m_autoStart) {
			Play();
		}
	}

	private void Update () {
		if (!audio) {
			return;
		}
		if (m_settings.EnableMusic && m_isPlaying) {
			if (!audio.isPlaying) {
				// select a new track, different from last track
				int newTrack = -1;
				// Rerolls until the pick differs from the last track unless only one clip exists;
				// an empty list gives 0, which fails the bounds check below.
				do {
					newTrack = UnityEngine.Random.Range(0, m_playlist.Length);
				} while (m_playlist.Length > 1 && newTrack == m_currentIndex);
				if (newTrack >= 0 && newTrack < m_playlist.Length) {
					m_currentIndex = newTrack;
					audio.clip = m_playlist[m_currentIndex];
					audio.Play();
				}
			}
		} else {
			audio.Stop();
		}
	}

	protected static MusicMixer GetInstance() {
		if (!s_instance) {
			s_instance = (MusicMixer)FindObjectOfType(typeof(MusicMixer));
		}
		return s_instance;
	}

	public static void Play() {
		MusicMixer mixer = GetInstance();
		mixer.m_isPlaying = true;
	}
	
	public static void Stop() {
		MusicMixer mixer = GetInstance();
		mixer.m_isPlaying = false;
		mixer.audio.Stop();
	}
}
