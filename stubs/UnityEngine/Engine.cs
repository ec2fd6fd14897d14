// Stand-in for the Unity engine: the frame loop, time, input and platform, set by the host program.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	// The host's side of the engine: prefabs, the frame loop, and what a frame drew and printed.
	public static class Engine {
		internal static List<GameObject> s_scene = new List<GameObject>();
		internal static List<Object> s_destroyQueue = new List<Object>();
		static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		// Debug lines and started sounds, in order, until the host clears it.
		public static List<string> Log = new List<string>();
		// The GUI text drawn in the last frame; buttons as [TEXT].
		public static List<string> Text = new List<string>();

		// A GameObject that is an asset: no Awake, Start or Update, and no Find* returns it.
		public static GameObject Prefab(string name) { return new GameObject(name, true); }

		public static void Frame() {
			Time.time += Time.deltaTime;
			Text.Clear();
			GUI.matrix = Matrix4x4.identity;
			GUI.color = Color.white;
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in s_scene) {
				foreach (Component component in go.m_components) {
					if (component is MonoBehaviour) behaviours.Add((MonoBehaviour)component);
				}
			}
			foreach (MonoBehaviour behaviour in behaviours) {
				if (behaviour.enabled && !behaviour.m_started) {
					behaviour.m_started = true;
					Call(behaviour, "Start", null);
				}
			}
			foreach (string message in new string[] { "FixedUpdate", "Update", "OnGUI" }) {
				foreach (MonoBehaviour behaviour in behaviours) {
					if (behaviour.enabled && behaviour.m_started) Call(behaviour, message, null);
				}
			}
			DestroyQueued();
			Input.EndFrame();
		}

		// Clears the scene, all but DontDestroyOnLoad objects, so a fresh one can be built.
		public static void Clear() {
			foreach (GameObject go in s_scene) {
				if (!go.m_keep) s_destroyQueue.Add(go);
			}
			DestroyQueued();
			Input.Reset();
			Log.Clear();
		}

		internal static void Print(string line) { Log.Add(line); }

		static void DestroyQueued() {
			foreach (Object obj in s_destroyQueue) {
				if (obj is GameObject) {
					((GameObject)obj).MarkDestroyed();
					((GameObject)obj).transform.parent = null;
				} else {
					obj.m_destroyed = true;
					((Component)obj).gameObject.m_components.Remove((Component)obj);
				}
			}
			s_destroyQueue.Clear();
			s_scene.RemoveAll(go => !go);
		}

		// Calls a method by name whatever its access; an exception is logged, as the engine does.
		internal static void Call(Component target, string methodName, object value) {
			string key = target.GetType().FullName + "." + methodName;
			MethodInfo method;
			if (!s_methods.TryGetValue(key, out method)) {
				method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				s_methods[key] = method;
			}
			if (method == null) return;
			try {
				method.Invoke(target, method.GetParameters().Length == 1 ? new object[] { value } : null);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
		}
	}

	public static class Time {
		public static float time;
		public static float deltaTime = 1.0f / 30.0f;
	}

	public static class Screen {
		public static int width = 1024;
		public static int height = 768;
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer }

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	}

	public enum KeyCode { None, Return, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, A, D, P, Q, R, S, W, F1 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	// Held keys and buttons are set by the host; their down and up flags last one frame.
	public static class Input {
		static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static bool[] s_button = new bool[3];
		static bool[] s_buttonDown = new bool[3];
		static bool[] s_buttonUp = new bool[3];
		static Vector3 s_lastMousePosition;

		// Pixels, origin bottom-left.
		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetMouseButton(int button) { return s_button[button]; }
		public static bool GetMouseButtonDown(int button) { return s_buttonDown[button]; }
		public static bool GetMouseButtonUp(int button) { return s_buttonUp[button]; }

		// The mouse's move this frame.
		public static float GetAxis(string axisName) {
			Vector3 delta = mousePosition - s_lastMousePosition;
			return axisName == "Mouse X" ? delta.x : delta.y;
		}

		public static void SetKey(KeyCode key, bool held) {
			if (held && s_held.Add(key)) s_down.Add(key);
			if (!held) s_held.Remove(key);
		}

		public static void SetMouseButton(int button, bool held) {
			if (held != s_button[button]) {
				if (held) s_buttonDown[button] = true; else s_buttonUp[button] = true;
			}
			s_button[button] = held;
		}

		internal static void EndFrame() {
			s_down.Clear();
			s_buttonDown = new bool[3];
			s_buttonUp = new bool[3];
			s_lastMousePosition = mousePosition;
		}

		internal static void Reset() {
			s_held.Clear();
			s_button = new bool[3];
			touches = new Touch[0];
			EndFrame();
		}
	}

	public static class Random {
		static System.Random s_random = new System.Random();

		public static int seed { set { s_random = new System.Random(value); } }

		// The max is exclusive; an empty range gives min.
		public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }

		public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
	}

	public static class Debug {
		public static void Log(object message) { Engine.Print(message.ToString()); }
		public static void LogWarning(object message) { Engine.Print("Warning: " + message); }
		public static void LogError(object message) { Engine.Print("Error: " + message); }
	}

	public static class Profiler {
		public static void BeginSample(string name) {}
		public static void EndSample() {}
	}
}
