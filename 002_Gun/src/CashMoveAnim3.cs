/*
 * Stores its own Animator in a static field on Awake so any code can fire or clear "go3" through
 * Play and Stop, which need Awake to have run first.
 */
using System;
using UnityEngine;

public class CashMoveAnim3 : MonoBehaviour
{
    public static Animator anim;

    private void Awake()
    {
        try
        {
            anim = GetComponent<Animator>();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Animator doesen't exist, error: " + ex);
        }
    }

    public static void Play()
    {
        anim.SetTrigger("go3");
    }

    public static void Stop()
    {
        anim.SetBool("go3", false);
    }
}
