/*
 * Registers a collectible in the static s_pickups list, which the Player scans for contact, and
 * plays its idle animation. Start binds the animator, Scene and Player before RefreshObject runs.
 * DisableObject removes the entry and decrements the Scene's pickup count.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour
{
    protected SpriteAnimator m_animator;
    protected Scene m_scene;
    protected Player m_player;

    public static List<Pickup> s_pickups = new List<Pickup>();

    private void Start()
    {
        if(!(m_animator = (SpriteAnimator)GetComponent(typeof(SpriteAnimator))))
            Debug.LogError(name + " couldn't bind SpriteAnimator");
        if(!(m_scene = (Scene)FindObjectOfType(typeof(Scene))))
            Debug.LogError(name + " couldn't bind Scene");
        if(!(m_player = (Player)FindObjectOfType(typeof(Player))))
            Debug.LogError(name + " couldn't bind Player");

        RefreshObject();
    }

    private void DisableObject()
    {
        m_scene.SubtractPickup();
        s_pickups.Remove(this);
    }

    private void RefreshObject()
    {
        s_pickups.Add(this);
        m_animator.SetAnimation("Idle");
        m_animator.SetFlipHorizontal(true);
    }
}
