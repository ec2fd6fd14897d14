/*
 * Keeps the camera easing toward the Player plus a fixed offset on each physics step, and sizes
 * the orthographic view from screen height and a sprite scale. Start must bind the Player before
 * FixedUpdate or SnapToPlayer use it. In debug mode, holding the right mouse button pans the
 * camera freely, and DoGUI shows a scale slider.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public bool m_useDebug;

    public float m_followFactor;
    public Vector3 m_cameraOffset;
    public float m_spriteScale;

    protected Player m_player;

    private void FixedUpdate()
    {
        if(m_useDebug && Input.GetMouseButton(1))
        {
            Vector3 delta = new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"), 0.0f);
            transform.position += delta;
        }
        else
        {
            // Each fixed step closes m_followFactor of the remaining gap, so with a factor of 0.1
            // the camera covers 10% of the distance per step.
            transform.position = Vector3.Lerp(transform.position, m_player.transform.position + m_cameraOffset, m_followFactor);
        }
    }

    private void Start()
    {
        if(!(m_player = (Player)FindObjectOfType(typeof(Player))))
            Debug.LogError("Camera couldn't bind Player");

        // Screen.height / 16 is integer division. At height 800 and scale 2 that gives 800/16 =
        // 50, then 50/2 = 25. The Max keeps a zero scale from dividing by zero.
        if(Screen.height >= 640)
            camera.orthographicSize = Screen.height / 16 / Mathf.Max(m_spriteScale, 0.01f);
        else
            camera.orthographicSize = Screen.height / 8 / Mathf.Max(m_spriteScale, 0.01f);
    }

    public void DoGUI()
    {
        if(m_useDebug)
        {
            GUI.Label(new Rect(0.0f, 140.0f, 200.0f, 20.0f), "Camera Scale: " + m_spriteScale);
            m_spriteScale = GUI.HorizontalSlider(new Rect(0.0f, 160.0f, 200.0f, 20.0f), m_spriteScale, 1.0f, 256.0f);
            camera.orthographicSize = Screen.height / 16 / Mathf.Max(m_spriteScale, 0.01f);
        }
    }

    public void SnapToPlayer()
    {
        transform.position = m_player.transform.position + m_cameraOffset;
    }
}
