/*
 * Turns tutorial event names into animations on the Animator of the same object: each instance
 * listens only to the group chosen by eventsToRegister, maps each event to a trigger or bool
 * parameter, and removes the same handlers in OnDestroy. Start caches the parameter hashes,
 * registers, and then dispatches INITIALIZED with its group. Tap-to-shoot handlers track a showing
 * flag so repeated events do not retrigger, and the aiming tutorial uses bools that reset
 * themselves after a delay.
 */
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Listen for all Events for tutorial UI and play animations
/// </summary>
public class TutorialUiEventListener : MonoBehaviour
{
	/// <summary>
	/// Selects which event group an instance handles; the swipe and gyro aiming values register the
	/// same events and differ only in the control type they react to.
	/// </summary>
	public enum EventsToRegister
	{
		firstMissionTapToShoot,
		firstMissionChooseControls,
		firstMissionAimingTutorialSwipe,
		firstMissionAimingTutorialGyro,
		SecondMission,
		ThirdMission,
	}

	public struct Events
	{
		/// <summary>
		/// Dispatched at the end of Start with the instance's group, after its handlers are
		/// registered, so a receiver can raise that group's show events right away.
		/// </summary>
		public const string INITIALIZED = "TutorialUiEventListener.INITIALIZED";
	}

	public EventsToRegister eventsToRegister;

	private Animator animator;

	/// <summary>
	/// Animator parameter hashes filled in Start; the strings hashed there must match parameter
	/// names in the animator controller.
	/// </summary>
	private int showTapToShootHash;
	private int showTapToShootNoFadeHash;
	private int hideTapToShootHash;
	private int showChooseControlsHash;
	private int hideChooseControlsHash;
	private int showAimingTutorialSwipeHash;
	private int hideAimingTutorialSwipeHash;
	private int showAimingTutorialGyroHash;
	private int hideAimingTutorialGyroHash;
	private int showZoomHash;
	private int hideZoomHash;
	private int showBoostHash;
	private int hideBoostHash;

	/// <summary>
	/// Event names this listener registers for; the choose-controls panel has no hide constant and
	/// is hidden by the TutorialSwipeSelected and TutorialGyroSelected events.
	/// </summary>
	public const string showTapToShootEvent = "TutorialShowTapToShootEvent";
	public const string showTapToShootNoFadeEvent = "TutorialShowTapToShootNoFadeEvent";
	public const string hideTapToShootEvent = "TutorialHideTapToShootEvent";
	public const string showChooseControlsEvent = "ShowChooseControlsEvent";
	public const string showAimingTutorialEvent = "TutorialShowAimingTutorialEvent";
	public const string hideAimingTutorialEvent = "TutorialHideAimingTutorialEvent";
	public const string showZoomEvent = "TutorialShowZoomEvent";
	public const string hideZoomEvent = "TutorialHideZoomEvent";
	public const string showBoostEvent = "TutorialShowBoostEvent";
	public const string hideBoostEvent = "TutorialHideBoostEvent";

	/// <summary>
	/// True while the tap-to-shoot prompt is shown; both show variants and the hide handler check
	/// it so triggers are not stacked.
	/// </summary>
	private bool showingTopToShoot = false;

	void Start()
	{
		showTapToShootHash = Animator.StringToHash("ShowTapToShoot");
		showTapToShootNoFadeHash = Animator.StringToHash("ShowTapToShootNoFade");
		hideTapToShootHash = Animator.StringToHash("HideTapToShoot");
		showChooseControlsHash = Animator.StringToHash("ShowChooseControls");
		hideChooseControlsHash = Animator.StringToHash("HideChooseControls");
		showAimingTutorialSwipeHash = Animator.StringToHash("ShowAimingTutorialSwipe");
		showAimingTutorialGyroHash = Animator.StringToHash("ShowAimingTutorialGyro");
		showZoomHash = Animator.StringToHash("ShowZoom");
		hideZoomHash = Animator.StringToHash("HideZoom");
		showBoostHash = Animator.StringToHash("ShowBoost");
		hideBoostHash = Animator.StringToHash("HideBoost");

		showingTopToShoot = false;

		animator = GetComponent<Animator>();

		// This switch must stay in step with the one in OnDestroy, or handlers remain registered
		// after the object is gone.
		switch (eventsToRegister)
		{
			case EventsToRegister.firstMissionTapToShoot:
				Evt.Register(showTapToShootEvent, OnShowTapToShootEvent);
				Evt.Register(showTapToShootNoFadeEvent, OnShowTapToShootNoFadeEvent);
				Evt.Register(hideTapToShootEvent, OnHideTapToShootEvent);
				break;
			case EventsToRegister.firstMissionChooseControls:
				Evt.Register(showChooseControlsEvent, OnShowChooseControlsEvent);
				Evt.Register("TutorialSwipeSelected", OnHideChooseControlsEvent);
				Evt.Register("TutorialGyroSelected", OnHideChooseControlsEvent);
				break;
			case EventsToRegister.firstMissionAimingTutorialSwipe:
			case EventsToRegister.firstMissionAimingTutorialGyro:
				Evt.Register(showAimingTutorialEvent, OnShowAimingTutorialEvent);
				Evt.Register(hideAimingTutorialEvent, OnHideAimingTutorialEvent);
				break;
			case EventsToRegister.SecondMission:
				Evt.Register(showZoomEvent, OnShowZoomEvent);
				Evt.Register(hideZoomEvent, OnHideZoomEvent);
				break;
			case EventsToRegister.ThirdMission:
				Evt.Register(showBoostEvent, OnShowBoostEvent);
				Evt.Register(hideBoostEvent, OnHideBoostEvent);
				break;
		}

		Evt.Dispatch(Events.INITIALIZED, eventsToRegister);
	}

	void OnDestroy()
	{
		switch (eventsToRegister)
		{
			case EventsToRegister.firstMissionTapToShoot:
				Evt.Unregister(showTapToShootEvent, OnShowTapToShootEvent);
				Evt.Unregister(showTapToShootNoFadeEvent, OnShowTapToShootNoFadeEvent);
				Evt.Unregister(hideTapToShootEvent, OnHideTapToShootEvent);
				break;
			case EventsToRegister.firstMissionChooseControls:
				Evt.Unregister(showChooseControlsEvent, OnShowChooseControlsEvent);
				Evt.Unregister("TutorialSwipeSelected", OnHideChooseControlsEvent);
				Evt.Unregister("TutorialGyroSelected", OnHideChooseControlsEvent);
				break;
			case EventsToRegister.firstMissionAimingTutorialSwipe:
			case EventsToRegister.firstMissionAimingTutorialGyro:
				Evt.Unregister(showAimingTutorialEvent, OnShowAimingTutorialEvent);
				Evt.Unregister(hideAimingTutorialEvent, OnHideAimingTutorialEvent);
				break;
			case EventsToRegister.SecondMission:
				Evt.Unregister(showZoomEvent, OnShowZoomEvent);
				Evt.Unregister(hideZoomEvent, OnHideZoomEvent);
				break;
			case EventsToRegister.ThirdMission:
				Evt.Unregister(showBoostEvent, OnShowBoostEvent);
				Evt.Unregister(hideBoostEvent, OnHideBoostEvent);
				break;
		}
	}

	/// <summary>
	/// Clearing the flag lets the next show event fire its trigger again.
	/// </summary>
	void OnTapToShootAnimationFinished()
	{
		showingTopToShoot = false;
	}

	void OnShowTapToShootEvent()
	{
		if (!showingTopToShoot)
		{
			animator.SetTrigger(showTapToShootHash);

			showingTopToShoot = true;
		}
	}

	void OnShowTapToShootNoFadeEvent()
	{
		if (!showingTopToShoot)
		{
			animator.SetTrigger(showTapToShootNoFadeHash);

			showingTopToShoot = true;
		}
	}

	void OnHideTapToShootEvent()
	{
		if (showingTopToShoot)
		{
			// The trigger is only set while the object is active in the hierarchy, but the flag is
			// cleared either way so a later show works.
			if (gameObject.activeInHierarchy)
			{
				animator.SetTrigger(hideTapToShootHash);
			}

			showingTopToShoot = false;
		}
	}

	void OnShowChooseControlsEvent()
	{
		animator.SetTrigger(showChooseControlsHash);
	}

	/// <summary>
	/// Either control choice hides the panel, so both selection events share this handler.
	/// </summary>
	void OnHideChooseControlsEvent()
	{
		animator.SetTrigger(hideChooseControlsHash);
	}

	void OnShowAimingTutorialEvent()
	{
		// Swipe and gyro listeners both receive this event; each acts only when the current
		// control type matches its own group, so just one animation plays.
		if (UserPreferences.currentControlsType == ControlsType.SWIPE && eventsToRegister == EventsToRegister.firstMissionAimingTutorialSwipe)
		{
			animator.SetBool(showAimingTutorialSwipeHash, true);

			// The bool is turned off after 5 seconds for swipe (4 for gyro) even without a hide
			// event; an earlier hide just sets it false sooner.
			Delayed.Call(5.0f, () =>
			{
				animator.SetBool(showAimingTutorialSwipeHash, false);
			}, gameObject);
		}
		else if (UserPreferences.currentControlsType == ControlsType.GYRO && eventsToRegister == EventsToRegister.firstMissionAimingTutorialGyro)
		{
			animator.SetBool(showAimingTutorialGyroHash, true);

			Delayed.Call(4.0f, () =>
			{
				animator.SetBool(showAimingTutorialGyroHash, false);
			}, gameObject);
		}
	}

	void OnHideAimingTutorialEvent()
	{
		if (UserPreferences.currentControlsType == ControlsType.SWIPE && eventsToRegister == EventsToRegister.firstMissionAimingTutorialSwipe)
		{
			animator.SetBool(showAimingTutorialSwipeHash, false);
		}
		else if (UserPreferences.currentControlsType == ControlsType.GYRO && eventsToRegister == EventsToRegister.firstMissionAimingTutorialGyro)
		{
			animator.SetBool(showAimingTutorialGyroHash, false);
		}
	}

	void OnShowZoomEvent()
	{
		animator.SetTrigger(showZoomHash);
	}

	void OnHideZoomEvent()
	{
		animator.SetTrigger(hideZoomHash);
	}

	void OnShowBoostEvent()
	{
		animator.SetTrigger(showBoostHash);
	}

	void OnHideBoostEvent()
	{
		animator.SetTrigger(hideBoostHash);
	}
}
