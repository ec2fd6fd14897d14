/*
 * Draws the heads-up display when another object calls DoGUI. It shows a vignette, a background
 * box, and either a loading label or the Scene's remaining time and level with the Player's score,
 * plus a blinking timed message. Layout rects are authored for a 1024×768 canvas and scaled to the
 * actual screen. Message opens a display window for new text, and SetReady switches from the
 * loading label to the live stats.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
    protected Scene m_scene;
    protected Player m_player;

    public GUISkin m_skin;
    public Rect m_backgroundRect;
    public Rect m_timeRect;
    public Rect m_levelRect;
    public Rect m_scoreRect;
    public Rect m_messageRect;
    public Texture m_vignetteTexture;

    protected Rect m_fullscreenRect;

    protected string m_message;
    protected float m_messageTime;
    public float m_messageDuration;

    protected HUDState m_state;

    private void Start()
    {
        if(!(m_scene = (Scene)FindObjectOfType(typeof(Scene))))
            Debug.LogError("HUD couldn't bind Scene");
        if(!(m_player = (Player)FindObjectOfType(typeof(Player))))
            Debug.LogError("HUD couldn't bind Player");

        m_fullscreenRect = new Rect(0.0f, 0.0f, 1024.0f, 768.0f);
    }

    public void DoGUI()
    {
        float scaleX = Screen.width / 1024.0f;
        float scaleY = Screen.height / 768.0f;
        // Scaling GUI.matrix stretches the 1024×768 layout to any screen; a 2048×1536 screen gives
        // scale 2 on both axes.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scaleX, scaleY, 1.0f));
        GUI.DrawTexture(m_fullscreenRect, m_vignetteTexture);

        float time = m_scene.GetTime();
        int level = m_scene.GetLevel();
        int score = m_player.GetScore();

        GUI.skin = m_skin;
        GUI.Box(m_backgroundRect, string.Empty);

        switch(m_state)
        {
            case HUDState.Loading:
                GUI.Label(m_timeRect, "Caching...");
                break;
            case HUDState.Ready:
                // Ceil shows 4.2 seconds as 5, and the Max keeps a negative remainder from showing
                // below 0.
                GUI.Label(m_timeRect, "Time: " + (int)Mathf.Max(Mathf.Ceil(time), 0.0f));
                GUI.Label(m_levelRect, "Level: " + level);
                GUI.Label(m_scoreRect, "Score: " + score);
                break;
        }

        if(Time.time - m_messageTime < m_messageDuration)
        {
            // Truncating Time.time × 3 flips parity every third of a second, so the message blinks
            // on and off during its window.
            if((int)(Time.time * 3.0f) % 2 == 0)
                GUI.Label(m_messageRect, m_message);
        }
        // Later GUI, such as the debug overlays, is drawn in screen pixels.
        GUI.matrix = Matrix4x4.identity;
    }

    public void Message(string message)
    {
        m_message = message;
        m_messageTime = Time.time;
    }

    public void SetReady()
    {
        m_state = HUDState.Ready;
    }
}
