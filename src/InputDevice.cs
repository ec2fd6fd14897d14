/*
 * Turns platform input into touch messages for the Player and draws debug GUI. On iPhone, Update
 * forwards each tracked Unity touch. Elsewhere the left mouse button is turned into the same
 * TouchInfo form with fingerId -1. Either path sends OnTouchStart, OnTouchDrag, OnTouchHold or
 * OnTouchEnd to the Player bound in Start, without requiring a receiver. OnGUI calls the DoGUI of
 * the objects bound in Start, then draws optional FPS counters, the ObjectManager panel and
 * per-touch debug labels.
 */
using UnityEngine;

public struct TouchInfo {
	public int fingerId;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaTime;
	public int tapCount;
	public TouchPhase phase;

	/// <summary>
	/// Copies every Touch field into a TouchInfo so touch and mouse input reach handlers as one
	/// type.
	/// </summary>
	public static explicit operator TouchInfo(Touch touch) {
		TouchInfo newTouch = new TouchInfo();
		newTouch.fingerId = touch.fingerId;
		newTouch.position = touch.position;
		newTouch.deltaPosition = touch.deltaPosition;
		newTouch.deltaTime = touch.deltaTime;
		newTouch.tapCount = touch.tapCount;
		newTouch.phase = touch.phase;
		return newTouch;
	}
}

public class InputDevice : MonoBehaviour {
	public static InputDevice s_instance;

	public GUISkin m_guiSkin;
	public bool m_showTouchDebug;

	public float m_touchRadius;

	public int m_maxTouches = 1; // player can only use one touch by default

	protected Vector3 m_lastMousePosition;
	protected float m_lastMouseDragTime;

	protected Settings m_settings;
	protected Player m_player;
	protected Shell m_shell;
	protected Scene m_scene;
	protected HUD m_hud;
	protected CameraController m_camera;

	// fps data
	protected int m_averageFPS;
	protected int m_shortLowFPS;
	protected int m_longLowFPS;
	protected float m_lastShortFPSReset;
	protected float m_lastLongFPSReset;

	private void Awake() {
		if (s_instance == null) {
			s_instance = this;
		}
		// Back-dating the FPS windows by 4 and 29 seconds makes both lowest-FPS readings reset
		// about one second after Awake instead of after 5 and 30 seconds.
		m_lastShortFPSReset = Time.time - 4;
		m_lastLongFPSReset = Time.time - 29;
		useGUILayout = false;
	}

	private void OnDrawGizmos() {
		if (m_showTouchDebug) {
			foreach (Touch touch in Input.touches) {
				RaycastHit hit;
				Ray ray = Camera.main.ScreenPointToRay(touch.position);
				// Casts a sphere of m_touchRadius from the main camera through each touch, up to
				// 100 units, and outlines the hit point.
				if (Physics.SphereCast(ray, m_touchRadius, out hit, 100)) {
					Gizmos.color = Color.green;
					Gizmos.DrawWireSphere(hit.point, m_touchRadius);
				}
			}
		}
	}

	private void OnGUI() {
		m_player.DoGUI();
		m_shell.DoGUI();
		m_scene.DoGUI();
		m_hud.DoGUI();
		m_camera.DoGUI();

		if (m_settings.ShowFPS) {
			GUI.skin = m_guiSkin;
			int fps = (int)(1.0F/Time.deltaTime);
			// Running average where each new frame carries half the weight, with integer division:
			// an average of 60 and a frame at 30 give 45.
			m_averageFPS = (m_averageFPS + fps) / 2;
			if (Time.time - m_lastShortFPSReset >= 5) {
				m_shortLowFPS = fps;
				m_lastShortFPSReset = Time.time;
			} else {
				// Keeps the lowest FPS seen in the window, which resets every 5 seconds.
				m_shortLowFPS = Mathf.Min(fps, m_shortLowFPS);
			}
			// Same lowest-FPS tracking over a 30 second window.
			if (Time.time - m_lastLongFPSReset >= 30) {
				m_longLowFPS = fps;
				m_lastLongFPSReset = Time.time;
			} else {
				m_longLowFPS = Mathf.Min(fps, m_longLowFPS);
			}
			// Each reading turns yellow below 30 FPS.
			GUI.color = fps < 30 ? Color.yellow : Color.white;
			GUI.Label(new Rect(0,70,200,100),"FPS: "+fps);
			GUI.color = m_averageFPS < 30 ? Color.yellow : Color.white;
			GUI.Label(new Rect(100, 70, 200,100),"AVG: "+m_averageFPS);
			GUI.color = m_shortLowFPS < 30 ? Color.yellow : Color.white;
			GUI.Label(new Rect(200, 70, 200,100),"5s: "+m_shortLowFPS);
			GUI.color = m_longLowFPS < 30 ? Color.yellow : Color.white;
			GUI.Label(new Rect(300, 70, 200,100),"30s: "+m_longLowFPS);
		}
		ObjectManager.DoGUI();

		if (m_showTouchDebug) {
			foreach (Touch touch in Input.touches) {
				// One row of 20 pixels per finger id in the right third of the screen.
				GUI.Label(new Rect(2*(Screen.width/3), touch.fingerId*20, Screen.width/3, 20), 
					"Touch "+touch.fingerId+"\t"+touch.position+"\t"+touch.phase);
			}
		}
	}
	private void Start () {
		if (!(m_settings = Settings.Bind())) {
			Debug.LogError("InputDevice couldn't bind Settings");
		}
		if (!(m_player = (Player)FindObjectOfType(typeof(Player)))) {
			Debug.LogError("InputDevice couldn't bind Player");
		}
		if (!(m_shell = (Shell)FindObjectOfType(typeof(Shell)))) {
			Debug.LogError("InputDevice couldn't bind Shell");
		}
		if (!(m_scene = (Scene)FindObjectOfType(typeof(Scene)))) {
			Debug.LogError("InputDevice couldn't bind Scene");
		}
		if (!(m_hud = (HUD)FindObjectOfType(typeof(HUD)))) {
			Debug.LogError("InputDevice couldn't bind HUD");
		}
		if (!(m_camera = (CameraController)FindObjectOfType(typeof(CameraController)))) {
			Debug.LogError("InputDevice couldn't bind CameraController");
		}
	}
	private void Update () {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			UpdateTouch();
		} else {
			UpdateMouse();
		}
	}

	protected void UpdateMouse() {
		if (Input.GetMouseButtonDown(0)) {
			TouchInfo touchInfo = new TouchInfo();
			// On press, deltaTime stays 0 and phase keeps its default, TouchPhase.Began.
			touchInfo.fingerId = -1;
			touchInfo.position = Input.mousePosition;
			// Delta is measured from the mouse position stored at the end of the previous Update.
			touchInfo.deltaPosition = (Vector2)(Input.mousePosition - m_lastMousePosition);
			touchInfo.tapCount = 1;
			m_player.SendMessage("OnTouchStart", touchInfo, SendMessageOptions.DontRequireReceiver);
			m_lastMouseDragTime = Time.time;
		} else if (Input.GetMouseButtonUp(0)) {
			TouchInfo touchInfo = new TouchInfo();
			touchInfo.fingerId = -1;
			touchInfo.position = Input.mousePosition;
			touchInfo.deltaPosition = (Vector2)(Input.mousePosition - m_lastMousePosition);
			touchInfo.deltaTime = Time.time - m_lastMouseDragTime;
			touchInfo.tapCount = 1;
			touchInfo.phase = TouchPhase.Ended;
			m_player.SendMessage("OnTouchEnd", touchInfo, SendMessageOptions.DontRequireReceiver);
		} else if (Input.GetMouseButton(0)) {
			TouchInfo touchInfo = new TouchInfo();
			touchInfo.fingerId = -1;
			touchInfo.position = Input.mousePosition;
			touchInfo.deltaPosition = (Vector2)(Input.mousePosition - m_lastMousePosition);
			touchInfo.deltaTime = Time.time - m_lastMouseDragTime;
			touchInfo.tapCount = 1;
			touchInfo.phase = TouchPhase.Moved;
			// The phase is Moved for both hold and drag; only the message differs, chosen by
			// whether the mouse moved since last frame.
			if (Input.mousePosition == m_lastMousePosition) {
				m_player.SendMessage("OnTouchHold", touchInfo, SendMessageOptions.DontRequireReceiver);
			} else {
				m_player.SendMessage("OnTouchDrag", touchInfo, SendMessageOptions.DontRequireReceiver);
			}
			// Resetting each frame makes the next deltaTime the time since the previous frame, or
			// since the press.
			m_lastMouseDragTime = Time.time;
		}
		m_lastMousePosition = Input.mousePosition;
	}

	protected void UpdateTouch() {
		foreach (Touch touch in Input.touches) {
			// Touches with fingerId at or above m_maxTouches are ignored; with the default 1 only
			// finger 0 is forwarded.
			if (touch.fingerId >= m_maxTouches) {
				continue;
			}
			switch (touch.phase) {
			case TouchPhase.Began: m_player.SendMessage("OnTouchStart", (TouchInfo)touch, SendMessageOptions.DontRequireReceiver); break;
			case TouchPhase.Moved: m_player.SendMessage("OnTouchDrag", (TouchInfo)touch, SendMessageOptions.DontRequireReceiver); break;
			case TouchPhase.Stationary: m_player.SendMessage("OnTouchHold", (TouchInfo)touch, SendMessageOptions.DontRequireReceiver); break;
			// Cancelled touches end the same way as lifted ones.
			case TouchPhase.Ended:
			case TouchPhase.Canceled: m_player.SendMessage("OnTouchEnd", (TouchInfo)touch, SendMessageOptions.DontRequireReceiver); break;
			}
		}
	}
}
