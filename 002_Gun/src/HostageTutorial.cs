/*
 * Shows the hostage tutorial with slowed time and restores the physics step when its animation
 * reports the end. Show and OnEndedAnimEvent must come in pairs, because one multiplies the fixed
 * timestep by 0.25 and the other divides it back.
 */
using System;
using UnityEngine;
using UnityHelpers;
using Object = UnityEngine.Object;

public class HostageTutorial : MonoBehaviour 
{

	Animator animator;
    const string showEventName = "ShowHostageTutorial";
    const float timeScale = 0.25f;
    public BulletTimeItem bulletTime;
    int ShowReminderAnimHash;
		
	// Use this for initialization
	void Start () 
	{
		animator = GetComponent<Animator>();
		ShowReminderAnimHash = Animator.StringToHash("Show");
		Evt.Register(showEventName, Show);
	}
	
	void OnDestroy () 
	{
		Evt.Unregister(showEventName, Show);
	}

    void Show()
    {
		// This flag is set before bullet time is applied, and OnEndedAnimEvent clears it again.
		UnityHelpers.MonoSingleton<PlayerManager>.instance.dontPauseSlowMotionOnCutscenes = true;
		animator.SetBool(ShowReminderAnimHash, true);
        UnityHelpers.MonoSingleton<PlayerManager>.instance.ApplyBulletTime(bulletTime);
        TimeScale.scale = timeScale;
        // Physics steps are shortened to match the slowed time; for example, 0.02 becomes 0.005,
        // and OnEndedAnimEvent brings it back to 0.02.
        Time.fixedDeltaTime *= timeScale;
    }

    public void OnEndedAnimEvent()
    {
		UnityHelpers.MonoSingleton<PlayerManager>.instance.dontPauseSlowMotionOnCutscenes = false;
		UnityHelpers.MonoSingleton<PlayerManager>.instance.CancelSlowMotion();
        Time.fixedDeltaTime /= timeScale;
    }
}
