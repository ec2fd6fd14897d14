using UnityEngine;

public class ScoreEvent : MonoBehaviour
{
    // Constants for inspector panel
    public float    m_scaleDuration;
    public int      m_minScoreForSizing     = 0;        // Message sizes based on score in this range
    public int      m_maxScoreForSizing;
    public float    m_minSize;                          // The font will be this in world units
    public float    m_maxSize;                          // The font will be this in world units
    public float    m_minPause;                         // Pause duration based on score in this range
    public float    m_maxPause;

    // Private
    protected float m_targetScale   = 0.0f;
    protected float m_startTime     = 0.0f;
    protected bool  m_hasStarted    = false;
    protected float m_pauseDuration = 0.0f;

    protected ObjectNode m_objectNode   = null;


    //
    // Unity
    //

    // Awake
    void Awake()
    {
        useGUILayout = false;
    }

	// Use this for initialization
	void Start () 
    {
        m_objectNode = (ObjectNode)GetComponent(typeof(ObjectNode));
	}
	
	// Update
	void Update () 
    {
        // Pooled instances that are inactive keep their timer but do no work.
        if (!m_objectNode.isActive)   return;
        if (!m_hasStarted)        return;


        // Get the effect time
        float time = Time.time - m_startTime;

        // Scale up until the pause
        if (time < m_scaleDuration)
        {
            // Grows from 0 to the target scale over m_scaleDuration, holds for the pause, then
            // shrinks over the same duration; e.g. with 0.2 s and a 1 s pause it is gone after 1.4
            // s.
            float t = Mathf.Clamp(time / m_scaleDuration, 0.0f, 1.0f);
            transform.localScale = Vector3.one * t * m_targetScale;
            return;
        }

        // So we can pause
        if (time > m_scaleDuration && time <= m_scaleDuration + m_pauseDuration)
        {
            transform.localScale = Vector3.one * m_targetScale;
            return;
        }


        // Scale back down until we're gone
        if (time > m_scaleDuration+m_pauseDuration  &&  time <= m_scaleDuration*2.0f+m_pauseDuration)
        {
            float t = 1.0f - Mathf.Clamp((time - m_pauseDuration - m_scaleDuration) / m_scaleDuration, 0.0f, 1.0f);
            transform.localScale = Vector3.one * t * m_targetScale;
            return;
        }


        // Delete
        if (time > m_scaleDuration*2.0f + m_pauseDuration)
        {
            // Goes back to the pool through the node; RefreshObject restarts the timer when
            // it is reused.
            ObjectManager.DestroyObject(m_objectNode);
            return;
        }

	}   // Update

    // Set duration to pause
    public void SetPauseDuration(float duration)
    {
        m_pauseDuration = duration;
    }   // SetPauseDuration
    

    // Setup from parent
    public void Setup(int score, string message, float durationScale, bool hideScoreAmount)
    {
        // Set up the text
        TextMesh textMesh = (TextMesh)GetComponent(typeof(TextMesh));
        if (textMesh == null)
        {
            Debug.LogError(name + " couldn't find its TextMesh");
            return;
        }
        
        // Message?
        if (message.Length > 0)
        {
            // Custom string
            if (hideScoreAmount)
                textMesh.text = message;
            else
                textMesh.text = message + "\n+" + score;
        } else
        {
            // Score string
            if (hideScoreAmount)
                textMesh.text = string.Empty;
            else
                textMesh.text = "+" + score;
        }

        // Start at 0 scale
        transform.localScale = Vector3.zero;


        // Scale the target size and duration of pause based on message scoring
        // This relative scalar is the same for both fonts, duration, lerping min..max
        float scoreRelative = Mathf.Clamp((Mathf.Max( (float)(score - m_minScoreForSizing), 0.0f)) / (m_maxScoreForSizing - m_minScoreForSizing), 0.0f, 1.0f);

        m_targetScale  = m_minSize   + (m_maxSize   - m_minSize)  *scoreRelative;
        m_pauseDuration= m_minPause  + (m_maxPause  - m_minPause) *scoreRelative;
        // Scales the pause only; the grow and shrink time stays fixed.
        m_pauseDuration *= durationScale;


        // Start the timer only after setting everything up
        m_startTime = Time.time;
        m_hasStarted = true;
    }   // Setup

    public void RefreshObject()
    {
        // Restarts the animation with the values from the last Setup when the pool reuses the
        // object.
        m_startTime = Time.time;
        m_hasStarted = true;
    }

}
