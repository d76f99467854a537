using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// <summary>
/// Displays a offert to watch add for free energy when the player is in need of one
/// </summary>
public class AdvertSpecialOffert : MonoSingleton<AdvertSpecialOffert>
{
	/// <summary>
	/// Each accepted and completed video grants this many energy points, added one by one through
	/// DailyChallengeController.AddFreeEnergy.
	/// </summary>
	public const int NUM_ENERGY_FOR_ADVERT = 2;

	/// <summary>
	/// Seconds after Awake before the offer listener is registered, so nothing is offered during
	/// the first views shown after launch.
	/// </summary>
	public const float FREE_ENERGY_DELAY_AFTER_APP_START = 10f;

	// when the offer can be displayed only in MainMenu scene
	public const string SCENE_OFFER_CAN_BE_DESPLAYED_ON= "MainMenu";

	Coroutine _freeEnergyCooldownCoroutine;

	/// <summary>
	/// True while an offer popup is on screen; blocks a second offer from stacking on top of it.
	/// </summary>
	bool _offerPopupPending = false;

	public void Awake()
	{
		// Registration is deferred; until the delay ends, OnNewViewDisplayed is never called.
		StartCoroutine(DelayFreeEnergyOffering());

		SceneManager.sceneLoaded += LevelLoadedCallback;
	}

	public void OnDestroy()
	{
		// Unregistering is harmless if the delay never finished and the handler was never
		// registered.
		Evt.Unregister<string>("UIMapShowNodeAfterIntro", OnNewViewDisplayed);
		SceneManager.sceneLoaded -= LevelLoadedCallback;
	}

	public void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		// hide popup if we went to a different scene then the one popup can be displayed on
		if (scene.name != SCENE_OFFER_CAN_BE_DESPLAYED_ON && PopupLoader.Instance != null)
		{
			PopupLoader.Instance.HidePopup<MenuTutorialPopup>();
			// Leaving the menu hides the popup without running its hide callback, so the pending
			// flag is cleared here instead.
			_offerPopupPending = false;
		}
	}

	System.Collections.IEnumerator DelayFreeEnergyOffering() 
	{
		yield return new WaitForSeconds(FREE_ENERGY_DELAY_AFTER_APP_START);
		Evt.Register<string>("UIMapShowNodeAfterIntro", OnNewViewDisplayed);
	}

	/// <summary>
	/// Checks if we need to show energy offer popup
	/// </summary>
	void OnNewViewDisplayed(string viewName)
	{
		// display promo energy reward popup if
		// are indicated to display that the player run out of energy at least once
		// current energy has less then 50% energy(rounded up int)
		if (CanEnergyOfferBeDisplayed() &&
			(DailyChallengeController.GetCurrentEnergy() <= (DailyChallengeController.GetMaxEnergy() * 0.5f)) &&
			UserPreferences.NoEnergyAtLeastOnce) 
		{
			DisplayFreeEnergyPopup(string.Format(Localization.Get("videoForAdMessage"), NUM_ENERGY_FOR_ADVERT.ToString()));
		}
	}

	/// <summary>
	/// Sets cooldown for asking for free energy
	/// </summary>
	void SetEnergyCooldown(float cooldown)
	{
		// means we already triggered cooldown
		if (_freeEnergyCooldownCoroutine != null) return;
		
		// Only one cooldown runs at a time; later requests while it runs are ignored instead of
		// extending it.
		_freeEnergyCooldownCoroutine = StartCoroutine(FreeEnergyCooldown(cooldown));		
	}

	/// <summary>
	/// Creates short cooldown time after wich the player will be able to
	/// see the offer again
	/// </summary>
	System.Collections.IEnumerator FreeEnergyCooldown(float cooldown) 
	{
		yield return new WaitForSeconds(cooldown);
		// Clearing the field is what ends the cooldown, since CanEnergyOfferBeDisplayed checks for
		// null.
		KillFreeEnergyCooldown();
	}

	void KillFreeEnergyCooldown() 
	{
		if (_freeEnergyCooldownCoroutine != null) 
		{
			StopCoroutine(_freeEnergyCooldownCoroutine);
			_freeEnergyCooldownCoroutine = null;
		}
	}

	/// <summary>
	/// Displays the popup with energy offer
	/// </summary>
	void DisplayFreeEnergyPopup(string message) 
	{
		// An offer shown directly, e.g. after a reward, clears any running cooldown first.
		KillFreeEnergyCooldown();

		PopupLoader.PopupDelegate<MenuTutorialPopup> popupDelegate = delegate(MenuTutorialPopup menuPopup)
		{
			// popo loaded, but we already went into game
			// or we already displayed/requested this popup
			// or there is already other popup open
			if (!CanEnergyOfferBeDisplayed() || _offerPopupPending) return;

			// Read by the hide callback to tell a refusal ("later") from an acceptance, so only a
			// refusal starts the cooldown.
			bool videoAccepted = false;			
			_offerPopupPending = true;

			menuPopup.Show(
					Localization.Get("freeEnergy"),
					message,
					Localization.Get("watchVideo"), string.Empty,
					Localization.Get("later"),
					// on hide
					delegate 
					{
						if (!videoAccepted) 
						{
							SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
						}

						_offerPopupPending = false;
					},
					// confirm
					delegate 
					{
						videoAccepted = true;

						ShowAdForEnergy();
						// Cleared right away so a follow-up offer after the reward is not blocked
						// by this popup.
						_offerPopupPending = false;
					},
					new string[]{SCENE_OFFER_CAN_BE_DESPLAYED_ON});			

			menuPopup.SetLightnings(NUM_ENERGY_FOR_ADVERT);
		};

		PopupLoader.Instance.GetPopup(popupDelegate);
	}

	void ShowAdForEnergy() 
	{
		PopupLoader.PopupDelegate<AdvertPopup> advertPopupDelegate = delegate(AdvertPopup adPopup) 
		{
			// The closed callback checks this so closing after a completed video does not start a
			// cooldown.
			bool rewardGranted = false;

			adPopup.Show(Adverts.Type.rewarded, "energy", delegate {
				// Adds NUM_ENERGY_FOR_ADVERT, e.g. 2, one unit per call.
				for (int i = 0; i < NUM_ENERGY_FOR_ADVERT; i++)
				    DailyChallengeController.AddFreeEnergy();
				
				DisplayRewardGrantedPopup();			

				// Clears any cooldown started elsewhere so the next offer can appear at once.
				KillFreeEnergyCooldown();

				rewardGranted = true;				
			}, 
			delegate () {
				if (!rewardGranted) {
					SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
				}
			}, 
			delegate () {
				OnRewardedAddsNotAvailable();
			}, true);			
		};

		PopupLoader.Instance.GetPopup(advertPopupDelegate);

	}
	
	void DisplayRewardGrantedPopup() 
	{
		// we didnt visit daily challenge yet
		if (DailyChallengeController.GetCurrentEnergy() < DailyChallengeController.GetMaxEnergy()) 
		{
			// Energy still below max, so another video is offered straight away in the same flow.
			DisplayFreeEnergyPopup(string.Concat(Localization.Get("videoadpopuprewardenergy"), "\n\n", Localization.Get("moreVideoForAdMessage")));			
		} 
		else 
		{
			PopupLoader.PopupDelegate<ConfirmMonit> confirmMonitDelegate = delegate(ConfirmMonit confirmMonit) 
			{
				confirmMonit.Show(Localization.Get("freeEnergy"), Localization.Get("videoadpopuprewardenergy"), true);
			};

			PopupLoader.Instance.GetPopup(confirmMonitDelegate);
		}
	}

	void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> confirmMonitDelegate = delegate (ConfirmMonit confirmMonit) 
		{
			confirmMonit.Show(Localization.Get("freeEnergy"), Localization.Get("VideoAdPopupNoAd"), true);
		};

		PopupLoader.Instance.GetPopup(confirmMonitDelegate);

		// No ad available counts like a refusal, so the offer is not repeated until the cooldown
		// ends.
		SetEnergyCooldown(UserPreferences.VideoForEnergyCooldown);
	}

	/// <summary>
	/// True only outside a cooldown and while the current scene is the main menu.
	/// </summary>
	bool CanEnergyOfferBeDisplayed()
	{
		if (_freeEnergyCooldownCoroutine != null) 
		{
			return false;
		}
		
		if (!SceneHelpers.IsCurrentScene(SCENE_OFFER_CAN_BE_DESPLAYED_ON)) 
		{
			return false;
		}
		
		return true;
	}
}
