/*
 * Makes an enemy wander the tile grid. After standing idle for m_waitTime seconds it picks a
 * random four-way direction, asks the Scene whether enemies may enter that tile, and glides there
 * at m_moveSpeed. The static s_enemies list holds registered enemies so the Player can test for
 * contact. RefreshObject adds an enemy to it, and DisableObject removes it and decrements the
 * Scene's count. Start binds the Scene and SpriteAnimator before calling RefreshObject, because
 * RefreshObject uses the animator.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public float m_moveSpeed;
    public float m_waitTime;

    protected Scene m_scene;
    protected SpriteAnimator m_animator;

    protected Vector3 m_targetPosition;
    protected Vector2 m_facing;
    protected bool m_isWaiting;
    protected float m_lastStopTime;

    /// <summary>
    /// Shared by every instance; Player.Update scans it each frame for contact.
    /// </summary>
    public static List<Enemy> s_enemies = new List<Enemy>();

    private void Start()
    {
        if(!(m_scene = (Scene)FindObjectOfType(typeof(Scene))))
            Debug.LogError(name + " couldn't bind Scene");
        if(!(m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator))))
            Debug.LogError(name + " doesn't have a SpriteAnimator");

        RefreshObject();
    }

    private void Update()
    {
        // Each frame is in one of three states. The enemy is moving toward its target, waiting out
        // its idle time, or has just arrived, and the last branch starts the wait and sets the
        // idle animation for the facing.
        if(m_targetPosition != transform.position)
        {
            Vector3 delta = m_targetPosition - transform.position;
            float distance = delta.magnitude;
            // Clamping the step to the remaining distance lands exactly on the target, so the
            // equality test above turns false. For example, speed 4 at 0.02 s gives 0.08, but with
            // 0.05 left it moves 0.05.
            float step = Mathf.Min(m_moveSpeed * Time.deltaTime, distance);
            transform.position += delta.normalized * step;
        }
        else if(m_isWaiting)
        {
            if(Time.time - m_lastStopTime >= m_waitTime)
            {
                Vector2 randomDir = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                // Keeps only the sign of the larger component, so the random vector becomes one of
                // four unit directions; (0.3, -0.7) becomes (0, -1).
                if(Mathf.Abs(randomDir.x) > Mathf.Abs(randomDir.y))
                    randomDir = new Vector2(Mathf.Sign(randomDir.x), 0.0f);
                else
                    randomDir = new Vector2(0.0f, Mathf.Sign(randomDir.y));

                Move(randomDir);
                // Waiting ends even when Move found the tile blocked. The target then still equals
                // the position, so the next frame re-enters the idle branch and restarts the
                // timer.
                m_isWaiting = false;
            }
        }
        else
        {
            m_isWaiting = true;
            m_lastStopTime = Time.time;

            if(m_facing.x < 0)
                m_animator.SetAnimation("Idle Left");
            else if(m_facing.x > 0)
                m_animator.SetAnimation("Idle Right");
            else if(m_facing.y < 0)
                m_animator.SetAnimation("Idle Down");
            else if(m_facing.y > 0)
                m_animator.SetAnimation("Idle Up");
        }
    }

    public void Kill()
    {
        ObjectManager.DestroyObject(gameObject);
    }

    private void Move(Vector2 delta)
    {
        // Targets are built from the rounded cell, so each move goes exactly one tile from a
        // whole-number position.
        int x, y;
        x = Mathf.RoundToInt(transform.position.x);
        y = Mathf.RoundToInt(transform.position.y);

        if(delta.x < 0)
        {
            if(m_scene.CheckTile(x - 1, y, CheckType.MoveEnemy))
            {
                m_targetPosition = new Vector3(x - 1, y, -1.0f);
                m_animator.SetAnimation("Move Left");
                m_facing = new Vector2(-1.0f, 0.0f);
            }
        }
        else if(delta.x > 0)
        {
            if(m_scene.CheckTile(x + 1, y, CheckType.MoveEnemy))
            {
                m_targetPosition = new Vector3(x + 1, y, -1.0f);
                m_animator.SetAnimation("Move Right");
                m_facing = new Vector2(1.0f, 0.0f);
            }
        }

        // The vertical checks run after the horizontal ones, so a diagonal delta would end with
        // the vertical target; Update only passes single-axis directions.
        if(delta.y > 0)
        {
            if(m_scene.CheckTile(x, y + 1, CheckType.MoveEnemy))
            {
                m_targetPosition = new Vector3(x, y + 1, -1.0f);
                m_animator.SetAnimation("Move Up");
                m_facing = new Vector2(0.0f, 1.0f);
            }
        }
        else if(delta.y < 0)
        {
            if(m_scene.CheckTile(x, y - 1, CheckType.MoveEnemy))
            {
                m_targetPosition = new Vector3(x, y - 1, -1.0f);
                m_animator.SetAnimation("Move Down");
                m_facing = new Vector2(0.0f, -1.0f);
            }
        }
    }

    private void DisableObject()
    {
        // Removal from s_enemies stops the Player's contact checks against this enemy.
        m_scene.SubtractEnemy();
        s_enemies.Remove(this);
    }

    private void RefreshObject()
    {
        m_targetPosition = transform.position;
        m_isWaiting = true;
        m_lastStopTime = Time.time;
        m_animator.SetAnimation("Idle Down");
        m_animator.SetFlipHorizontal(true);
        m_facing = new Vector2(0.0f, -1.0f);

        s_enemies.Add(this);
    }
}
