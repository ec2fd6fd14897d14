using UnityEngine;


/// <summary>
/// Map cell built by Scene; obstruction decides whether it blocks moves and spawns.
/// </summary>
public class Tile : MonoBehaviour
{
    // Constants
    public bool     isObstruction   = false; // Can we move through this square?

    // Private
    protected SpriteAnimator  m_animator  = null;
    protected ObjectNode      m_node      = null;

    // Start
    private void Start()
    {
        m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator));

        // Refresh by getting the object node
        m_node = (ObjectNode)GetComponent(typeof(ObjectNode));
        if (!m_node)
        {
            Debug.LogError(name + " requires an ObjectNode");
        }

        // Start runs only once per instance, so pooled reuse needs a separate refresh.
        RefreshObject();
    }

    // Refresh object when re-activated from the object pool
    private void RefreshObject()
    {
        if (m_animator != null)
        {
            m_animator.SetAnimation("Idle");
            m_animator.SetFlipHorizontal(true);
        }
    }   // RefreshObject

}
