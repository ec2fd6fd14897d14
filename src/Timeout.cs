using UnityEngine;

/// <summary>
/// Timeout will destroy its game object after the specified duration
/// </summary>
public class Timeout : MonoBehaviour
{
	public float m_duration; // how long until we die
	protected float m_birthTime; // the time we were
	
	void Start()
	{
		m_birthTime = Time.time;
	}
	
	void Update()
	{
		// A duration of zero or less destroys the object on its first Update.
		if (Time.time - m_birthTime >= m_duration)
		{
			Object.Destroy(gameObject);
		}
	}
}
