using UnityEngine;
using Galnovia;

/// <summary>
/// Made for HandGrenade (boost item). Unregisters itself after the reminder has shown and 
/// the boost item has been used.
/// </summary>
public class GrenadeReminderListener : MonoBehaviour 
{
	/// <summary>
	/// Indicates that the completing of the grenade tutorial and resetting of boost count registered.
	/// This is so we can clean up the persistentData, old key is not needed in new version.
	/// </summary>
	private const string GRENADE_TUTORIAL_COMPLETE = "GrenadeReminderListener.GRENADE_TUTORIAL_COMPLETE";

	[SerializeField]
	private BoostReminder _GrenadeBoostReminder = null;

	private void Start()
	{
		if (_GrenadeBoostReminder != null)
		{
			// The old completion key is no longer read, so it is deleted once when set and
			// persistent data does not keep it.
			if (PersistentData.GetInt(GRENADE_TUTORIAL_COMPLETE) > 0)
				PersistentData.DeleteKey(GRENADE_TUTORIAL_COMPLETE);

			// When the tutorial is already passed, the reminder is turned off and no show listener
			// is added, so no free grenade is granted.
			if (TutorialManager.TutorialPassed())
				_GrenadeBoostReminder.DisableReminder();
			else if(!string.IsNullOrEmpty(_GrenadeBoostReminder.showEventName))
				Evt.Register(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
		}
	}

	public void OnDestroy()
	{
		if(_GrenadeBoostReminder != null)
			Evt.Unregister(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
		Evt.Unregister("HandGrenadeUsed", OnGrenadeUsed);
	}

	private void OnGrenadeBoostReminderShow()
	{
		// A grenade is granted only when the player has none. The show listener is then dropped so
		// the grant happens once; while grenades remain, it stays registered.
		if(UserPreferences.Grenades == 0)
		{
			UserPreferences.Grenades = 1;
			//unregister
			Evt.Unregister(_GrenadeBoostReminder.showEventName, OnGrenadeBoostReminderShow);
			//update number of boosts in the gameplay hud
			Evt.Dispatch("BoostItemDisplay.UPDATE_BOOSTS_COUNT");
		}

		// The used handler unregisters itself, and OnDestroy covers the case where it never fires.
		Evt.Register("HandGrenadeUsed", OnGrenadeUsed);
	}

	private void OnGrenadeUsed()
	{
		// Unregister first so one use hides the reminder once.
		Evt.Unregister("HandGrenadeUsed", OnGrenadeUsed);
		Evt.Dispatch(_GrenadeBoostReminder.hideEventName);
	}
}
