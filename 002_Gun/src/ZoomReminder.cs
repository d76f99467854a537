/*
 * Shows and hides a zoom reminder through a single animator bool, driven by three global events.
 * ShowAndHideZoomReminder sets a flag, so the reminder is switched off again whenever
 * OnAnimationFinished is invoked.
 */
using UnityEngine;

public class ZoomReminder : MonoBehaviour
{
    private Animator animator;
    int ShowReminderAnimHash;
    /// <summary>
    /// When true, OnAnimationFinished turns the reminder off.
    /// </summary>
    private bool hide;

    void Start()
    {
        animator = GetComponent<Animator>();
        ShowReminderAnimHash = Animator.StringToHash("ShowReminder");
        hide = false;
        Evt.Register("ShowZoomReminder", ShowReminder);
        Evt.Register("HideZoomReminder", HideReminder);
        Evt.Register("ShowAndHideZoomReminder", ShowAndHideReminder);
    }

    void OnDestroy()
    {
        Evt.Unregister("ShowZoomReminder", ShowReminder);
        Evt.Unregister("HideZoomReminder", HideReminder);
        Evt.Unregister("ShowAndHideZoomReminder", ShowAndHideReminder);
    }

    void ShowReminder()
    {
        if (animator != null)
        {
            // Clears the flag so a plain show stays visible after its animation finishes.
            hide = false;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }

    /// <summary>
    /// Leaves the hide flag unchanged.
    /// </summary>
    void HideReminder()
    {
        if (animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false);
        }
    }

    void ShowAndHideReminder()
    {
        if (animator != null)
        {
            hide = true;
            animator.SetBool(ShowReminderAnimHash, true);
        }
    }

    /// <summary>
    /// Does nothing unless the last show request was ShowAndHideReminder.
    /// </summary>
    void OnAnimationFinished()
    {
        if (hide && animator != null)
        {
            animator.SetBool(ShowReminderAnimHash, false);
        }
    }
}
