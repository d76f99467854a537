/*
 * Story-mission briefing whose OK button starts the current mission, at most once. If the player
 * weapon exists but is not yet initialized, the click shows a weapon-loading notice and registers
 * for the weapon-initialized event. That handler unregisters, hides the notice and starts the
 * mission. Starting the mission also records the mission page as the place the mission was
 * launched from.
 */
using UnityEngine;
using UnityHelpers;

public class InGameStoryBriefing : MonoBehaviour {
    public GameObject okButton;
    /// <summary>
    /// Blocks every click after the first one that gets past the null-weapon check. It is never
    /// reset in this class, so the button works only once.
    /// </summary>
    private bool clicked = false;

    // Use this for initialization
    void Start()
    {
        Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MissionName);

        PlayerManager playerManager = UnityHelpers.MonoSingleton<PlayerManager>.instance;

        okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
        {
            // A null weapon returns without setting clicked, so a later click still works once the
            // weapon exists.
            if (playerManager.playerWeapon == null || clicked)
            {
                return;
            }

            if (!playerManager.playerWeapon.Initialized)
            {
                clicked = true;
                EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);

                PopupLoader.PopupDelegate<SimpleMonit> showDelegate = delegate(SimpleMonit simpleMonit)
                {
                    simpleMonit.Show(Localization.Get("weaponNotLoadedHeader"), Localization.Get("weaponNotLoadedDsc"));
                };
                PopupLoader.Instance.GetPopup<SimpleMonit>(showDelegate);
            }
            else
            {
                clicked = true;
                StartCurrMission();
            }
        };
    }

    private void StartCurrMission()
    {
        EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f); // show movie strips
        Evt.Dispatch("PlayerWeapon.MakeWeaponsAndHandVisible");// make weapons and hand visible
        UnityHelpers.MonoSingleton<PlayerManager>.instance.GoButtonClicked(); // start actual gameplay
        gameObject.SetActive(false);

        // set from which page mission has been started
        MissionsScreen.UILocation = MissionsScreen.UILocationParam.mission;

        Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission);
    }

    private void OnPlayerWeaponInitialized()
    {
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);

        HideSimpleMonit();

        StartCurrMission();
    }

    /// <summary>
    /// Hides the notice and unregisters even if the mission never started, so neither outlives the
    /// briefing.
    /// </summary>
    public void OnDestroy()
    {
        HideSimpleMonit();

        EvtBase<EvtDelegate>.Unregister(
            "PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
    }

    private void HideSimpleMonit()
    {
        PopupLoader.PopupDelegate<SimpleMonit> hideDelegate = delegate(SimpleMonit simpleMonit) {
            simpleMonit.Hide();
        };
        PopupLoader.Instance.GetPopup<SimpleMonit>(hideDelegate);
    }
}
