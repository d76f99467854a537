/*
 * Shows a medkit reminder the first time the player's health falls below 4 while it can still be
 * lost. The first such change stores an increased show count, dispatches the reminder event, stops
 * listening for health and starts listening for MedkitUsed, which hides the reminder through the
 * boost reminder's hide event.
 */
using Galnovia;
using UnityEngine;
using UnityHelpers;

public class MedkitReminderListener : MonoBehaviour
{
    private const string MedkitReminderShowCountKey = "MedkitReminderShowCountKey";
    private const int MaxMedkitReminderShows = 4;
    private const float healthThreshold = 4f;

    private int
        _numMedKitReminderShows;

	[SerializeField] private BoostReminder _MedkitBoostReminder;
    private void Start()
    {
        _numMedKitReminderShows = PersistentData.GetInt(MedkitReminderShowCountKey, 0,
			Galnovia.PersistentData.StartTrackMode.notEncrypted);

        // Listens only while AdrenalineReminderEnabled is absent, the current set's main mission
        // index is at least 2, and the stored count is at most 4; since the count starts at 0, the
        // reminder can appear on up to five separate runs.
        if (!PersistentData.HasKey("AdrenalineReminderEnabled")
            && _numMedKitReminderShows <= MaxMedkitReminderShows
            && ChallengeBalance.instance.currentSet.GetCurrentMainMissionIndex() >= 2)
            Evt<float>.Register("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
    }

    /// <summary>
    /// Unregisters both handlers, since either one may still be registered depending on whether the
    /// reminder was shown.
    /// </summary>
    private void OnDestroy()
    {
        Unreg.Evt<float>("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
        Unreg.Evt("MedkitUsed", OnMedkitUsed);
    }

    private void OnPlayerHealthChanged(float health)
    {
        if (health < healthThreshold && PlayerManager.exists && !PlayerManager.instance.playerHealth.IsUnkillable)
        {
            PersistentData.SetInt(MedkitReminderShowCountKey, _numMedKitReminderShows + 1);
            Evt.Dispatch("ShowAndHideMedkitReminder");
            Unreg.Evt<float>("PlayerHealth.HealthChanged", OnPlayerHealthChanged);
            Reg.Evt("MedkitUsed", OnMedkitUsed);
        }
    }

    private void OnMedkitUsed()
    {
        Unreg.Evt("MedkitUsed", OnMedkitUsed);
        Evt.Dispatch(_MedkitBoostReminder.hideEventName);
    }
}
