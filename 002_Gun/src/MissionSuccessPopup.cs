/*
 * Shows the end-of-mission result popup: three star progress bars fill in turn, reward counters
 * are driven by dispatched from/to events, and experience, rank-up and item reward popups are
 * applied at the end. Show calls SetRewards once, which starts the AnimateStars coroutine and the
 * kill or survival cash counters. AnimateStars waits for the animator's event methods (or
 * SkipAnim) to set its flags before each star and finishes by calling CheckRankUpPopup. The
 * lastTotal, lastMain and lastBonus cash fields build up across the reward coroutines and are what
 * the double-reward and video callbacks pay out. CheckRankUpPopup runs at most once, so the skip
 * handler and the coroutine can both call it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class MissionSuccessPopup : AbstractPopup
{
	private const float RANK_UP_DELAY = 0.5f;

	[SerializeField]
	private AudioClip cashSound;

	[SerializeField]
	private UILabel currentLevel;

	[SerializeField]
	private UILabel missionCompleteLabel;

	[SerializeField]
	private UIButtonDelegate nextButton;

	[SerializeField]
	private UILabel plusCoinValue;

	[SerializeField]
	private UIButtonDelegate retryButton;

	[SerializeField]
	private UIButtonDelegate doubleRewardButton;

	[SerializeField]
	private UILabel headshots;

	[SerializeField]
	private UILabel health;

	[SerializeField]
	private UILabel completion;

	[SerializeField]
	private UILabel moveCash1;

	[SerializeField]
	private UILabel moveCash2;

	[SerializeField]
	private UILabel moveCash3;

	[SerializeField]
	private UISprite headshotStar;

	[SerializeField]
	private UISprite healthStar;

	[SerializeField]
	private UISprite completeStar;

	[SerializeField]
	private UISprite completeIcon;

	[SerializeField]
	private UISprite headshotIcon;

	[SerializeField]
	private UISprite healthIcon;

	[SerializeField]
	private UILabel completeNameLabel;

	[SerializeField]
	private UILabel headshotNameLabel;

	[SerializeField]
	private UILabel healthNameLabel;

	[SerializeField]
	private UISprite headshotProgressBar;

	[SerializeField]
	private UISprite healthProgressBar;

	[SerializeField]
	private UISprite completeProgressBar;

	[SerializeField]
	private ParticleSystem headshotStarParticle;

	[SerializeField]
	private ParticleSystem healthStarParticle;

	[SerializeField]
	private ParticleSystem completeStarParticle;

	[SerializeField]
	private UIWidget completeContent;

	[SerializeField]
	private UIWidget healthContent;

	[SerializeField]
	private UIWidget headshotsContent;

    [SerializeField]
    private MissionSuccessExperienceView experienceView;

	[SerializeField]
	private Shader starShader;

	/// <summary>
	/// Found in Awake on the parent of the headshots label; AnimateStars fades it in before the
	/// headshot bar fills.
	/// </summary>
	private UIWidget headshotsWidget;

	private UIWidget healthWidget;

	/// <summary>
	/// Copied from the mission's star flags in SetRewards; they pick the star shader, the retry
	/// button state and whether star bonus cash is paid.
	/// </summary>
	private bool gotCompleteStar;

	private bool gotHeadshotStar;

	private bool gotHealthStar;

	/// <summary>
	/// Set by SetRewards so a second successful Show does not restart the coroutines and counters.
	/// </summary>
	private bool initialized;

	/// <summary>
	/// Read in SetRewards before AnimateStars sets the mission to Finished, so CheckRankUpPopup can
	/// tell a first completion from a replay.
	/// </summary>
	private bool wasFinished;

    /// <summary>
    /// Makes CheckRankUpPopup one-shot; both SkipAnim and the end of AnimateStars call it.
    /// </summary>
    private bool rankUpChecked;

	/// <summary>
	/// Counts MoveCashCore calls: the 1st, 2nd and 3rd finished stars select the main reward, the
	/// headshot star bonus and the health star bonus.
	/// </summary>
	private int moveCashMetodeCount;

	/// <summary>
	/// Running cash total that the reward coroutines add to and the double-reward and video
	/// callbacks pay from.
	/// </summary>
	private int lastTotalCashValue;

	private int lastMainRewardCashValue;

	private int lastBonusRewardCashValue;

	private Animator anim;

	/// <summary>
	/// The three flags are set by the animation event methods or by SkipAnim; AnimateStars spins on
	/// each one before its bar.
	/// </summary>
	private bool aniamteComplete;

	private bool animateHeadshot;

	private bool animateHealth;

	/// <summary>
	/// Pulse of the plus-coin label in FixedUpdate: with a limit of 6 and divider 20 it grows to
	/// scale 1 + 6/20 = 1.3 over 6 ticks, then shrinks by the same steps back to 1.0.
	/// </summary>
	private float counterFadeInLimit = 6f;

	private float counterFadeOutLimit = 6f;

	private float divider = 20f;

	private float counterFadeIn;

	private float counterFadeOut;

	private float scale;

	private bool isBigUp;

	/// <summary>
	/// Dispatched once, when CheckRankUpPopup first runs.
	/// </summary>
	public const string EVT_NEXT_BTN_APPEARED = "MissionResultNextBtnAppeared";

	/// <summary>
	/// Sets up buttons and labels before Show; the next button starts as a skip control and is
	/// switched to OnNextButton once rewards are resolved.
	/// </summary>
	private void Awake()
	{
		retryButton.gameObject.SetActive(false);
		nextButton.onClickHandler = SkipAnim;
		doubleRewardButton.gameObject.SetActive(true);
		doubleRewardButton.onClickHandler = ShowRewardedAd;
		anim = GetComponent<Animator>();
		headshotsWidget = headshots.parent.GetComponent<UIWidget>();
		healthWidget = health.parent.GetComponent<UIWidget>();
		completion.parent.GetComponent<UIWidget>();
		// Survival and weapon-trial missions relabel the three rows as waves 1 to 3 with shield
		// icons; the title's localize component is destroyed before its text is set here.
		if (MonoSingleton<ChallengeBalance>.exists && MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			UnityEngine.Object.Destroy(missionCompleteLabel.GetComponent<UIExtendedLocalize>());
			missionCompleteLabel.text = Localization.Get("survivalResult");
			completeNameLabel.text = Localization.Get("wave") + " 1";
			headshotNameLabel.text = Localization.Get("wave") + " 2";
			healthNameLabel.text = Localization.Get("wave") + " 3";
			completeIcon.spriteName = "ico_shield";
			completeIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			completeIcon.MakePixelPerfect();
			completeIcon.SetDimensions(44, 50);
			completeIcon.SetDirty();
			headshotIcon.spriteName = "ico_shield";
			healthIcon.spriteName = "ico_shield";
		}
		// Shows the bar at the player's current XP within the current rank.
		RanksDefinition ranks = MonoSingleton<PersistentAssets>.instance.ranks;
		int currentRank = ranks.GetRank(UserPreferences.XpCount);
		int expBeforeAdd = ranks.GetXpForRankIndex(currentRank);
		int nextRankExp = ranks.GetXpForRankIndex(currentRank + 1);
		// For example, rank thresholds 1000 and 1500 with 1200 XP give (1200 - 1000) / (1500 -
		// 1000) = 0.4.
		float progress = ((float)UserPreferences.XpCount - (float)expBeforeAdd) / ((float)nextRankExp - (float)expBeforeAdd);
        experienceView.InitializeView(currentRank, UserPreferences.XpCount, nextRankExp, progress);
	}

	/// <summary>
	/// Jumps the animator to its Skip state and sets all three star flags so AnimateStars no longer
	/// waits; rewards and XP are resolved at once, and the later call from the coroutine returns
	/// early.
	/// </summary>
	private void SkipAnim()
	{
		anim.SetTrigger("Skip");
		CheckRankUpPopup();
		AnimateHealthStarAnimEvent();
		AnimateHeadshotStarAnimEvent();
		AnimateCompleteStarAnimEvent();
	}

	/// <summary>
	/// Only a successful base.Show(false) that has not run before starts the rewards.
	/// </summary>
	public void Show()
	{
		Debug.Log("+++ MissionSuccessPopup.Show");
		if (!base.Show(false))
		{
			Debug.Log("+++ MissionSuccessPopup.Show1");
		}
		else if (!initialized)
		{
			// WaitForSeconds and WaitForFixedUpdate follow scaled time, so with timeScale at 0 the
			// star and cash coroutines would stall.
			Time.timeScale = 1f;
			SetRewards();
		}
	}

	public override void Hide()
	{
		// Closing goes through PopupLoader, which unloads this popup rather than only hiding it.
		PopupLoader.Instance.UnloadPopup<MissionSuccessPopup>();
	}

	public void SetRewards()
	{
		// Captured before AnimateStars marks the mission Finished at its end.
		if (MonoSingleton<ChallengeBalance>.exists && MonoSingleton<ChallengeBalance>.instance.currentMission != null)
		{
			wasFinished = MonoSingleton<ChallengeBalance>.instance.currentMission.Finished;
		}
		else
		{
			wasFinished = false;
		}
		float killsCount;
		float enemiesCount;
		float completeness;
		if (ScoreManager.Instance != null)
		{
			killsCount = ScoreManager.lastResults["HeadshotKillCount"];
			enemiesCount = ScoreManager.lastResults["KillCount"];
			// The player's remaining health becomes the third bar's progress in normal missions.
			completeness = UnityEngine.Object.FindObjectOfType<PlayerHealth>().Health;
		}
		else
		{
			// Without a ScoreManager the bars use test values 10, 20 and 0.5.
			killsCount = 10f;
			enemiesCount = 20f;
			completeness = 0.5f;
		}
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			if (MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarComplete)
			{
				completeStar.gameObject.SetActive(value: true);
				gotCompleteStar = true;
			}
			if (MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarHeadshots)
			{
				headshotStar.gameObject.SetActive(value: true);
				gotHeadshotStar = true;
			}
			if (MonoSingleton<ChallengeBalance>.instance.currentMission.HasStarHealth)
			{
				healthStar.gameObject.SetActive(value: true);
				gotHealthStar = true;
			}
		}
		else
		{
			// Without ChallengeBalance the headshot star is granted and the health star is not,
			// for testing.
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
			gotHeadshotStar = true;
			gotHealthStar = false;
		}
		initialized = true;
		// For example 10 headshot kills of 20 kills give 0.5; zero kills give 0 instead of a
		// division by zero.
		float headshotProgress = ((enemiesCount != 0f) ? (killsCount / enemiesCount) : 0f);
		ResetCashValues();
		// Survival and weapon trials split kills over SURVIVAL_ENEMIES_COUNT into three thirds,
		// one per bar, and a star is earned when its bar reaches 1.
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			float killsCount2 = ScoreManager.lastResults["KillCount"];
			float max = GameConsts.SURVIVAL_ENEMIES_COUNT;
			float localProgress = killsCount2 / max;
			bool isSurvival = MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.survival;
			// Approximately is used so only a full clear counts as a passed survival.
			if (isSurvival && Mathf.Approximately(localProgress, 1f))
			{
				UserPreferences.SurvivalsPassed++;
			}
			// For localProgress 0.5: first bar 1, second (0.5 - 0.333) * 3 = 0.5, third
			// Clamp01(0.5 - 0.667) * 3 = 0; the third clamps before multiplying, so 0.9 gives
			// 0.233 * 3 = 0.7.
			StartCoroutine(AnimateStars((!(localProgress < 0.33333334f)) ? 1f : (Mathf.Clamp01(localProgress * 3f)), (!(localProgress < 2f / 3f)) ? 1f : (Mathf.Clamp01((localProgress - 0.33333334f) * 3f)), (!(localProgress < 1f)) ? 1f : (Mathf.Clamp01(localProgress - 0.6666667f) * 3f)));
		}
		else
		{
			// Normal missions show the completion bar full, then the headshot ratio, then health.
			StartCoroutine(AnimateStars(1f, headshotProgress, completeness));
		}
		// The base counters are set synchronously here, before any star completes and adds its
		// cash on top of lastTotalCashValue.
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			AnimateTotalAndRewardSurvival();
			AnimateBonusSurvival();
		}
		else
		{
			AnimateBonusAndTotal();
		}
	}

	/// <summary>
	/// Retry stays usable only after the tutorial, outside weapon trials and sniper PvP, and when
	/// the headshot or health star is still missing; otherwise it is disabled and hidden.
	/// </summary>
	public void CheckIfTurnOnRetryButton()
	{
		if (TutorialManager.TutorialPassed() && MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.weaponTrial && MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper && (!gotHeadshotStar || !gotHealthStar))
		{
			retryButton.enabled = true;
		}
		else
		{
			retryButton.enabled = false;
			retryButton.gameObject.SetActive(value: false);
		}
	}
    
    /// <summary>
    /// Applies the mission's XP, plays the experience bar and, for first completions or survival
    /// and trials, schedules reward popups before wiring the next and retry buttons.
    /// </summary>
    public void CheckRankUpPopup()
    {
        if (rankUpChecked)
        {
            return;
        }
        rankUpChecked = true;
        Evt.Dispatch(EVT_NEXT_BTN_APPEARED);
        RanksDefinition ranks = MonoSingleton<PersistentAssets>.instance.ranks;
        int addedXp = MonoSingleton<ChallengeBalance>.instance.currentMission.GetExpectedXP();
        int expAfterAdd = UserPreferences.XpCount + addedXp;
        int expBeforeAdd = UserPreferences.XpCount;
        int currentRank = ranks.GetRank(UserPreferences.XpCount);
        int newRank = ranks.GetRank(UserPreferences.XpCount + addedXp);
        int expBeforeAdd222 = ranks.GetXpForRankIndex(currentRank);
        int nextRankExp = ranks.GetXpForRankIndex(currentRank + 1);
        // For thresholds 1000 and 1500, 1200 XP and 200 added XP, the bar runs from 0.4 to 0.8;
        // with a rank-up the end value passes 1.
        float progressBarFrom = ((float)expBeforeAdd - (float)expBeforeAdd222) / ((float)nextRankExp - (float)expBeforeAdd222);
        float progressBarTo = ((float)expAfterAdd - (float)expBeforeAdd222) / ((float)nextRankExp - (float)expBeforeAdd222);
        bool isRankup = newRank > currentRank;
        // Without a rank-up the XP is stored now; with one it is stored only when the scheduled
        // rank-up reward runs.
        if (!isRankup)
        {
            UserPreferences.XpCount += addedXp;
            experienceView.AnimateNoRankUp(addedXp, progressBarFrom, progressBarTo, expBeforeAdd, expAfterAdd, nextRankExp);
        }
        bool popupsScheduled = false;
        // Replays of an already finished normal mission skip the reward popups entirely.
        if (MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial || !wasFinished)
        {
            nextButton.gameObject.SetActive(value: false);
            // A rewards popup is only fetched when there is a boost sample, a rank-up or a gun to
            // hand out.
            if (MonoSingleton<ChallengeBalance>.instance.currentMission.BoostSampleReward || isRankup || MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward != null)
            {
                // The rewards popup is unloaded and fetched again before the schedule is filled.
                PopupLoader.Instance.UnloadPopup<RewardsController>();
                PopupLoader.Instance.GetPopup<RewardsController>(delegate (RewardsController rewards)
                    {
                        if (isRankup)
                        {
                            experienceView.AnimateRankUp(addedXp, progressBarFrom, expBeforeAdd, expAfterAdd, nextRankExp, delegate
                                {
                                    // popupsScheduled changes here only affect the check below if
                                    // these callbacks run before GetPopup returns.
                                    popupsScheduled = true;
                                    int hadHardCurrency = (int)UserPreferences.HardCurrency;
                                    // The rank-up entry goes into the schedule before the boost
                                    // and gun entries that CheckRewards appends.
                                    RewardsController.RewardsSchedule.Add(delegate
                                        {
                                            VirtualGoodsPack virtualGoodsPack = rewards.SetRankUpReward(newRank);
                                            UserPreferences.XpCount += addedXp;
                                            Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.LevelUp", ranks.GetRankName(newRank), virtualGoodsPack);
                                            rewards.Show(RewardsController.Type.rankUp);
                                        });
                                    popupsScheduled = CheckRewards(popupsScheduled, rewards);
                                });
                        }
                        else
                        {
                            popupsScheduled = CheckRewards(popupsScheduled, rewards);
                        }
                    });
            }
            else
            {
                nextButton.gameObject.SetActive(value: true);
                nextButton.onClickHandler = OnNextButton;
                CheckIfTurnOnRetryButton();
            }
        }
        MonoSingleton<ChallengeBalance>.instance.currentMission.UpdateFinalReward();
        // Dispatches the no-reward-popups event when nothing has been scheduled.
        if (!popupsScheduled)
        {
            OnNoRewardPopups();
        }
        OnRawardsGranted();
        // With a rank-up the next button is rewired by CheckRewards inside the popup callback
        // instead.
        if (!isRankup)
        {
            nextButton.onClickHandler = OnNextButton;
            CheckIfTurnOnRetryButton();
        }
    }

	/// <summary>
	/// Marks the mission finished, loads the world view scene and unloads this popup.
	/// </summary>
	private void OnNextButton()
	{
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			MonoSingleton<ChallengeBalance>.instance.currentMission.Finished = true;
		}
		SwitchSceneMapButton.SwitchScene(false, "worldView");
		Hide();
	}

	/// <summary>
	/// Announces the rewarded completion, requests a delayed full-screen ad, then chooses between
	/// the double-reward button and a video icon.
	/// </summary>
	private void OnRawardsGranted()
	{
		Debug.Log("+++ MissionSuccessPopup.OnRawardsGranted");
		Evt.Dispatch("PanelLevelSummary.MISSION_COMPLETE_WITH_REWARDS");
		AdVedioCallBack.Instance.ShowDelayFullScreen("12");
		// Range(0, 100) yields 0 to 99, so values 0 to 40 are 41 of 100 outcomes, about a 41%
		// chance of the video icon.
		if (UnityEngine.Random.Range (0, 100) <= 40) {
			doubleRewardButton.gameObject.SetActive (false);
			AdVedioCallBack.Instance.ShowDelayIcon (AdVedioCallBack.IconType.NewClick);
			// For a total of 300 the callback adds 300 * 4 = 1200 soft currency and the dialog
			// reports 300 * 5 = 1500.
			AdVedioCallBack.Instance.SetCallback (delegate {
				Adunion4Unity.Instance.HiddenVideoIcon ();
				int total = lastTotalCashValue;
				UserPreferences.SoftCurrency += total * 4;
				OnRewardGranted (total * 5, false);
			});
		} else {
			doubleRewardButton.gameObject.SetActive (true);
		}
	}

	private void OnNoRewardPopups()
	{
		Evt.Dispatch("PanelLevelSummary.NO_REWARD_POPUPS");
	}

	/// <summary>
	/// The three methods below are called from animation events or SkipAnim and release the
	/// matching wait in AnimateStars.
	/// </summary>
	public void AnimateHealthStarAnimEvent()
	{
		animateHealth = true;
	}

	public void AnimateHeadshotStarAnimEvent()
	{
		animateHeadshot = true;
	}

	public void AnimateCompleteStarAnimEvent()
	{
		aniamteComplete = true;
	}

	/// <summary>
	/// Runs the bars in order complete, headshot, health, each waiting on its flag; the percentage
	/// events give from, to, duration and step values for the matching counters.
	/// </summary>
	private IEnumerator AnimateStars(float completeProgress, float headshotProgress, float healthProgress)
	{
		while (!aniamteComplete)
		{
			yield return null;
		}
		bool isSurvivalOrTrial = MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial;
		if (isSurvivalOrTrial)
		{
			Evt<float, float, float, float>.Dispatch("CompletePercentageEvt", 0f, completeProgress * 100f, 1f, 0.01f);
			// In survival and trials the star is earned when the bar is full; otherwise the
			// mission's star flag decides.
			yield return StartCoroutine(AnimateStarCor(completeStar, completeProgressBar, completeProgress, completeStarParticle, completeContent, completeProgress >= 1f));
		}
		else
		{
			Evt<float, float, float, float>.Dispatch("CompletePercentageEvt", 0f, completeProgress * 100f, 1f, 0.01f);
			yield return StartCoroutine(AnimateStarCor(completeStar, completeProgressBar, completeProgress, completeStarParticle, completeContent, gotCompleteStar));
		}
		while (!animateHeadshot)
		{
			yield return null;
		}
		// The row header fades in without being waited for, while the content fade must finish
		// before the bar starts.
		StartCoroutine(FadeInWidget(headshotsWidget));
		yield return StartCoroutine(FadeInWidget(headshotsContent));
		Evt<float, float, float, float>.Dispatch("HeadshotsPercentageEvt", 0f, headshotProgress * 100f, 1f, 0.01f);
		yield return StartCoroutine(AnimateStarCor(headshotStar, headshotProgressBar, headshotProgress, headshotStarParticle, headshotsContent, isSurvivalOrTrial ? (headshotProgress >= 1f) : gotHeadshotStar));
		while (!animateHealth)
		{
			yield return null;
		}
		StartCoroutine(FadeInWidget(healthWidget));
		yield return StartCoroutine(FadeInWidget(healthContent));
		Evt<float, float, float, float>.Dispatch("HealthStarPercentageEvt", 0f, healthProgress * 100f, 1f, 0.01f);
		yield return StartCoroutine(AnimateStarCor(healthStar, healthProgressBar, healthProgress, healthStarParticle, healthContent, isSurvivalOrTrial ? (healthProgress >= 1f) : gotHealthStar));
		// After a half-second pause the rewards are resolved, then the mission is marked finished;
		// wasFinished was already captured, so this does not affect the replay check.
		yield return new WaitForSeconds(0.5f);
		CheckRankUpPopup();
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			MonoSingleton<ChallengeBalance>.instance.currentMission.Finished = true;
		}
    }

	/// <summary>
	/// Fills one bar, reveals its star with a shrinking scale pop, and plays particles only when
	/// the star was earned.
	/// </summary>
	private IEnumerator AnimateStarCor(UISprite star, UISprite progressBar, float maxProgress, ParticleSystem starParticles, UIWidget widget, bool gotStar)
	{
		if (!gotStar)
		{
			// An unearned star gets its own copies of the atlas and material, so the star shader
			// with _Factor 1 changes only this sprite and not others sharing the original atlas.
			Material material = UnityEngine.Object.Instantiate(star.atlas.spriteMaterial);
			UIAtlas atlas = UnityEngine.Object.Instantiate(star.atlas);
			material.shader = starShader;
			material.SetFloat("_Factor", 1);
			star.atlas = atlas;
			star.atlas.spriteMaterial = material;
			star.MarkAsChanged();
		}
		// The bar fills in 0.05 steps per physics tick, about 20 ticks for a full bar.
		for (float x = 0f; x <= maxProgress; x += 0.05f)
		{
			progressBar.fillAmount = x;
			yield return new WaitForFixedUpdate();
		}
		yield return new WaitForFixedUpdate();
		star.gameObject.SetActive(value: true);
		// In normal missions each finished bar triggers the next cash step in MoveCashCore.
		if (!MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			MoveCashCore();
		}
		StartCoroutine(FadeInStar(star, gotStar));
		StartCoroutine(FadeOutWidget(widget));
		// The star shrinks from scale 10 to 1 over 10 physics ticks.
		for (float i = 10f; i >= 1f; i--)
		{
			star.transform.localScale = Vector3.one * i;
			yield return new WaitForFixedUpdate();
		}
		if (gotStar)
		{
			starParticles.Play();
		}
	}

	/// <summary>
	/// Maps the 1st, 2nd and 3rd finished bars to the main reward, the headshot star bonus and the
	/// health star bonus; a bonus label is set even when it is 0, but its animation only plays when
	/// it is positive.
	/// </summary>
	private void MoveCashCore()
	{
		moveCashMetodeCount++;
		if (moveCashMetodeCount == 1)
		{
			moveCash1.text = ReturnExpectedCash().ToString();
			CashMoveAnim.Play();
			StartCoroutine(AnimateExpectedReward());
		}
		else if (moveCashMetodeCount == 2)
		{
			moveCash3.text = ReturnBonusStarRewardFirst().ToString();
			if (ReturnBonusStarRewardFirst() > 0)
			{
				cashMoveAnim2.Play();
				StartCoroutine(AnimateFirstStarReward());
			}
		}
		else if (moveCashMetodeCount == 3)
		{
			moveCash2.text = ReturnBonusStarRewardSecond().ToString();
			if (ReturnBonusStarRewardSecond() > 0)
			{
				CashMoveAnim3.Play();
				StartCoroutine(AnimateSecondStarReward());
			}
		}
	}

	/// <summary>
	/// Once the advert popup is ready the current cash values are captured; a completed rewarded ad
	/// doubles all three counters and pays the total once more, and a missing ad shows a message.
	/// </summary>
	private void ShowRewardedAd()
	{
		PopupLoader.Instance.GetPopup<AdvertPopup>(delegate (AdvertPopup advert)
			{
				int bonusReward = lastBonusRewardCashValue;
				int mainReward = lastMainRewardCashValue;
				int totalReward = lastTotalCashValue;
				advert.Show(Adverts.Type.rewarded, "double", delegate
					{
						Evt<float, float, float, float>.Dispatch("BonusReward", (float)bonusReward, bonusReward * 2f, 0.6f, 0.04f);
						Evt<float, float, float, float>.Dispatch("MainReward", (float)mainReward, mainReward * 2f, 0.4f, 0.04f);
						Evt<float, float, float, float>.Dispatch("AllReward", (float)totalReward, totalReward * 2f, 0.4f, 0.04f);
						if (doubleRewardButton != null)
						{
							doubleRewardButton.gameObject.SetActive(value: false);
						}
						// The doubled display is total * 2, so adding totalReward once more
						// accounts for the second half.
						UserPreferences.SoftCurrency += totalReward;
						Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "doubleMissionRewardForVideoBonus", totalReward, 0);
						OnRewardGranted(totalReward, false);
					}, null, delegate
					{
                        OnRewardedAddsNotAvailable();
					});
			});
	}

	private void OnRewardedAddsNotAvailable()
	{
		PopupLoader.Instance.GetPopup<ConfirmMonit>(delegate (ConfirmMonit confirmMonit)
			{
				confirmMonit.Show(Localization.Get("VideoAdPopupHeaderGold"), Localization.Get("VideoAdPopupNoAd"));
			});
	}

	/// <summary>
	/// Soft-currency rewards use the gold header key; the reward amount is formatted into the
	/// localized message.
	/// </summary>
	private void OnRewardGranted(int reward, bool isHardCurrency = true)
	{
		string headerKey = "VideoAdPopupHeader";
		if (!isHardCurrency)
		{
			headerKey = "VideoAdPopupHeaderGold";
		}
		PopupLoader.Instance.GetPopup<ConfirmMonit>(delegate (ConfirmMonit confirmMonit)
			{
				confirmMonit.Show(Localization.Get(headerKey), string.Format(Localization.Get("videoadpopuprewardgold"), reward));
			});
	}

	/// <summary>
	/// Clears the three moving cash labels before the counters start.
	/// </summary>
	private void ResetCashValues()
	{
		moveCash1.text = "0";
		moveCash2.text = "0";
		moveCash3.text = "0";
	}

	/// <summary>
	/// Main reward of the mission, or 0 without ChallengeBalance.
	/// </summary>
	private int ReturnExpectedCash()
	{
		if (!MonoSingleton<ChallengeBalance>.exists)
		{
			return 0;
		}

		int value = MonoSingleton<ChallengeBalance>.instance.currentMission.GetMainReward();
		return value;
	}

	/// <summary>
	/// Headshot star bonus is MoneyForFirstStars * rewardForStar, for example 2 * 50 = 100; 0 when
	/// that star was not earned.
	/// </summary>
	private int ReturnBonusStarRewardFirst()
	{
		if (MonoSingleton<ChallengeBalance>.exists && gotHeadshotStar)
		{
			int value = MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForFirstStars * MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
			return value;
		}
		return 0;
	}

	/// <summary>
	/// Health star bonus uses MoneyForSecondStars in the same way.
	/// </summary>
	private int ReturnBonusStarRewardSecond()
    {
        if (MonoSingleton<ChallengeBalance>.exists && gotHealthStar)
        {
            int value = MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForSecondStars * MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
            return value;
        }
        return 0;
    }

	/// <summary>
	/// Raises the star's alpha from 0 in 0.05 steps per physics tick.
	/// </summary>
	private IEnumerator FadeInStar(UISprite star, bool fully = true)
	{
		for (float x = 0f; x <= 1f; x += 0.05f)
		{
			star.color = new Color(star.color.r, star.color.g, star.color.b, x);
			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator FadeInWidget(UIWidget widget)
	{
		for (float x = 0f; x <= 1f; x += 0.1f)
		{
			widget.alpha = x;
			yield return new WaitForFixedUpdate();
		}
		// Float steps of 0.1 may stop just short of 1, so alpha is set to exactly 1 at the end.
		widget.alpha = 1f;
	}

	private IEnumerator FadeOutWidget(UIWidget widget)
	{
		for (float x = 1f; x >= 0f; x -= 0.2f)
		{
			widget.alpha = x;
			yield return new WaitForFixedUpdate();
		}
		// Fading out in 0.2 steps ends on an exact 0 for the same reason.
		widget.alpha = 0f;
	}

	/// <summary>
	/// After 0.2 s adds the main reward onto the total; it counts only when there is no main task
	/// or it is done, and never in survival or trials.
	/// </summary>
	private IEnumerator AnimateExpectedReward()
	{
		yield return new WaitForSeconds(0.2f);
		float duration = 0.4f;
		float percentPerSecond = 0.04f;

		int expectedCash;
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			expectedCash = ((!(MonoSingleton<ChallengeBalance>.instance.mainTask != null) || MonoSingleton<ChallengeBalance>.instance.mainTask.IsDone()) && !MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial) ? MonoSingleton<ChallengeBalance>.instance.currentMission.GetMainReward() : 0;
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
			expectedCash = 1000;
		}
		BigUp();
		// The counter runs from the current total, which already holds the kill bonus, to total
		// plus the main reward.
		Evt<float, float, float, float>.Dispatch("AllReward", (float)lastTotalCashValue, lastTotalCashValue + expectedCash, duration, percentPerSecond);
		Evt<float, float, float, float>.Dispatch("MainReward", 0f, expectedCash, duration, percentPerSecond);
		lastMainRewardCashValue = expectedCash;
		lastTotalCashValue += expectedCash;
	}

	/// <summary>
	/// Drives the plus-coin pulse started by BigUp: grow for counterFadeInLimit ticks, store the
	/// reached scale, then shrink by the same steps.
	/// </summary>
	private void FixedUpdate()
	{
		if (isBigUp)
		{
			if (counterFadeIn < counterFadeInLimit)
			{
				counterFadeIn++;
				plusCoinValue.transform.localScale = new Vector3(1f + counterFadeIn / divider, 1f + counterFadeIn / divider, plusCoinValue.transform.localScale.z);
			}
			if (Math.Abs(counterFadeIn - counterFadeInLimit) < float.Epsilon)
			{
				scale = plusCoinValue.transform.localScale.x;
				// Moving the counter past the limit marks the grow phase as done so the shrink
				// phase can start.
				counterFadeIn = counterFadeInLimit + 1f;
			}
			if (counterFadeOut < counterFadeOutLimit && Math.Abs(counterFadeIn - (counterFadeInLimit + 1f)) < float.Epsilon)
			{
				counterFadeOut++;
				plusCoinValue.transform.localScale = new Vector3(scale - counterFadeOut / divider, scale - counterFadeOut / divider, plusCoinValue.transform.localScale.z);
			}
			// After the shrink phase the pulse stops and its counters reset for the next BigUp.
			if (Math.Abs(counterFadeOut - counterFadeOutLimit) < float.Epsilon)
			{
				isBigUp = false;
				counterFadeIn = 0f;
				counterFadeOut = 0f;
			}
		}
	}

	/// <summary>
	/// Restarts the pulse from the start even if one is running.
	/// </summary>
	private void BigUp()
	{
		isBigUp = true;
		counterFadeIn = 0f;
		counterFadeOut = 0f;
	}

	/// <summary>
	/// Waits 0.8 s so the headshot star bonus counts after the main reward's 0.2 s step; it raises
	/// both the main and total counters.
	/// </summary>
	private IEnumerator AnimateFirstStarReward()
	{
		yield return new WaitForSeconds(0.8f);
		int cash = 0;
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			if (gotHeadshotStar)
			{
				cash += MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForFirstStars * MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
				Evt<float, float, float, float>.Dispatch("MainReward", lastMainRewardCashValue, lastMainRewardCashValue + cash, 0.4f, 0.04f);
			}
			else
			{
				cash = 0;
			}
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
			cash = 1000;
		}
		BigUp();
		Evt<float, float, float, float>.Dispatch("AllReward", lastTotalCashValue, lastTotalCashValue + cash, 0.4f, 0.04f);
		lastTotalCashValue += cash;
		lastMainRewardCashValue += cash;
	}

	/// <summary>
	/// Waits 1 s and adds the health star bonus the same way; the total counter runs 1.6 times
	/// longer, and the cash sound plays after 0.4 s.
	/// </summary>
	private IEnumerator AnimateSecondStarReward()
	{
		yield return new WaitForSeconds(1f);
		int cash = 0;
		float duration = 0.4f;
		float percentPerSecond = 0.04f;
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			if (gotHealthStar)
			{
				cash += MonoSingleton<ChallengeBalance>.instance.currentMission.MoneyForSecondStars * MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForStar;
				Evt<float, float, float, float>.Dispatch("MainReward", lastMainRewardCashValue, lastMainRewardCashValue + cash, duration, percentPerSecond);
			}
			else
			{
				cash = 0;
			}
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
			cash = 100;
		}
		BigUp();
		Evt<float, float, float, float>.Dispatch("AllReward", lastTotalCashValue, lastTotalCashValue + cash, duration * 1.6f, percentPerSecond);
		lastTotalCashValue += cash;
		lastMainRewardCashValue += cash;
		UnityHelpers.Delayed.Call(duration, delegate
			{
				NGUITools.PlaySound(cashSound);
			});
	}

	/// <summary>
	/// Normal-mission kill bonus is rewardForKillsInMissions * KillCount, for example 25 * 10 =
	/// 250; it overwrites the total, which the star rewards then add to.
	/// </summary>
	public void AnimateBonusAndTotal()
	{
		int bonus = 0;
		if (ScoreManager.Instance != null)
		{
			bonus += MonoSingleton<ChallengeBalance>.instance.currentSet.rewardForKillsInMissions * ScoreManager.Instance.KillCount;
		}
		else
		{
			DDebug.LogWarning("Score manager does not exist, setting test values!");
			bonus = 500;
		}
		float duration = 0.4f;
		float percentPerSecond = 0.04f;
		Evt<float, float, float, float>.Dispatch("BonusReward", 0f, bonus, duration * 1.5f, percentPerSecond);
		Evt<float, float, float, float>.Dispatch("AllReward", 0f, bonus, duration * 1.5f, percentPerSecond);
		lastTotalCashValue = bonus;
		lastBonusRewardCashValue = bonus;
		Delayed.Call(duration, delegate
			{
				NGUITools.PlaySound(cashSound);
			});
	}

	/// <summary>
	/// Survival kill cash is survivalRewardForKills * KillCount plus a headshot bonus of
	/// headshotBonus * headshotKillCount, and the total is set to their sum.
	/// </summary>
	public void AnimateTotalAndRewardSurvival()
	{
		int cash = 0;
		int bonus = 0;
		if (MonoSingleton<ChallengeBalance>.exists)
		{
			cash = MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills * ScoreManager.Instance.KillCount;
			bonus = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
		}
		else
		{
			DDebug.LogWarning("Challenge Balance does not exist, setting test values!");
			cash = 1000;
			bonus = 500;
		}
		float duration = 0.6f;
		float percentPerSecond = 0.04f;
		Evt<float, float, float, float>.Dispatch("MainReward", 0f, cash, duration, percentPerSecond);
		Evt<float, float, float, float>.Dispatch("AllReward", 0f, cash + bonus, duration * 1.6f, percentPerSecond);
		lastBonusRewardCashValue = bonus;
		lastMainRewardCashValue = cash;
		lastTotalCashValue = cash + bonus;
		Delayed.Call(duration, delegate
			{
				NGUITools.PlaySound(cashSound);
			});
	}

	/// <summary>
	/// Only drives the bonus counter display; the bonus value itself is stored by
	/// AnimateTotalAndRewardSurvival.
	/// </summary>
	public void AnimateBonusSurvival()
	{
		int bonus = 0;
		if (ScoreManager.Instance != null)
		{
			bonus = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
		}
		else
		{
			DDebug.LogWarning("Score manager does not exist, setting test values!");
			bonus = 500;
		}
		float duration = 0.6f;
		float percentPerSecond = 0.04f;
		Evt<float, float, float, float>.Dispatch("BonusReward", 0f, bonus, duration, percentPerSecond);
		Delayed.Call(duration, delegate
			{
				NGUITools.PlaySound(cashSound);
			});
	}

	/// <summary>
	/// Appends boost and gun reward popups to the shared schedule, starts it, and enables the next
	/// and retry buttons; returns true if anything was appended, or the flag passed in.
	/// </summary>
	private bool CheckRewards(bool popupsScheduled, RewardsController rewards)
	{
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.BoostSampleReward)
		{
			popupsScheduled = true;
			RewardsController.RewardsSchedule.Add(delegate
				{
					rewards.SetBoostRewards("missionSuccessBonus", MonoSingleton<ChallengeBalance>.instance.currentMission.BoostSampleRewardAmount);
					rewards.Show(RewardsController.Type.basicBox);
				});
		}
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward != null)
		{
			popupsScheduled = true;
			RewardsController.RewardsSchedule.Add(delegate
				{
					rewards.SetGunReward(MonoSingleton<ChallengeBalance>.instance.currentMission.gunReward);
					rewards.Show(RewardsController.Type.basicBox);
				});
		}
		// The schedule is started even when nothing was appended here, so a rank-up entry added
		// earlier still runs.
		rewards.StartSchedule();
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.survival)
		{
			MonoSingleton<ChallengeBalance>.instance.currentSet.UpdateSurvivalMissionFinishedCounter();
		}
		nextButton.gameObject.SetActive(value: true);
		nextButton.onClickHandler = OnNextButton;
		CheckIfTurnOnRetryButton();
		return popupsScheduled;
	}

	/// <summary>
	/// A queued show with one parameter casts it to bool and passes it to the Show overload taking
	/// a bool; any other parameter count is ignored.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams != null && showParams.Length == 1)
		{
			Show((bool)showParams[0]);
		}
	}

	public void SetTitle(string title)
	{
		missionCompleteLabel.text = title;
	}

	/// <summary>
	/// String constants that match the events dispatched by OnRawardsGranted and OnNoRewardPopups.
	/// </summary>
	public struct Events
	{
		public const string MISSION_COMPLETE_WITH_REWARDS = "PanelLevelSummary.MISSION_COMPLETE_WITH_REWARDS";
		public const string NO_REWARD_POPUPS = "PanelLevelSummary.NO_REWARD_POPUPS";
	}
}
