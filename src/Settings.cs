/*
 * Holds game-wide toggles in one persistent component. Bind caches the first Settings found in the
 * scene, or creates a GameObject named Settings with one, and Awake keeps it across scene loads.
 */
using UnityEngine;

public class Settings : MonoBehaviour {
	private static Settings s_instance;

	public bool UseVirtualStick;
	public bool EnableMusic = true;
	public bool EnableSoundFX = true;
	public bool ShowFPS;
	public bool ShowObjectManager;
	
	public bool PlayerCentricMovement = true;

	static Settings() {
	}

	private void Awake() {
		DontDestroyOnLoad(this);
		useGUILayout = false;
	}

	public static Settings Bind() {
		if (s_instance == null) {
			Settings settings = (Settings)FindObjectOfType(typeof(Settings));
			if (settings == null) {
				// create it
				GameObject go = new GameObject("Settings");
				settings = (Settings)go.AddComponent(typeof(Settings));
			}
			s_instance = settings;
		}
		return s_instance;
	}
}
