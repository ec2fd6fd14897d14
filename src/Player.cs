/*
 * Moves the player one grid tile at a time from keyboard or touch input, checking each target tile
 * with the Scene. It detects contact with enemies and pickups through their static lists. Spawn
 * places and activates the player and snaps the camera to it. Hide and Kill both set the Hidden
 * animation, and Kill also plays effects and asks the Scene for the death state. Collecting a
 * pickup raises the score, adds time, levels up every m_levelUpInterval points and spawns a
 * floating ScoreEvent.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public bool m_useDebug;

    public float m_moveSpeed;
    public float m_centerPercent;
    protected Vector2 m_inputAnchor;

    public GameObject m_deathFX;

    protected Scene m_scene;
    protected HUD m_hud;
    protected Settings m_settings;
    protected SpriteAnimator m_animator;

    protected bool m_isSpawned;
    protected Vector3 m_targetPosition;
    protected bool m_isStopped;
    protected Vector2 m_facing;

    protected int m_score;

    public int m_levelUpInterval;

    public ScoreEvent m_scoreEventPrefab;

    public string[] m_scoreMessages;

    private void Start()
    {
        if(!(m_scene = (Scene)FindObjectOfType(typeof(Scene))))
            Debug.LogError("Player couldn't bind Scene");
        if(!(m_hud = (HUD)FindObjectOfType(typeof(HUD))))
            Debug.LogError("Player couldn't bind HUD");
        if(!(m_settings = (Settings)FindObjectOfType(typeof(Settings))))
            Debug.LogError("Player couldn't bind Settings");
        if(!(m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator))))
            Debug.LogError("Player doesn't have a SpriteAnimator");

        m_animator.SetAnimation("Down");
        m_animator.SetFlipHorizontal(true);
        Hide();
    }

    private void Update()
    {
        // Kill sets the Hidden animation without clearing m_isSpawned, so this check also freezes
        // a dead player until Spawn sets a visible animation.
        if(!m_isSpawned || m_animator.GetCurrentAnimationName() == "Hidden")
            return;

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Kill();
            return;
        }

        // Input is read only once the previous step has landed exactly on its target, so each move
        // covers one whole tile.
        if(m_targetPosition != transform.position)
        {
            Vector3 delta = m_targetPosition - transform.position;
            float distance = delta.magnitude;
            float step = Mathf.Min(m_moveSpeed * Time.deltaTime, distance);
            transform.position += delta.normalized * step;
        }
        else
        {
            // m_isStopped makes the idle animation get set once per stop rather than every frame.
            if(!m_isStopped)
            {
                m_isStopped = true;

                if(m_facing.x < 0)
                    m_animator.SetAnimation("Idle Left");
                else if(m_facing.x > 0)
                    m_animator.SetAnimation("Idle Right");
                else if(m_facing.y < 0)
                    m_animator.SetAnimation("Idle Down");
                else if(m_facing.y > 0)
                    m_animator.SetAnimation("Idle Up");
            }

            // The else-if chain gives priority to up, then down, left and right when several keys
            // are held.
            if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
                Move(new Vector2(0.0f, 1.0f));
            else if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
                Move(new Vector2(0.0f, -1.0f));
            else if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
                Move(new Vector2(-1.0f, 0.0f));
            else if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
                Move(new Vector2(1.0f, 0.0f));
        }

        List<Enemy> enemies = Enemy.s_enemies;
        for(int i = 0; i < enemies.Count; i++)
        {
            Vector3 delta = enemies[i].transform.position - transform.position;
            // 0.25 is a squared distance, so contact means the centers are closer than 0.5 tiles.
            if(delta.sqrMagnitude < 0.25f)
            {
                Kill();
                break;
            }
        }

        List<Pickup> pickups = Pickup.s_pickups;
        for(int i = 0; i < pickups.Count; i++)
        {
            Vector3 delta = pickups[i].transform.position - transform.position;
            if(delta.sqrMagnitude < 0.25f)
            {
                AudioMixer.PlaySound("Collect Pickup");

                m_score += 1;

                // With an interval of 5, scores 5, 10 and 15 each trigger a level up.
                if(m_score % m_levelUpInterval == 0)
                    m_scene.LevelUp();
                m_scene.AddTime();

                GameObject scoreEvent = ObjectManager.InstantiateObject(m_scoreEventPrefab, pickups[i].transform.position + new Vector3(0.0f, 0.5f, -0.1f), Quaternion.identity);
                ScoreEvent scoreEventScript = (ScoreEvent)scoreEvent.GetComponent(typeof(ScoreEvent));
                // Random.Range with ints excludes the upper bound, so the index always falls
                // inside a non-empty array.
                scoreEventScript.Setup(1, m_scoreMessages[Random.Range(0, m_scoreMessages.Length)], 1.0f, true);

                ObjectManager.DestroyObject(pickups[i].gameObject);
                // At most one pickup is collected per frame.
                break;
            }
        }
    }

    public void DoGUI()
    {
        if(!m_isSpawned)
            return;
    }

    public int GetScore()
    {
        return m_score;
    }

    private void HandleTouch(Vector3 position, bool firstTouch)
    {
        if(!m_isSpawned || m_animator.GetCurrentAnimationName() == "Hidden")
            return;

        // Unity screen y grows upward, so a first touch in the top 64-pixel strip acts as a kill
        // button.
        if(firstTouch && position.y > Screen.height - 64)
        {
            Kill();
            return;
        }

        // Touches are ignored while a step is still in progress.
        if(m_targetPosition != transform.position)
            return;

        if(m_settings.UseVirtualStick)
        {
            if(firstTouch)
                m_inputAnchor = position;
        }
        
        Vector2 anchor;
        // The direction is measured from the player's screen position, the virtual-stick origin,
        // or the screen center, in that order of priority.
        if(m_settings.PlayerCentricMovement)
            anchor = Camera.main.WorldToScreenPoint(transform.position);
        else if(m_settings.UseVirtualStick)
            anchor = m_inputAnchor;
        else
            anchor = new Vector2(Screen.width / 2, Screen.height / 2);

        Vector2 delta = (Vector2)position - anchor;
        // A touch on its anchor, such as a fresh or unmoved virtual-stick touch, gives no direction.
        if(delta.x == 0.0f && delta.y == 0.0f)
            return;

        // Re-anchoring at the current touch means each further step needs fresh drag movement from
        // this point.
        if(m_settings.UseVirtualStick)
            m_inputAnchor = position;

        // The dot product with up is the cosine of the angle from vertical. Above 0.5 means within
        // 60° of up and below -0.5 within 60° of down; anything else goes left or right by the
        // sign of x. A delta of (10, 20) normalizes to about (0.45, 0.89), which moves up.
        float up = Vector2.Dot(delta.normalized, Vector2.up);
        
        if(up > 0.5f)
            Move(new Vector2(0.0f, 1.0f));
        else if(up < -0.5f)
            Move(new Vector2(0.0f, -1.0f));
        else if(delta.x < 0)
            Move(new Vector2(-1.0f, 0.0f));
        else
            Move(new Vector2(1.0f, 0.0f));
    }

    public void Hide()
    {
        m_isSpawned = false;
        m_animator.SetAnimation("Hidden");
    }

    public void Kill()
    {
        AudioMixer.PlaySound("Player Killed");

        GameObject.Instantiate(m_deathFX, transform.position, Quaternion.identity);
        m_animator.SetAnimation("Hidden");
        m_scene.RequestState(SceneState.Death);
    }

    private void Move(Vector2 delta)
    {
        int x, y;
        x = Mathf.RoundToInt(transform.position.x);
        y = Mathf.RoundToInt(transform.position.y);

        // Unlike Enemy.Move, the facing changes and m_isStopped clears even when the tile is
        // blocked. The next Update then sets the idle animation for the new direction, so the
        // player turns in place.
        if(delta.x < 0)
        {
            if(m_scene.CheckTile(x - 1, y, CheckType.MovePlayer))
            {
                AudioMixer.PlaySound("Player Move");

                m_targetPosition = new Vector3(x - 1, y, -1.0f);
                m_animator.SetAnimation("Left");
            }
            m_facing = new Vector2(-1.0f, 0.0f);
            m_isStopped = false;
        }
        else if(delta.x > 0)
        {
            if(m_scene.CheckTile(x + 1, y, CheckType.MovePlayer))
            {
                AudioMixer.PlaySound("Player Move");

                m_targetPosition = new Vector3(x + 1, y, -1.0f);
                m_animator.SetAnimation("Right");
            }
            m_facing = new Vector2(1.0f, 0.0f);
            m_isStopped = false;
        }

        if(delta.y > 0)
        {
            if(m_scene.CheckTile(x, y + 1, CheckType.MovePlayer))
            {
                AudioMixer.PlaySound("Player Move");

                m_targetPosition = new Vector3(x, y + 1, -1.0f);
                m_animator.SetAnimation("Up");
            }
            m_facing = new Vector2(0.0f, 1.0f);
            m_isStopped = false;
        }
        else if(delta.y < 0)
        {
            if(m_scene.CheckTile(x, y - 1, CheckType.MovePlayer))
            {
                AudioMixer.PlaySound("Player Move");

                m_targetPosition = new Vector3(x, y - 1, -1.0f);
                m_animator.SetAnimation("Down");
            }
            m_facing = new Vector2(0.0f, -1.0f);
            m_isStopped = false;
        }
    }

    public void Spawn(Vector3 position)
    {
        // Setting the target equal to the position makes Update treat the player as arrived.
        // m_isStopped is true because the idle animation is set directly below.
        m_isSpawned = true;
        transform.position = position;
        m_targetPosition = position;
        m_isStopped = true;
        m_facing = new Vector2(0.0f, -1.0f);

        m_score = 0;

        m_animator.SetAnimation("Idle Down");

        // Snapping places the camera on the player at once instead of letting it ease in from its
        // old position.
        CameraController cc = (CameraController)FindObjectOfType(typeof(CameraController));
        if(cc != null)
            cc.SnapToPlayer();
    }

    private void OnTouchStart(TouchInfo touch)
    {
        HandleTouch(touch.position, true);
    }

    private void OnTouchDrag(TouchInfo touch)
    {
        HandleTouch(touch.position, false);
    }

    private void OnTouchHold(TouchInfo touch)
    {
        HandleTouch(touch.position, false);
    }

    private void OnTouchEnd(TouchInfo touch)
    {
    }
}
