/*
 * A reminder driven by event names set in the inspector. The show event plays the reminder
 * animation and, where configured, applies bullet time, blocks input except for one button and
 * highlights a boost; the hide event undoes all of it. The hide handler is subscribed only while
 * the reminder is showing. Show-and-hide sets a flag so that OnAnimationFinished hides the
 * reminder. DisableReminder drops every subscription and hides a reminder that is still up.
 */
using UnityEngine;
using UnityHelpers;

public class BoostReminder : MonoBehaviour
{
	Animator animator;
	
	public string showEventName;
	public string hideEventName;
	public string showAndHideEventName;
	public string cancelBulletTimeEvent;
	
	public BulletTimeItem bulletTime;
	
	[SerializeField]UIWidget _ItemToBeHighlighted;
	[SerializeField]UIWidget _HighlightingItem;

	[SerializeField]GameObject _OnlyButtonUnblocked;

	private int ShowReminderAnimHash;

	private bool hide = false;
	private bool isShowing = false;

	public void DisableReminder()
	{
		UnregisterEvents();
		
		if(isShowing)
		{
			HideReminder();
		}
	}
	
	void Awake()
	{
		animator = GetComponent<Animator>();

		ShowReminderAnimHash = Animator.StringToHash("ShowReminder");
		hide = isShowing = false;

		RegisterEvents();
	}

	void OnDestroy()
	{
		UnregisterEvents();
	}

	void RegisterEvents()
	{
		if(!string.IsNullOrEmpty(showEventName)) 
			EvtBase<EvtDelegate>.Register(showEventName, ShowReminder);

		if(!string.IsNullOrEmpty(showAndHideEventName)) 
			EvtBase<EvtDelegate>.Register(showAndHideEventName, ShowAndHideReminder);

		if(!string.IsNullOrEmpty(cancelBulletTimeEvent))
			EvtBase<EvtDelegate>.Register(cancelBulletTimeEvent, CancelSlowMotion);
	}

	void UnregisterEvents()
	{
		if(!string.IsNullOrEmpty(showEventName)) 
			EvtBase<EvtDelegate>.Unregister(showEventName, ShowReminder);

		if(!string.IsNullOrEmpty(hideEventName)) 
			EvtBase<EvtDelegate>.Unregister(hideEventName, HideReminder);

		if(!string.IsNullOrEmpty(showAndHideEventName)) 
			EvtBase<EvtDelegate>.Unregister(showAndHideEventName, ShowAndHideReminder);

		if(!string.IsNullOrEmpty(cancelBulletTimeEvent))
			EvtBase<EvtDelegate>.Unregister(cancelBulletTimeEvent, CancelSlowMotion);
	}
	
	void ShowReminder()
	{
		// Hide is subscribed here rather than in RegisterEvents, so the hide event acts only after
		// a show; HideReminder unsubscribes it again.
		EvtBase<EvtDelegate>.Register(hideEventName, HideReminder);
		isShowing = true;
		hide = false;

		if (animator != null) animator.SetBool(ShowReminderAnimHash, true);

		if(bulletTime != null)
		{
			MonoSingleton<PlayerManager>.instance.ApplyBulletTime(bulletTime);
		}

		if(_OnlyButtonUnblocked != null)
		{
			MonoSingleton<BlockingEverythingExcept>.instance.BlockExcept(_OnlyButtonUnblocked);
		}
		 
		HihghlightBoost();
	}
	
	void HideReminder()
	{
		EvtBase<EvtDelegate>.Unregister(hideEventName, HideReminder);
		if (animator != null) animator.SetBool(ShowReminderAnimHash, false);

		// Slow motion is cancelled only if a show happened, so a stray hide leaves it untouched.
		if(isShowing)
		{
			MonoSingleton<PlayerManager>.instance.CancelSlowMotion();
		}

		if(_OnlyButtonUnblocked != null)
		{
			MonoSingleton<BlockingEverythingExcept>.instance.HideAll();
		}

		StopHighlightingBoost();
		// Clearing both flags means a later OnAnimationFinished does not hide again.
		isShowing = hide = false;
	}
	
	void ShowAndHideReminder()
	{
		ShowReminder();
		hide = true;
	}

	void OnAnimationFinished()
	{
		// Hides only when the reminder was started by ShowAndHideReminder; a plain show waits for
		// the hide event.
		if(hide)
		{
			HideReminder();
		}
	}

	void CancelSlowMotion()
	{
		if(isShowing)
		{
			MonoSingleton<PlayerManager>.instance.CancelSlowMotion();
		}
	}
	void HihghlightBoost()
	{
		if(_HighlightingItem == null || _ItemToBeHighlighted == null)
			return;

		_HighlightingItem.gameObject.SetActive(true);
		Animation anim = _HighlightingItem.GetComponent<Animation>();

		if(anim == null)
			return;


		// Moves the highlight onto the target widget before it plays.
		_HighlightingItem.transform.position = _ItemToBeHighlighted.transform.position;
		
		bool success = anim.Play();
		if(success)
		{
			// Dividing by timeScale keeps the highlight at real-time pace under bullet time: at
			// timeScale 0.25 it plays at speed 4.
			anim[anim.clip.name].speed = 1/Time.timeScale;
		}
	}

	void StopHighlightingBoost()
	{
		if(_HighlightingItem != null)
		{
			Animation anim = _HighlightingItem.GetComponent<Animation>();
			if(anim != null)
				anim.Stop();
			
			_HighlightingItem.gameObject.SetActive(false);
		}
	}
}
