// Stand-in for the Unity engine: the object model the game's scripts call, written from their calls.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public Type m_type;
		public RequireComponent(Type type) { m_type = type; }
	}

	public class Object {
		protected string m_name;
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		internal virtual bool IsAlive() { return !m_destroyed; }

		// A destroyed object compares equal to null and is false, as in the engine.
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || !a.IsAlive();
			bool bNull = (object)b == null || !b.IsAlive();
			return (aNull || bNull) ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object obj) { return obj != null; }
		public override bool Equals(object obj) { return base.Equals(obj); }
		public override int GetHashCode() { return base.GetHashCode(); }

		// Gone at the end of the frame.
		public static void Destroy(Object obj) { Engine.s_destroyQueue.Add(obj); }

		public static void DontDestroyOnLoad(Object obj) {
			(obj is Component ? ((Component)obj).gameObject : (GameObject)obj).m_keep = true;
		}

		public static Object FindObjectOfType(Type type) {
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		// Scene objects only: never a prefab, never a destroyed object. The array is of the asked type.
		public static Object[] FindObjectsOfType(Type type) {
			List<Component> found = new List<Component>();
			foreach (GameObject go in Engine.s_scene) {
				foreach (Component component in go.m_components) {
					if (type.IsInstanceOfType(component) && component) found.Add(component);
				}
			}
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.ToArray().CopyTo(result, 0);
			return result;
		}

		// Clones a GameObject with its components, their field values and its children into the scene.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			List<Component> created = new List<Component>();
			// Only a GameObject can be passed here. A component, such as a ScoreEvent, throws
			// InvalidCastException, whereas Unity would clone that component's GameObject and
			// return the cloned component.
			GameObject clone = ((GameObject)original).Clone(created);
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			foreach (Component component in created) {
				if (component is MonoBehaviour) Engine.Call(component, "Awake", null);
			}
			return clone;
		}
	}

	public class GameObject : Object {
		internal List<Component> m_components = new List<Component>();
		internal bool m_keep;
		internal bool m_isPrefab;
		public Transform transform;

		public GameObject(string name) : this(name, false) {}

		internal GameObject(string name, bool isPrefab) {
			m_name = name;
			m_isPrefab = isPrefab;
			transform = new Transform();
			transform.m_gameObject = this;
			if (!isPrefab) Engine.s_scene.Add(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(required.m_type) == null) AddComponent(required.m_type);
			}
			Component component = (Component)Activator.CreateInstance(type);
			component.m_gameObject = this;
			m_components.Add(component);
			if (!m_isPrefab && component is MonoBehaviour) Engine.Call(component, "Awake", null);
			return component;
		}

		public Component GetComponent(Type type) {
			foreach (Component component in m_components) {
				if (type.IsInstanceOfType(component)) return component;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			foreach (Component component in m_components) {
				if (component is T) found.Add((T)component);
			}
			foreach (Transform child in transform.m_children) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			return found.ToArray();
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		// Calls the method, whatever its access, on every MonoBehaviour of this object.
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			// The options argument is ignored. With RequireReceiver, Unity logs an error when no
			// component has the method, but this stub stays silent.
			foreach (Component component in m_components.ToArray()) {
				if (component is MonoBehaviour) Engine.Call(component, methodName, value);
			}
		}

		internal GameObject Clone(List<Component> created) {
			// The clone keeps the original's name, unlike Unity, which appends "(Clone)".
			GameObject clone = new GameObject(name);
			clone.transform.position = transform.position;
			clone.transform.rotation = transform.rotation;
			clone.transform.localScale = transform.localScale;
			foreach (Component component in m_components) {
				Component copy = component.Copy();
				copy.m_gameObject = clone;
				clone.m_components.Add(copy);
				created.Add(copy);
			}
			foreach (Transform child in transform.m_children) child.gameObject.Clone(created).transform.parent = clone.transform;
			return clone;
		}

		internal void MarkDestroyed() {
			m_destroyed = true;
			foreach (Transform child in transform.m_children) child.gameObject.MarkDestroyed();
		}
	}

	public class Component : Object {
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public AudioSource audio { get { return (AudioSource)GetComponent(typeof(AudioSource)); } }
		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }

		internal override bool IsAlive() { return !m_destroyed && m_gameObject.IsAlive(); }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			m_gameObject.SendMessage(methodName, value, options);
		}

		/// <summary>
		/// This is a shallow copy, so clones share arrays and object references with the original.
		/// Unity copies serialized arrays and points references within the cloned hierarchy at the
		/// clone's own parts.
		/// </summary>
		internal virtual Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public bool useGUILayout = true;
		internal bool m_started;

		internal override Component Copy() {
			MonoBehaviour copy = (MonoBehaviour)base.Copy();
			copy.m_started = false;
			return copy;
		}
	}

	// Positions are kept in world space; a parent only groups its children.
	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> m_children = new List<Transform>();
		protected Transform m_parent;

		public Transform parent {
			get { return m_parent; }
			set {
				if ((object)m_parent != null) m_parent.m_children.Remove(this);
				m_parent = value;
				if ((object)value != null) value.m_children.Add(this);
			}
		}

		/// <summary>
		/// Only direct children are matched, by exact name. Unlike Unity, this stub does not follow
		/// "a/b" paths.
		/// </summary>
		public Transform Find(string name) {
			foreach (Transform child in m_children) {
				if (child.name == name) return child;
			}
			return null;
		}
	}
}
