/*
 * Runs the front-end menu as a state machine over ShellState, fading between states and driving
 * the Scene from menu input. RequestState stores a target and an exit time; Update lowers
 * m_shellPresence from 1 to 0 over m_transitionTime and then calls SetState, which resets the
 * enter time so presence climbs back to 1. DoGUI draws the current state's screen each time it is
 * called, scaled from a 1024x768 layout. Its buttons request states on both objects at once, for
 * example PLAY sends the Shell to Disabled and the Scene to Loading, while Scene itself asks the
 * Shell for GameOver once its own GameOver state is entered.
 */
using UnityEngine;


/* Shell class
 * 
 * Wraps systems that are always necessary for the rest of the game to function.  
 *  Handles high-level state, UI, and transitions
 */

public class Shell : MonoBehaviour 
{
    // Scene reference
    protected Scene m_scene = null;

    // Inspector
    public ShellState   m_defaultState;
    public GUISkin      m_skin              = null;

    /// <summary>
    /// Seconds for each fade. Only the starting state's exit uses the inspector value, since
    /// SetState sets it to 0.5 on entering Title and to 0 on leaving it.
    /// </summary>
    public float        m_transitionTime;               // Seconds

    // Different GUI rects for each state
    public Rect         m_preallocRect          = new Rect();

    /// <summary>
    /// These rects are in 1024x768 layout units, because DoGUI scales GUI.matrix to the real
    /// screen.
    /// </summary>
    public Rect         m_titleRect             = new Rect();
    public Rect         m_playButtonRect        = new Rect();
    public Rect         m_aboutButtonRect       = new Rect();

    public Rect         m_aboutTitleRect        = new Rect();
    public Rect         m_aboutBodyRect         = new Rect();
    public Rect         m_backButtonRect        = new Rect();

    public Rect         m_gameOverTitleRect     = new Rect();
    public Rect         m_gameOverRestartRect   = new Rect();
    public Rect         m_gameOverQuitRect      = new Rect();

    protected Rect      m_fullscreenRect;

    public Texture      m_titleSplash           = null;


    // Private states
    protected ShellState    m_state             = ShellState.None;
    /// <summary>
    /// None means no request is pending; several GUI branches act only in that case.
    /// </summary>
    protected ShellState    m_targetState       = ShellState.None;
    protected float         m_stateEnterTime    = 0.0f;
    protected float         m_stateExitTime     = 0.0f;
    /// <summary>
    /// Runs 0..1 and is used as the title splash alpha while it fades in.
    /// </summary>
    protected float         m_shellPresence     = 0.0f;
    /// <summary>
    /// Set when Intro hands over to Title so the splash appears at full alpha instead of fading in
    /// from transparent.
    /// </summary>
    protected bool          m_overrideTitleFade = false;


    // Start
    void Start()
    {
        // Covers the whole 1024x768 layout that DoGUI scales to the screen.
        m_fullscreenRect = new Rect(0, 0, 1024, 768);

        m_state         = m_defaultState;
        m_targetState   = ShellState.None;
        m_stateEnterTime= Time.time;
        m_stateExitTime = 0.0f;

        m_scene = (Scene)FindObjectOfType(typeof(Scene));
        if (!m_scene)
        {
            Debug.LogError("Shell couldn't bind Scene");
        }
    }

    // Update
    void Update()
    {
        if (m_targetState != ShellState.None)
        {
            // Falls from 1 at the request time; with a 0.5 s transition, 0.25 s after the request
            // this gives 0.5.
            m_shellPresence = Mathf.Clamp(1.0f - (Time.time-m_stateExitTime) / m_transitionTime, 0.0f, 1.0f);

            // Change states once fully swapped out
            if (m_shellPresence == 0.0f)
            {
                // The swap waits for the fade-out to reach exactly 0, which the clamp guarantees
                // once the transition time has passed.
                SetState(m_targetState);
            }
        } else
        {
            // Rises from 0 at state entry to 1 after m_transitionTime.
            m_shellPresence = Mathf.Clamp((Time.time - m_stateEnterTime) / m_transitionTime, 0.0f, 1.0f);
        }
    }   // Update

    // Do GUI
    public void DoGUI()
    {
        // Scale the GUI from a 1024x768 layout to the screen
        float scaleX = Screen.width / 1024.0f;
        float scaleY = Screen.height / 768.0f;
        // A 2048x1536 screen gives scale 2 on both axes, so the fixed rects stretch to fit.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scaleX, scaleY, 1.0f));
        GUI.skin = m_skin;

        switch (m_state)
        {
            case ShellState.Disabled:
                break;

            case ShellState.Intro:
                // Hide between the time we start initializing and the time our scene is loaded and ready
                GUI.DrawTexture(m_fullscreenRect, m_titleSplash);

                // Intro waits on ObjectManager.IsReady; the pending check keeps this from
                // requesting Title again during the fade.
                if (m_targetState == ShellState.None && ObjectManager.IsReady())
                {
                    m_overrideTitleFade = true;
                    RequestState(ShellState.Title);
                }

                break;

           case ShellState.Title:
                {
                    // don't preallocate or make title fade if we want to override this frame
                    if (!m_overrideTitleFade) 
                        GUI.color = new Color(1.0f, 1.0f, 1.0f, m_shellPresence);
                    else if (m_shellPresence >= 1.0f)
                        m_overrideTitleFade = false;


                    GUI.DrawTexture(m_fullscreenRect, m_titleSplash);

                    GUI.color = Color.white;

                    // Buttons are live during the first second, at full presence, or while the
                    // fade override is on, and act only while no request is pending.
                    if (m_overrideTitleFade || Time.time - m_stateEnterTime < 1.0f || m_shellPresence >= 1.0f)
                    {
                        // GUI.Button runs first so the button is still drawn even while a request
                        // is pending. The Scene then loads its map and moves itself to Playing.
                        if ((GUI.Button(m_playButtonRect, "PLAY") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.P)) && m_targetState == ShellState.None)
                        {
                            AudioMixer.PlaySound("GUI Button");

                            RequestState(ShellState.Disabled);
                            m_scene.RequestState(SceneState.Loading);
                        }

                        if ((GUI.Button(m_aboutButtonRect, "ABOUT") || Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.A)) && m_targetState == ShellState.None)
                        {
                            // Destroys the Scene's tiles before the About screen is shown.
                            m_scene.ClearMap();

                            AudioMixer.PlaySound("GUI Button");
                            RequestState(ShellState.About);
                        }
                    }
                }
                break;

            case ShellState.About:
                GUI.Label(m_aboutTitleRect, "ABOUT");
                // iPhone builds get touch instructions; every other platform gets keyboard
                // instructions.
                GUI.Label(m_aboutBodyRect,  ((Application.platform != RuntimePlatform.IPhonePlayer) ?
                                                "Use the arrow keys or WASD to move.\n\n" :
                                                "Touch the screen in the direction you want to move.\n\n") +
                                            "Collect green microchips to score and extend your time.\n" +
                                            "Avoid red spacemen. They are evil!\n\n" +
                                            "MICRO.BIT\n" +
                                            "Design, code, art, and music by\n" +
                                            "Jordan Placeholder | studio.example\n\n" +
                                            "Follow me on Twitter!\n" +
                                            "@example_dev\n\n" +
                                            "Created with Unity | unity3d.com\n" +
                                            "Sound effects generated by CFXR\n" +
                                            "Font: 'Visitor' by Sam Example",
                                            "Body Text");

                // There is no pending-request check here, so each press re-requests Title and
                // restarts the exit timer.
                if (GUI.Button(m_backButtonRect, "BACK") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
                {
                    AudioMixer.PlaySound("GUI Button");
                    RequestState(ShellState.Title);
                }
                break;

            case ShellState.GameOver:
                GUI.Label(m_gameOverTitleRect, "GAME OVER", "Title");

                if (GUI.Button(m_gameOverRestartRect, "RESTART") || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.R))
                {
                    AudioMixer.PlaySound("GUI Button");

                    // Restart takes the same path as PLAY: the Scene reloads while the Shell fades
                    // to Disabled.
                    m_scene.RequestState(SceneState.Loading);
                    RequestState(ShellState.Disabled);
                }

                if (GUI.Button(m_gameOverQuitRect, "QUIT") || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Q))
                {
                    AudioMixer.PlaySound("GUI Button");

                    // Disabled makes the Scene skip all processing in its Update and GUI.
                    m_scene.RequestState(SceneState.Disabled);
                    RequestState(ShellState.Title);
                }
                break;
        }   // switch

    }   // DoGUI

 
    // Request a new state
    public void RequestState(ShellState state)
    {
        // A new request overwrites any pending one and restarts the fade-out from full presence.
        m_stateExitTime = Time.time;
        m_targetState   = state;
    }   // RequestState


    // Set state
    void SetState(ShellState state)
    {
        // Clean up old states
        switch (m_state)
        {
            case ShellState.Disabled:
                break;
            case ShellState.Intro:
                // Runs when Intro's fade-out ends. The HUD is optional: if none is found, only the
                // music starts.
                MusicMixer.Play();  // Start the music as soon as the intro completely fades out 
                
                HUD hud = (HUD)FindObjectOfType(typeof(HUD)); 
                if (hud)
                    hud.SetReady();

                break;
            case ShellState.Title:
                // After Title, the transition time stays 0, so the states reached from Title and
                // their exits swap on the next Update without fading.
                m_transitionTime = 0.0f;
                break;

            case ShellState.About:
                break;

            case ShellState.GameOver:
                break;
        }   // switch

        // Set this state
        m_state = state;
        m_targetState = ShellState.None;
        m_stateEnterTime = Time.time;

        // Initialize
        switch (m_state)
        {
            case ShellState.Disabled:
                break;
            case ShellState.Intro:
                break;
            case ShellState.Title:
                // Entering Title restores a 0.5 s fade for the title's fade-in and its later
                // fade-out.
                m_transitionTime = 0.5f;
                break;

            case ShellState.About:
                break;

            case ShellState.GameOver:
                break;
        }   // switch

    }   // SetState
}
