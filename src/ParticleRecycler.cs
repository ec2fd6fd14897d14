/*
 * Returns a pooled particle effect to ObjectManager once maxEnergy seconds pass since its last
 * birth while emitting. DisableObject and RefreshObject answer the messages ObjectManager sends on
 * pooling and reuse, stopping the emitter or restarting it with a new birth time.
 */
using UnityEngine;

public class ParticleRecycler : MonoBehaviour {
	protected ParticleEmitter m_emitter;
	protected ObjectNode m_objectNode;
	protected float m_birthTime;

	private void Awake() {
		useGUILayout = false;
	}
	
	private void Start() {
		m_emitter = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
		m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
		m_birthTime = Time.time;
	}
	
	private void Update () {
		if (!m_objectNode.isActive) {
			return;
		}
		if (m_emitter.emit && Time.time - m_birthTime >= m_emitter.maxEnergy) {
			ObjectManager.DestroyObject(m_objectNode);
		}
	}

	public void DisableObject() {
		m_emitter.ClearParticles();
		m_emitter.emit = false;
	}

	public void RefreshObject() {
		m_emitter.emit = true;
		m_birthTime = Time.time;
		m_emitter.ClearParticles();
		m_emitter.Emit();
	}
}
