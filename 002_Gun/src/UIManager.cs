/*
 * Awake publishes this object as the static Instance, and the HUD, briefing and revive methods
 * switch scene objects on and off through null-checked fields. Showing the HUD also re-checks the
 * swipe controls against the player's preference. The briefing shown depends on the current
 * ChallengeMission. Whichever briefing appears, its start button is dispatched as
 * BRIEFING_SHOWED_UP.
 */
using UnityEngine;
using UnityHelpers;

/// <summary>
/// The mission's UI scene: HUD, swipe controls, pause menu, briefings and the panel shown when the
/// player dies or fails (with the reason of the failure).
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// OnDestroy clears this only while it still points at the destroyed object, so an older
    /// manager going away never nulls a newer one set by its own Awake.
    /// </summary>
    public static UIManager Instance { get; private set; }

    public GameObject hud;
    public GameObject swipeHUDControls;
    public InGameStoryBriefing storyBriefing;
    public InGameWeaponTrialBriefing weaponTrialBriefing;
    public GameObject revivePanel;
    public GameObject killedReason;
    public GameObject killedAllyReason;
    public GameObject killedHostagesReason;
    public GameObject missionFailedReason;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool IsHUDEnabled()
    {
        // activeSelf reads the HUD's own flag, so this can be true while a parent of the HUD is
        // switched off.
        return hud != null && hud.activeSelf;
    }

    public void ShowHUD()
    {
        if (hud != null)
        {
            hud.SetActive(true);
        }
        // Hiding turns the swipe controls off unconditionally, but showing only turns them on
        // again when the preference says SWIPE.
        ShowSwipeHUDControls();
    }

    public void HideHUD()
    {
        if (hud != null)
        {
            hud.SetActive(false);
        }
        if (swipeHUDControls != null)
        {
            swipeHUDControls.SetActive(false);
        }
    }

    /// <summary>
    /// The swipe area shows only with swipe controls.
    /// </summary>
    public void ShowSwipeHUDControls()
    {
        if (swipeHUDControls != null)
        {
            // With any controls type other than SWIPE, the swipe area stays off even while the HUD
            // is shown.
            swipeHUDControls.SetActive(UserPreferences.currentControlsType == ControlsType.SWIPE);
        }
    }

    public void ShowPauseMenu()
    {
        PopupLoader.Instance.GetPopup<GamePausedPopup>(popup => popup.Show());
    }

    public void HidePauseMenu()
    {
        PopupLoader.Instance.HidePopup<GamePausedPopup>();
    }

    /// <summary>
    /// Story missions and weapon trials have briefings of their own in the scene; the others
    /// load the common one. Listeners are told which button starts the mission.
    /// </summary>
    public void ShowInGameBriefing()
    {
        ChallengeMission mission = MonoSingleton<ChallengeBalance>.instance.currentMission;
        // Weapon trial is tested first, so a trial that also sets useStoryBriefing gets the trial
        // briefing; a null mission or an unassigned scene briefing falls through to the popup.
        if (mission != null && mission.IsWeaponTrial && weaponTrialBriefing != null)
        {
            weaponTrialBriefing.gameObject.SetActive(true);
            BriefingShowedUp(weaponTrialBriefing.playButton.gameObject);
        }
        else if (mission != null && mission.useStoryBriefing && storyBriefing != null)
        {
            storyBriefing.gameObject.SetActive(true);
            BriefingShowedUp(storyBriefing.okButton);
        }
        else
        {
            // The event is dispatched inside the callback, after Show, so listeners get the
            // popup's own okButton.
            PopupLoader.Instance.GetPopup<InGameBriefing>(briefing =>
            {
                briefing.Show();
                BriefingShowedUp(briefing.okButton);
            });
        }
    }

    private static void BriefingShowedUp(GameObject goButton)
    {
        Evt<GameObject>.Dispatch(InGameBriefing.Events.BRIEFING_SHOWED_UP, goButton);
    }

    public void HideInGameBriefing()
    {
        // All three briefing kinds are hidden, whichever one was shown.
        if (weaponTrialBriefing != null)
        {
            weaponTrialBriefing.gameObject.SetActive(false);
        }
        if (storyBriefing != null)
        {
            storyBriefing.gameObject.SetActive(false);
        }
        PopupLoader.Instance.HidePopup<InGameBriefing>();
    }

    public void ShowRevivePanelKilled()
    {
        ShowRevivePanel(killedReason);
    }

    public void ShowRevivePanelKilledAlly()
    {
        ShowRevivePanel(killedAllyReason);
    }

    public void ShowRevivePanelKilledHostages()
    {
        ShowRevivePanel(killedHostagesReason);
    }

    public void ShowRevivePanelMissionFailed()
    {
        ShowRevivePanel(missionFailedReason);
    }

    private void ShowRevivePanel(GameObject reason)
    {
        // Only the reason passed stays on; e.g. ShowRevivePanelKilledAlly shows killedAllyReason
        // and hides the other three, and an unassigned (null) reason leaves all four off.
        foreach (GameObject each in new[] { killedReason, killedAllyReason, killedHostagesReason, missionFailedReason })
        {
            if (each != null)
            {
                each.SetActive(each == reason);
            }
        }
        if (revivePanel != null)
        {
            revivePanel.SetActive(true);
        }
    }
}
