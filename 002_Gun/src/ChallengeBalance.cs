/*
 * Holds the balance data and tasks for the active challenge mission in a singleton that survives
 * scene loads, and turns mission completion into rewards, stats and post-mission offers. A mission
 * is loaded either by index from the inspector-set fields or from a ChallengeMission, and each
 * load first calls ResetChallenge to exit earlier tasks and stop polling. While a mission runs, a
 * coroutine polling every 0.1 s and two event handlers test whether the main task is done and
 * report success to PlayerManager, with mainTaskCheck stopping repeat reports. MissionFinished
 * pays out and sends an engagement request; its reply and the summary panel's no-popups event may
 * arrive in either order, so each records its part and whichever comes second processes the
 * response.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;

public class ChallengeBalance : MonoSingleton<ChallengeBalance>
{

    /// <summary>
    /// The active balance sets are filled by Init or LoadChallenge and cleared to null by
    /// ResetChallenge.
    /// </summary>
    [HideInInspector]
    public BalanceEnemy

        balanceEnemy;

    [HideInInspector]
    public BalanceEnemy

        balanceThrower;

    [HideInInspector]
    public BalanceGlobal

        balanceGlobal;

    /// <summary>
    /// Only the index-based LoadChallenge sets a task here; the mission overload leaves it null.
    /// </summary>
    [HideInInspector]
    public TaskWithAmount

        currentTask;

    /// <summary>
    /// Init and preset index 1 set this to true; the mission overload and ResetChallenge set it to
    /// false.
    /// </summary>
    [HideInInspector]
    public bool

        forceGrenadeOrBazooka;

    // Helps guarantee to spawn monsters who use bazooka if any
    [HideInInspector]
    public bool forceBazooka;

    // Helps guarantee to spawn monsters who use grenade if any

    [HideInInspector]
    public bool forceGrenade;

    #region UnityEditor
    /// <summary>
    /// These are the two presets for LoadChallenge(int): index 0 uses the fields ending in 1, index
    /// 1 those ending in 2.
    /// </summary>
    public BalanceEnemy challengeBalance1;

    public BalanceEnemy challengeBalanceThrower1;

    public BalanceGlobal challengeBalanceGlobal1;

    public TaskWithAmount challengeTask1;

    public BalanceEnemy challengeBalance2;

    public BalanceEnemy challengeBalanceThrower2;

    public BalanceGlobal challengeBalanceGlobal2;

    public TaskWithAmount challengeTask2;
    #endregion

    public ChallengeMission

        currentMission;

    /// <summary>
    /// This is only replaced when a non-null set is passed or the mission names its own set, so it
    /// can keep the previous mission's set.
    /// </summary>
    public ChallengeMissionSet

        currentSet;

    public Task

        mainTask;

    public Task

        bonusTask;

    public List<WeaponItem> survivalWeapons;

    /// <summary>
    /// Either LoadChallenge sets this to true, and ResetChallenge sets it to false.
    /// </summary>
    public bool

        IsInChallengeMode;

    /// <summary>
    /// Reset to false on each mission load, it stops the poll and CheckMainTask from reporting
    /// success twice.
    /// </summary>
    private bool

        mainTaskCheck = false;

    public bool ForceReward = false;

    private Coroutine

        mainTaskCheckCoroutine;

    #region DeltaDNASync
    /// <summary>
    /// This holds the engagement reply until the summary panel reports that it showed no reward
    /// popups.
    /// </summary>
    private DeltaEngageParams _engageParameters;
    private bool _summaryPopupsDisplayed;
    private List<string> _missionsLostInThisSessionWithRequiredWeapon;
    private List<string> _missionsLostInThisSessionWithoutRequiredWeapon;
    private List<string> _missionsLostWithoutBoost;
    private const int _SHOW_SUGGESTION_POPUP_COUNT = 2;
    #endregion
    /// <summary>
    /// This is the scene that was active when MissionFinished ran; the engagement callbacks compare
    /// against it so a late reply after a scene change is dropped.
    /// </summary>
    private string currentSceneName;

    /// <summary>
    /// Enabling or disabling drops any pending engagement reply and the no-popups listener.
    /// </summary>
    public void OnDisable() { ResetEngageSynchro(); }

    public void OnEnable() { ResetEngageSynchro(); }

    private void ResetEngageSynchro()
    {
        Evt.Unregister("PanelLevelSummary.NO_REWARD_POPUPS", OnNoSummaryPopups);
        _engageParameters = null;
        _summaryPopupsDisplayed = false;
    }

    /// <summary>
    /// The object persists across scenes, hooks scene loads, and starts with the first preset's
    /// balances so they are not null before any load; IsInChallengeMode stays false.
    /// </summary>
    public override void Init()

    {
        DontDestroyOnLoad(gameObject);

        SceneManager.sceneLoaded += LevelLoadedCallback;

        balanceEnemy = challengeBalance1;
        balanceThrower = challengeBalanceThrower1;
        balanceGlobal = challengeBalanceGlobal1;
        forceGrenadeOrBazooka = true;
    }

    public void LoadChallenge(int challengeNumber)

    {
        ResetChallenge();

        // Any index other than 0 or 1 leaves the balances and task null after the reset, and no
        // finish handler is registered, yet the challenge mode still turns on.
        switch (challengeNumber)

        {
            case 0:

                balanceEnemy = challengeBalance1;

                balanceThrower = challengeBalanceThrower1;

                balanceGlobal = challengeBalanceGlobal1;

                currentTask = challengeTask1;

                break;

            case 1:

                balanceEnemy = challengeBalance2;

                balanceThrower = challengeBalanceThrower2;

                balanceGlobal = challengeBalanceGlobal2;

                currentTask = challengeTask2;

                forceGrenadeOrBazooka = true;

                break;
        }
        if (currentTask != null)
        {
            // Unregistering first keeps a single handler when a challenge is loaded repeatedly.
            Evt.Unregister("ChallengeTaskFinished", ChallengeTaskFinished);
            Evt.Register("ChallengeTaskFinished", ChallengeTaskFinished);

            currentTask.OnEnter();
        }

        IsInChallengeMode = true;
    }

    public void LoadChallenge(ChallengeMission mission, ChallengeMissionSet set)

    {
        ResetChallenge();

        balanceEnemy = mission.EnemiesBalance;

        balanceThrower = mission.ThrowersBalance;

        balanceGlobal = mission.globalBalance;

        currentTask = null;
        forceGrenadeOrBazooka = false;

        Enemy.ResetBossHp();

        // Example: passing set A for a mission whose missionSet is B ends with B; a mission with
        // no missionSet keeps A, or keeps the old set if A is null.
        currentMission = mission;
        if (set != null)
        {
            currentSet = set;
        }

        if (mission.missionSet != null && mission.missionSet != set)
        {
            currentSet = mission.missionSet;
        }

        IsInChallengeMode = true;

        mainTask = mission.MainTask;
        if (mainTask != null)
        {
            // Resetting to zero before OnEnter keeps progress from an earlier attempt from
            // carrying over.
            mainTask.Reset(0);
            mainTask.OnEnter();
        }

        mainTaskCheck = false;

        // Both events run the same check as the poll, so a finish-immediately task can end the
        // mission without waiting for the next poll.
        Evt.Register("ChallengeTaskFinished", CheckMainTask);

        Evt.Unregister("endBulletAnimation", CheckMainTask);
        Evt.Register("endBulletAnimation", CheckMainTask);

        StartChecking();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing keeps later scene loads from calling a destroyed instance.
        SceneManager.sceneLoaded -= LevelLoadedCallback;
    }

    void StartChecking()
    {
        // The handle is kept so ResetChallenge and MissionFinished can stop the polling.
        mainTaskCheckCoroutine = StartCoroutine(CheckTaskDelay());
    }

    /// <summary>
    /// Each pass checks once, waits 0.1 s, then starts a new coroutine through StartChecking, which
    /// replaces the stored handle so stopping always targets the newest pass.
    /// </summary>
    IEnumerator CheckTaskDelay()
    {
        if (CameraAnimations.anyIsPlaying == false && mainTaskCheck == false && mainTask != null && mainTask.IsDone() && mainTask.finishImmediately)
        {
            mainTaskCheck = true;
            PlayerManager.instance.PlayerFinishedChallenge();
        }

        yield return new WaitForSeconds(0.1f);

        StartChecking();
    }

    public void CheckMainTask()
    {
        if (!CameraAnimations.anyIsPlaying && mainTaskCheck == false && mainTask != null && mainTask.IsDone() && mainTask.finishImmediately == true)
        {
            mainTaskCheck = true;

            //current passes. Yippiee
            PlayerManager.instance.PlayerFinishedChallenge();
        }
    }

    /// <summary>
    /// Setting the flag first stops the poll and CheckMainTask from reporting again; the delay is
    /// passed through to PlayerManager.
    /// </summary>
    public void ForceMissionSuccess(float delay = 0f)
    {
        //current passes. Yippiee
        mainTaskCheck = true;

        PlayerManager.instance.PlayerFinishedChallenge(delay);
    }

    /// <summary>
    /// A missing main task is logged and counts as a failure.
    /// </summary>
    public bool HasMissionFailed()
    {
        if (mainTask != null)
        {
            return !mainTask.IsDone();
        }
        else
        {
            DDebug.LogError("No main task specified!");
            return true;
        }
    }

    public void MissionFinished()
    {
        if (currentTask)
        {
            currentTask.OnExit();
        }


        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot50);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot100);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.headshot500);

        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill50);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill100);
        AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.kill500);

        // Shooting range missions skip the star check; survival and weapon trial missions record
        // their time and increase the lifetime counter for their type.
        if (currentMission.missionType != ChallengeMission.Type.shootingRange)
        {
            if (currentMission.IsSurvivalOrWeaponTrial)
            {
                currentMission.CheckStarsForSurvival(); //gets the survival time, then adds it if it's a new record
                if (currentMission.missionType == ChallengeMission.Type.survival) UserPreferences.LifeTimeSurvivals++;
                else UserPreferences.LifeTimeWeaponTrials++;

            }
            else currentMission.CheckStarsForMission();
        }

        // For weapon trial and pvp sniper missions, special offers from the engagement reply are
        // not shown.
        bool dontShowDeltaSpecialOffer = (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial || ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper);

        float wonamount = 0;


        // No main task means it won't be possible to lose
        if (mainTask != null)
        {
            // Example: a main reward of 100 and a kill reward of 20 on a regular mission gives
            // 120, a survival mission gives 100, and a survival mission with no main task gives 0.
            wonamount += currentMission.GetMainReward();

            ForceReward = false;

            mainTask.OnExit();
        }

        // Add reward if not in limited section
        if (!currentMission.IsSurvivalOrWeaponTrial)
        {
            wonamount += currentMission.GetKillReward();
        }


        UserPreferences.SoftCurrency += wonamount;

        var lastPerformanceData = FPSCounter.GetLastLifetimePerformanceData();
        Evt<ChallengeMission, float, float, float, float>.Dispatch("GameAnalytics.MissionCompleted", currentMission, wonamount, lastPerformanceData.fps, lastPerformanceData.frameTime.min, lastPerformanceData.frameTime.max);
        Evt<string>.Dispatch("GameAnalytics.PlayerStats", "missionSuccess");

        //showing player reaction to Delta Special Offers if any
        currentSceneName = SceneManager.GetActiveScene().name;
        // Clearing first discards any reply left from an earlier mission before listening for this
        // summary.
        ResetEngageSynchro();
        Evt.Register("PanelLevelSummary.NO_REWARD_POPUPS", OnNoSummaryPopups);

        var missionCompletedEngage = new DeltaDNA.Engagement("missionCompletedDP");
        GameAnalytics.instance.SetMissionParams(missionCompletedEngage);
        GameAnalytics.instance.RequestEngagement(missionCompletedEngage,
            (engageParams, response) =>
            {
                // A reply that arrives after a scene change is dropped; otherwise it is stored,
                // and processed now only if the summary has already reported no popups.
                if (!SceneHelpers.IsCurrentScene(currentSceneName)) return;
                _engageParameters = engageParams;
                if (_summaryPopupsDisplayed) ProcessEngageResponse(dontShowDeltaSpecialOffer);
            },
            (exception) =>
            {
                // If the request fails, an interstitial ad is tried instead.
                if (SceneHelpers.IsCurrentScene(currentSceneName)) TryToShowInterstitialAd();
            });
        // Checks for the main task stop here because the mission is over.
        Evt.Unregister("ChallengeTaskFinished", CheckMainTask);
        if (mainTaskCheckCoroutine != null)
        {
            StopCoroutine(mainTaskCheckCoroutine);
            mainTaskCheckCoroutine = null;
        }
    }

    private void OnNoSummaryPopups()
    {
        // Only weapon trials enable this; trialSnoutBought stays true unless some survival weapon
        // is unbought, and an empty list keeps it true.
        var adEnabled = (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.weaponTrial);
        var trialSnoutBought = true;
        if (adEnabled)
        {
            for (int i = 0; i < survivalWeapons.Count; i++)
            {
                if (!PersistentDataAccessors.ItemIsBought(survivalWeapons[i])) trialSnoutBought = false;
            }
        }
        Evt.Unregister("PanelLevelSummary.NO_REWARD_POPUPS", OnNoSummaryPopups);
        _summaryPopupsDisplayed = true;

        // adEnabled is passed as the suppress flag, so a weapon trial skips the engagement special
        // offer and may show the trial-weapon offer below instead.
        if (_engageParameters != null) ProcessEngageResponse(adEnabled);

        if (adEnabled && !trialSnoutBought && TutorialManager.TutorialPassed())
        {
            PopupLoader.PopupDelegate<SpecialOfferPopup> popupDelegate = (specialOffers) =>
            {
                specialOffers.Show(EquipmentManager.TrialWeapon, UserPreferences.WeaponTrialPromoPercentage, Localization.Get("promotionSpecialPromo"), UserPreferences.WeaponTrialPromoDuration, EquipmentManager.TrialWeaponSkin);
            };
            PopupLoader.Instance.GetPopup<SpecialOfferPopup>(popupDelegate);
        }
    }

    /// <summary>
    /// A special offer action is skipped when suppressed; any other action goes to GameAnalytics
    /// with the ad as its follow-up, and the state is cleared afterwards so a reply is processed
    /// once.
    /// </summary>
    private void ProcessEngageResponse(bool dontShowSpecialOffers = false)
    {
        if (_engageParameters != null)
        {
            if (_engageParameters.engageAction == "SPECIAL_OFFER")
            {
                if (!dontShowSpecialOffers) GameAnalytics.instance.ProcessEngageResponse(_engageParameters, TryToShowInterstitialAd);
            }
            else GameAnalytics.instance.ProcessEngageResponse(_engageParameters, TryToShowInterstitialAd);
        }

        ResetEngageSynchro();
    }

	private  void TryToShowInterstitialAd()
	{
        // No ad is shown before the tutorial is passed or while a scene is loading.
        if (!TutorialManager.TutorialPassed()) return;
        if (SceneLoader.IsAnySceneLoading()) return;

        PopupLoader.PopupDelegate<AdvertPopup> popupDelegate = (advert) =>
        {
            advert.Show(Adverts.Type.interstitial, "ca-app-pub-0000000000000000/0000000000");
        };
        PopupLoader.Instance.GetPopup<AdvertPopup>(popupDelegate);
    }

	//bullet animation end
	public void ChallengeTaskFinished()
	{
		//not a mission to lose goddamit, on exit the task because no need for it anymore
		if (currentTask)
		{
			// Only the index-based LoadChallenge registers this handler; it reports success
			// without checking mainTaskCheck.
			currentTask.OnExit();
		}
		//current passes. Yippiee
		if (PlayerManager.exists) PlayerManager.instance.PlayerFinishedChallenge();
	}

	public void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		// The scene name is compared case-insensitively; any other scene sets the boost price to 2
		// and clears its cooldown.
		if (scene.name.ToLower() == "MainMenu".ToLower())
		{
			//reset the challenge the player is into
			ResetChallenge();
		}
        else
        {
            PowerupButton.boostUsePrice = 2;
            PowerupButton.boostCooldownLeft = 0f;
        }
        // Every scene load clears the enemy command queue and the bullet animation flag.
        EnemyCommandQueueUp.ResetQueue();

        UberEpicBullet.isAnimating = false;
	}

	// Reset the challenge
	public void ResetChallenge()

    {
        balanceEnemy = null;

        balanceThrower = null;

        balanceGlobal = null;

        forceGrenadeOrBazooka = false;
        forceGrenade = false;
        forceBazooka = false;

        Enemy.ResetBossHp();

        // The null checks make a repeated reset skip OnExit for tasks that are already cleared.
        if (currentTask != null)
        {
            currentTask.OnExit();
            currentTask = null;
        }

        if (mainTask != null)
        {
            mainTask.OnExit();
            mainTask = null;
        }

        if (bonusTask != null)
        {
            bonusTask.OnExit();
            bonusTask = null;
        }


        if (mainTaskCheckCoroutine != null)
        {
            StopCoroutine(mainTaskCheckCoroutine);
            mainTaskCheckCoroutine = null;
        }


        IsInChallengeMode = false;
    }
}
