/*
 * Shows the out-of-energy popup with a live countdown to the next energy point and two ways to
 * refill: paying the refill price or watching a rewarded ad. A static instance is set in Awake, or
 * else looked up by object name on first access, and it is cleared on destroy. Show and
 * ShowBuyPopup differ only in which title is active, and both finish in ShowCommon. ShowCommon
 * wires the buttons, plays the intro clip if one is set and subscribes Hide to "EnergyRefilled".
 * Hide unsubscribes and ends in OnOutroFinish, which releases the canvas block and shows any
 * queued popup.
 */
using UnityEngine;
using UnityHelpers;


public class NotEnoughEnergyPopup : AbstractPopup {
	protected static NotEnoughEnergyPopup instance;
	protected EvtDelegate _onSuccess;
	public AnimationClip animationClip;
	public UIButtonDelegate backButton;
	public GameObject buyEnergyTitle;
	public GameObject notEnoughTitle;
	protected UIPanel panel;
	public GameObject refillForEaglesButton;
	public UILabel requiredEagles;
	public UILabel timerAndDescription;
	public GameObject watchAdButton;

	/// <summary>
	/// GameObject.Find only returns active objects, so this fallback only helps when the popup is
	/// active but its Awake has not yet stored the instance.
	/// </summary>
	public static NotEnoughEnergyPopup Instance {
		get {
			if (instance != null) {
				return instance;
			}
			var popup = GameObject.Find("NotEnoughEnergyPopup");
			if (popup != null) {
				instance = popup.GetComponent<NotEnoughEnergyPopup>();
				return instance;
			}

			DDebug.LogError("No NotEnoughEnergyPopup instance available", LogTags.defaultTag);
			return null;
		}
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Rebuilds the countdown every frame from the seconds left. For example, 125 gives 2 minutes
	/// and 5 seconds, shown as "2:05". With 45 left, minutes is 0, so only "45" is shown with no
	/// padding.
	/// </summary>
	void Update() {
		long minutes = DailyChallengeController.GetTimeUntilNextEnergy() / 60;
		long seconds = DailyChallengeController.GetTimeUntilNextEnergy() % 60;

		string timerText = string.Empty;
		if (minutes > 0) {
			timerText += minutes;
			timerText += ":";
			if (seconds < 10) {
				timerText += "0";
			}
		}

		timerText += seconds;

		this.timerAndDescription.text = string.Format(Localization.Get( "energyPopupDescription"), timerText);
	}

	/// <summary>
	/// Hides the root but activates every child, so the popup stays invisible until ShowCommon
	/// turns the root on with its children already active. The refill price label is filled only
	/// once, here.
	/// </summary>
	protected virtual void Awake() {
		instance = this;

		gameObject.SetActive(false);
		foreach (Transform t in gameObject.transform) {
			t.gameObject.SetActive(true);
		}

		panel = GetComponent<UIPanel>();

		requiredEagles.text = DailyChallengeController.refillPrice.ToString();
	}

	public virtual void ShowBuyPopup() {
		// If the base Show returns false, the popup is not displayed now and no titles change.
		if (!(base.Show(false))) {
			return;
		}

		notEnoughTitle.SetActive(false);
		buyEnergyTitle.SetActive(true);

		ShowCommon();
	}

	public virtual bool Show(int energy = 1) {
		if (!(Show(false, energy))) {
			return false;
		}

		// User already met NotEnoughEnergyPopup. No need for additionnal hints on Battle Screen
		UserPreferences.NoEnergyAtLeastOnce = true;

		notEnoughTitle.SetActive(true);
		buyEnergyTitle.SetActive(false);

		ShowCommon();

		return true;
	}

	/// <summary>
	/// Turns the root on before UpdateView so that the view can be set up. If UpdateView returns
	/// false, the root goes back off. The version here always returns true, but overrides can block
	/// the popup.
	/// </summary>
	protected virtual void ShowCommon() {
		gameObject.SetActive(true);
		backButton.gameObject.SetActive(true);
		backButton.onClickHandler = Hide;


		if (!UpdateView()) {
			gameObject.SetActive(false);
			return;
		}

		if (animationClip) {
			var animation = gameObject.SafeComponent<UIClipAnimation>();
			animation.OnFinished = () => {
				panel.alpha = 1;

				OnIntroFinish();
			};

			animation.SetAnimationParams(animationClip, null);
			animation.Play();
		}
		else {
			OnIntroFinish();
		}

		// Alpha is forced to 1 straight away even when a clip plays, and the clip's finish
		// callback sets it again.
		panel.alpha = 1.0f;


		// Hide is subscribed so that a refill from elsewhere closes the popup. Both branches of
		// Hide unsubscribe it.
		EvtBase<EvtDelegate>.Register("EnergyRefilled", Hide);
		Evt.Dispatch("NotEnoughEnergyPopupShow");
	}

	/// <summary>
	/// Without a clip, an error is logged and the outro runs at once instead of after an animation.
	/// </summary>
	public override void Hide() {
		if (animationClip) {
			var animation = gameObject.SafeComponent<UIClipAnimation>();
			animation.OnFinished = () => {
				panel.alpha = 0;

				OnOutroFinish();
			};

			animation.SetAnimationParams(animationClip, null, 0f, 1.1f, false);
			animation.Play();
			EvtBase<EvtDelegate>.Unregister("EnergyRefilled", Hide);
		}
		else {
			EvtBase<EvtDelegate>.Unregister("EnergyRefilled", Hide);
			DDebug.LogError("Animation clip is null, add animation clip in the inspector in " + gameObject.name, LogTags.animations);
			OnOutroFinish();
		}

		backButton.gameObject.SetActive(false);
	}

	protected virtual bool UpdateView() {
		refillForEaglesButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnRefillButtonClicked;
		watchAdButton.SafeComponent<UIButtonDelegate>().onClickHandler = OnWatchAdButtonClicked;

		return true;
	}

	protected virtual void OnRefillButtonClicked() {
		DailyChallengeController.BuyEnergy();
		Hide();
	}

	/// <summary>
	/// On ad success, free energy is granted before the confirmation appears. When no rewarded ad
	/// is available, an explanatory message is shown instead. Hide runs right after the ad popup is
	/// requested, without waiting for the ad result.
	/// </summary>
	protected virtual void OnWatchAdButtonClicked() {
		var adsCallback = new PopupLoader.PopupDelegate<AdvertPopup>(advert =>
		                                                             advert.Show(Adverts.Type.rewarded, "energy",
		                                                                         () => {
			DailyChallengeController.AddFreeEnergy();

			OnRewardGranted();
		},
		                                                                         null,
		                                                                         OnRewardedAddsNotAvailable));

		PopupLoader.Instance.GetPopup(adsCallback);
		
		Hide();
	}

	private void OnRewardGranted() {
		var confirmMonitCallback = new PopupLoader.PopupDelegate<ConfirmMonit>(confirmMonit =>
		                                                                       confirmMonit.Show(
		                                                                       	Localization.Get("missionRewardsEnergy"),
		                                                                       	Localization.Get("VideoAdPopupRewardEnergy")));
		
		
		PopupLoader.Instance.GetPopup(confirmMonitCallback);
	}
	
	private void OnRewardedAddsNotAvailable() {
		var confirmMonitCallback = new PopupLoader.PopupDelegate<ConfirmMonit>(confirmMonit =>
		                                                                       confirmMonit.Show(
		                                                                       	Localization.Get("missionRewardsEnergy"),
		                                                                       	Localization.Get("VideoAdPopupNoAd")));
		
		PopupLoader.Instance.GetPopup(confirmMonitCallback);
	}
	
	private void OnFailToReward() {
		var confirmMonitCallback = new PopupLoader.PopupDelegate<ConfirmMonit>(confirmMonit =>
		                                                                       confirmMonit.Show(
		                                                                       	Localization.Get("missionRewardsEnergy"),
		                                                                       	Localization.Get("VideoAdPopupNoReward")));
		
		
		PopupLoader.Instance.GetPopup(confirmMonitCallback);
	}


	protected virtual void Clean() {
		_onSuccess = null;
	}

	/// <summary>
	/// Intro and outro are paired: Block here, Unblock in OnOutroFinish, each with an analytics
	/// report.
	/// </summary>
	protected override void OnIntroFinish() {
		ReportPopupToAnalytics("NotEnoughEnergyPopup");
		PopupCanvasBlocker.Block();
	}

	protected override void OnOutroFinish() {
		ReportPopupClosedToAnalytics("NotEnoughEnergyPopup");
		UnregisterThisPopupDisplayed();
		ShowQueuedPopupIfNeeded();
		PopupCanvasBlocker.Unblock();
	}

	/// <summary>
	/// Replays a queued request: no parameters gives the buy variant, and one parameter is cast to
	/// the energy amount. Any other count does nothing.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams) {
		if (showParams == null || showParams.Length == 0) {
			ShowBuyPopup();
		}
		else if (showParams.Length == 1) {
			Show((int)showParams[0]);
		}
	}
}
