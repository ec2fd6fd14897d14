/*
 * Pool link for one instance: its prefab, list neighbours and in-use flag.
 */
using UnityEngine;

public class ObjectNode : MonoBehaviour {
	public GameObject prefab;
	public ObjectNode next;
	public ObjectNode prev;
	public bool isActive;

	private void Awake() {
		useGUILayout = false;
	}
}
