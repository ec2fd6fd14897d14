/*
 * Recycles GameObjects per prefab. Each prefab maps to an ObjectPool holding two doubly linked
 * lists of ObjectNode components, active and inactive, chained through each node's next and prev.
 * InstantiateObject moves the head of the inactive list to the head of the active list and
 * re-enables it, creating a new instance only when none is free. DestroyObject does the reverse
 * and disables the object's components. Update preallocates instances from m_preallocateList over
 * several frames, then destroys them into the inactive lists. With s_disableRecycler set, both
 * calls fall back to plain Instantiate and Destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool {
	public GameObject prefab;

	public ObjectNode active;
	public ObjectNode inactive;

	/// <summary>
	/// Number of instances created for this prefab through the pool, active and inactive together;
	/// shown by DoGUI.
	/// </summary>
	public int count;
}

/// <summary>
/// Inspector-editable request to create count instances of prefab during preallocation.
/// </summary>
[System.Serializable]
public class PreallocateEntry {
	public GameObject prefab;
	public int count;
}

public class ObjectManager : MonoBehaviour {
	public static ObjectManager s_instance;
	public static bool s_disableRecycler = false;

	public int m_preallocateMaxPerFrame = 0;
	public PreallocateEntry[] m_preallocateList;
	protected int m_preallocateCursor;
	protected int m_preallocatedThisFrame;
	protected List<GameObject> m_preallocatedInstances;

	protected bool m_preallocateDone;

	protected Dictionary<GameObject, ObjectPool> m_pool;
	
	protected Settings m_settings;

	private void Awake() {
		if (s_instance == null) {
			s_instance = this;
		}
		m_pool = new Dictionary<GameObject, ObjectPool>();
		useGUILayout = false;
	}

	private void Start() {
		m_settings = Settings.Bind();
		m_preallocatedInstances = new List<GameObject>();
	}

	private void Update () {
		if (!m_preallocateDone) {
			m_preallocatedThisFrame = 0;
			if (m_preallocateCursor >= m_preallocateList.Length) {
				// delete preallocated pointers
				foreach (GameObject instanceGo in m_preallocatedInstances) {
					ObjectNode instance = (ObjectNode)instanceGo.GetComponent(typeof(ObjectNode));
					// Marked active first because DestroyObject logs an error for, and skips, nodes
					// that are already inactive.
					instance.isActive = true;
					DestroyObject(instance);
				}
				m_preallocatedInstances.Clear();

				m_preallocateDone = true;
				return;
			}

			// The cap is checked between entries, so a whole entry is created even if it
			// overshoots: with a cap of 10 and counts 4, 8 and 3, frame one creates 12, frame two
			// creates 3 and ends the list, and frame three releases all 15 into the inactive
			// lists.
			while (m_preallocatedThisFrame < m_preallocateMaxPerFrame) {
				PreallocateEntry preallocInfo = m_preallocateList[m_preallocateCursor++];
				for (int i=0; i<preallocInfo.count; ++i) {
					GameObject preallocatedObject = InstantiateObject(preallocInfo.prefab, transform.position, Quaternion.identity);
					ObjectNode instance = (ObjectNode)preallocatedObject.GetComponent(typeof(ObjectNode));
					instance.isActive = false;
					if (preallocatedObject) {
						m_preallocatedInstances.Add(preallocatedObject);
						m_preallocatedThisFrame++;
					}
				}
				Debug.Log("ObjectManager pre-allocated "+preallocInfo.count+" of "+preallocInfo.prefab.name);

				if (m_preallocateCursor >= m_preallocateList.Length) {
					break;
				}
			}
		}
	}

	protected void Activate(GameObject gameObject, bool tf) {
		// Covers every script on the object and its children, so their Update stops while the
		// object is pooled.
		Behaviour[] runtimeComponents = gameObject.GetComponentsInChildren<Behaviour>();
		foreach (Behaviour behaviour in runtimeComponents) {
			behaviour.enabled = tf;
		}
		Renderer[] runtimeRenderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in runtimeRenderers) {
			renderer.enabled = tf;
		}
		ParticleEmitter[] runtimeEmitters = gameObject.GetComponentsInChildren<ParticleEmitter>();
		for (int i=0; i<runtimeEmitters.Length; ++i) {
			// Clearing runs on both pooling and reuse, so particles left from a previous use are
			// removed.
			runtimeEmitters[i].ClearParticles();
			runtimeEmitters[i].enabled = tf;
		}
	}

	/// <summary>
	/// Overload chosen for any Component that is not an ObjectNode; it only logs an error.
	/// </summary>
	public static void DestroyObject(Component invalidTarget) {
		Debug.LogError("Can't destroy object with type "+invalidTarget.GetType()+", must send a GameObject or ObjectNode");
	}
	public static void DestroyObject(GameObject target) {
		ObjectNode node = (ObjectNode)target.GetComponent(typeof(ObjectNode));
		if (node) {
			DestroyObject(node);
		} else {
			Debug.LogError("Can't destroy an object that doesn't have an ObjectNode");
		}
	}
	public static void DestroyObject(ObjectNode target) {
		Profiler.BeginSample("ObjectManager.DestroyObject");
		if (s_disableRecycler) {
			GameObject.Destroy(target.gameObject);
			Profiler.EndSample();
			return;
		}
		// perform some debugging
		if (!s_instance.m_pool.ContainsKey(target.prefab)) {
			Debug.LogError("Destroyed object of unknown type: "+target.gameObject.name);
		}
		if (!target.isActive) {
			Debug.LogError("Tried to destroy "+target.gameObject.name+" but it has already been destroyed!");
			Profiler.EndSample();
			return;
		}

		// Parks the object under the manager at z = -100 and sends DisableObject before its
		// components are switched off below.
		target.transform.position = new Vector3(0,0,-100);
		target.transform.parent = s_instance.transform;
		target.gameObject.SendMessage("DisableObject", SendMessageOptions.DontRequireReceiver);

		// unlink from current pool
		if (target.prev) {
			target.prev.next = target.next;
		}
		if (target.next) {
			target.next.prev = target.prev;
		}
		if (target == s_instance.m_pool[target.prefab].active) {
			s_instance.m_pool[target.prefab].active = target.next;
		}

		// link as head of inactive
		target.prev = null;
		target.next = s_instance.m_pool[target.prefab].inactive;
		if (s_instance.m_pool[target.prefab].inactive) {
			s_instance.m_pool[target.prefab].inactive.prev = target;
		}


		target.isActive = false;
		Profiler.BeginSample("Activate");
		s_instance.Activate(target.gameObject, false);
		Profiler.EndSample();

		s_instance.m_pool[target.prefab].inactive = target;

		Profiler.EndSample();
	}

	public static void DoGUI() {
		if (!s_instance.m_settings.ShowObjectManager) {
			return;
		}
		GUI.skin = null;

		// Pool counts are drawn 25 lines per 200 pixel column from y = 100; the 26th pool starts a
		// second column at x = 200.
		int currentVertCount = 0;
		int currentHorizCount = 0;
		int linesPerColumn = 25;
		int columnWidth = 200;

		foreach (KeyValuePair<GameObject, ObjectPool> pair in s_instance.m_pool) {
			GUI.Label(new Rect(currentHorizCount*columnWidth, 100+currentVertCount*20, columnWidth, 20), pair.Value.prefab.name+": "+pair.Value.count);
			currentVertCount++;
			if (currentVertCount >= linesPerColumn) {
				currentVertCount = 0;
				currentHorizCount++;
			}
		}
	}
	
	// utility function to get the singleton instance
	public static ObjectManager GetInstance() {
		return s_instance;
	}

	public static GameObject InstantiateObject(Component prefab, Vector3 position, Quaternion rotation) {
		return InstantiateObject(prefab.gameObject, position, rotation);
	}

	public static GameObject InstantiateObject(GameObject prefab, Vector3 position, Quaternion rotation) {
		Profiler.BeginSample("ObjectManager.InstantiateObject");
		if (s_disableRecycler) {
			// we are supposed to disable recycling totally
			GameObject newObjectInst = (GameObject)GameObject.Instantiate(prefab, position, rotation);
			// Unpooled instances are only parented under the manager; they never enter a pool
			// list, and DestroyObject in this mode destroys them outright.
			newObjectInst.transform.parent = s_instance.transform;
			ObjectNode node = (ObjectNode)newObjectInst.GetComponent(typeof(ObjectNode));
			node.isActive = true;
			Profiler.EndSample();
			return newObjectInst;
		}

		if (!s_instance.m_pool.ContainsKey(prefab)) {
			// if this type of object isn't indexed in the pool yet, create an entry
			ObjectPool pool = new ObjectPool();
			pool.prefab = prefab;
			s_instance.m_pool.Add(prefab, pool);
		}

		// check here if we have a free node
		if (s_instance.m_pool[prefab].inactive != null) {
			ObjectNode node = s_instance.m_pool[prefab].inactive;
			// move head of inactive forward
			s_instance.m_pool[prefab].inactive = s_instance.m_pool[prefab].inactive.next;
			// unlink future head
			if (s_instance.m_pool[prefab].inactive) {
				s_instance.m_pool[prefab].inactive.prev = null;
			}

			// link into head of old active
			node.next = s_instance.m_pool[prefab].active;
			node.prev = null;
			if (s_instance.m_pool[prefab].active) {
				s_instance.m_pool[prefab].active.prev = node;
			}
			s_instance.m_pool[prefab].active = node;

			s_instance.Activate(node.gameObject, true);
			node.transform.position = position;
			node.transform.rotation = rotation;
			// Sent after re-enabling and placing the object so handlers see its new position.
			node.gameObject.SendMessage("RefreshObject", SendMessageOptions.DontRequireReceiver);
			node.isActive = true;
			Profiler.EndSample();
			return node.gameObject;

		} else {
			// create new object instance
			GameObject newObjectInst = (GameObject)GameObject.Instantiate(prefab, position, rotation);
			newObjectInst.transform.parent = s_instance.transform;
			// Every pooled prefab must carry an ObjectNode; the node records its prefab here so
			// DestroyObject can find its pool.
			ObjectNode node = (ObjectNode)newObjectInst.GetComponent(typeof(ObjectNode));

			node.next = s_instance.m_pool[prefab].active;
			if (s_instance.m_pool[prefab].active) {
				s_instance.m_pool[prefab].active.prev = node;
			}
			s_instance.m_pool[prefab].active = node;
			s_instance.m_pool[prefab].count++;
			node.prefab = prefab;
			node.isActive = true;

			// After preallocation, a new instance means the pool ran empty at runtime.
			if (s_instance.m_preallocateDone) {
				Debug.LogWarning("ObjectManager allocated a new runtime instance of "+prefab.name);
			}
			Profiler.EndSample();
			return newObjectInst;
		}
	}

	/// <summary>
	/// Reports whether preallocation has finished and released its instances.
	/// </summary>
	public static bool IsReady() {
		return s_instance.m_preallocateDone;
	}
}
