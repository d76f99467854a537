/*
 * Mission briefing popup that fills in the current mission's localized name and description each
 * time it is enabled. Its OK button starts the mission once the player weapon is initialized. If
 * the weapon is still loading, the click shows a notice and registers for the weapon-initialized
 * event. That handler unregisters, hides the notice and starts the mission, which also hides the
 * briefing, reveals the weapons, begins gameplay and reports to analytics.
 */
using UnityEngine;
using UnityHelpers;

public class InGameBriefing : AbstractPopup
{
	public struct Events
	{
		public const string BRIEFING_SHOWED_UP = "InGameBriefing.BriefingShowedUp";
	}

	public UIText missionName;
	public UIText description;
	public GameObject okButton;

	/// <summary>
	/// Set by the first click made while the weapon loads and cleared when the initialized event
	/// arrives, so repeated clicks never register the handler twice.
	/// </summary>
	private bool waitingForWeapon;

	// Use this for initialization
	void Start()
	{
		Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MissionName);

		PlayerManager playerManager = UnityHelpers.MonoSingleton<PlayerManager>.instance;
		
		// Clicks are ignored until the player weapon exists; while the weapon loads, only the
		// first click registers the callback and shows the notice.
		okButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
		{
			if (playerManager.playerWeapon == null)
			{
				return;
			}

			if (!playerManager.playerWeapon.Initialized)
			{
				if (waitingForWeapon)
				{
					return;
				}
				waitingForWeapon = true;

				EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);

				PopupLoader.PopupDelegate<SimpleMonit> showDelegate = delegate(SimpleMonit simpleMonit) {
					simpleMonit.Show(Localization.Get("weaponNotLoadedHeader"), Localization.Get("weaponNotLoadedDsc"));
				};
				PopupLoader.Instance.GetPopup<SimpleMonit>(showDelegate);
			}
			else
			{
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

		Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission);
	}

	private void OnPlayerWeaponInitialized()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
		waitingForWeapon = false;

		HideSimpleMonit();

		StartCurrMission();
	}

	public void OnDestroy()
	{
		HideSimpleMonit();

		// Unregistering here also covers a briefing destroyed while still waiting, so the handler
		// does not stay registered after destruction.
		EvtBase<EvtDelegate>.Unregister(
				"PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
	}

	void OnEnable()
	{
		ChallengeMission mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
		if (mission != null)
		{
			missionName.text = mission.LocalizedName;
			description.text = mission.LocalizedDescriptionInMission;
		}
	}

	private void HideSimpleMonit()
	{
		PopupLoader.Instance.HidePopup<SimpleMonit>();
	}

	/// <summary>
	/// Declared virtual rather than override, so it hides the base Show while calling it. It
	/// continues only when that call returns true, then finishes the intro before activating.
	/// </summary>
	public virtual void Show()
	{
		if (!base.Show())
			return;

		OnIntroFinish();
		gameObject.SetActive(true);
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
		OnOutroFinish();
		SceneLoader.Hide();
		PopupLoader.Instance.UnloadPopup<InGameBriefing>();
	}
}
