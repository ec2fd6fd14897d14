// Stand-in for the Unity engine: GUI, audio and the parts that draw nothing here (camera, renderers,
// meshes, particles, physics, gizmos), kept as plain data the game's scripts read and write.
namespace UnityEngine {
	public class GUISkin : Object {}

	// Immediate mode: the text drawn is kept in Engine.Text; Button is true in the frame mouse button
	// 0 goes down inside its rect, taken into GUI space through GUI.matrix with y from the top.
	public static class GUI {
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin;
		public static Color color = Color.white;

		public static void Label(Rect position, string text) {
			if (!string.IsNullOrEmpty(text)) Engine.Text.Add(text);
		}
		public static void Label(Rect position, string text, string style) { Label(position, text); }
		public static void Box(Rect position, string text) { Label(position, text); }
		public static void DrawTexture(Rect position, Texture image) {}

		public static bool Button(Rect position, string text) {
			Engine.Text.Add("[" + text + "]");
			return Input.GetMouseButtonDown(0) && position.Contains(Mouse());
		}

		// The value under the held mouse inside the rect, else the value given.
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) {
			Vector2 mouse = Mouse();
			if (!Input.GetMouseButton(0) || !position.Contains(mouse)) return value;
			return leftValue + (mouse.x - position.x) / position.width * (rightValue - leftValue);
		}

		static Vector2 Mouse() {
			return matrix.InversePoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		}
	}

	public class AudioClip : Object {
		public float length;

		public AudioClip(string name, float length) { m_name = name; this.length = length; }
	}

	// Plays until the clip's length has passed; a started sound is logged as "Sound: NAME".
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool playOnAwake = true;
		protected float m_stopTime;

		public bool isPlaying { get { return Time.time < m_stopTime; } }

		public void Play() {
			m_stopTime = Time.time + clip.length;
			Engine.Print("Sound: " + clip.name);
		}

		public void Stop() { m_stopTime = 0; }
	}

	public struct Ray {}

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			return false;
		}
	}

	// Editor only: draws nothing.
	public static class Gizmos {
		public static Color color;
		public static void DrawWireSphere(Vector3 center, float radius) {}
	}

	// An orthographic camera that renders nothing.
	public class Camera : Behaviour {
		public float orthographicSize = 5;

		public static Camera main { get { return (Camera)FindObjectOfType(typeof(Camera)); } }

		public Vector3 WorldToScreenPoint(Vector3 position) {
			float pixelsPerUnit = Screen.height / (2 * orthographicSize);
			Vector3 delta = (position - transform.position) * pixelsPerUnit;
			return new Vector3(delta.x + Screen.width / 2.0f, delta.y + Screen.height / 2.0f, position.z - transform.position.z);
		}

		public Ray ScreenPointToRay(Vector3 position) { return new Ray(); }
	}

	public class Texture : Object {
		public int width;
		public int height;
	}

	public class Material : Object {
		public Texture mainTexture;
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
	}

	public class MeshRenderer : Renderer {}

	public class Mesh : Object {
		public Vector2[] uv = new Vector2[0];
	}

	// A clone gets its own mesh.
	public class MeshFilter : Component {
		public Mesh mesh;

		internal override Component Copy() {
			MeshFilter copy = (MeshFilter)base.Copy();
			copy.mesh = new Mesh();
			copy.mesh.uv = (Vector2[])mesh.uv.Clone();
			return copy;
		}
	}

	public class TextMesh : Component {
		public string text;
	}

	// Counts the particles it holds: Emit adds a burst of one, ClearParticles empties it.
	public class ParticleEmitter : Component {
		public bool enabled = true;
		public bool emit = true;
		public float maxEnergy;
		public int particleCount;

		public void Emit() { particleCount++; }
		public void ClearParticles() { particleCount = 0; }
	}
}
