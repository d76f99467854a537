using System;
using System.Collections;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using DeltaDNA;
using Galnovia.dataSynchro;

/// <summary>
/// Drives the splash flow: set quality from memory, sign in, optionally resolve a save conflict,
/// fetch DDNA decision points, then load the next scene.
/// </summary>
public class SplashScreenController : MonoBehaviour
{
    [SerializeField] private SceneProgressBarPreloader _sceneProgressBarPreloader;
    [SerializeField] private LowRamPopup _lowRamPopup;
    [SerializeField] private ConfirmRejectProgressMonit _confirmRejectProgressMonit;
    [SerializeField] private ConfirmUpdateMonit _confirmUpdateMonit;

    private int _engageResponseCount;
    private DeltaEngageParams _configDPParams;
    private DeltaEngageParams _testConfigDPParams;
    private DeltaEngageParams _weaponPromoDPParams;

    private const float FIREBASE_LOGIN_TIMEOUT = 20f;    // Timeout to wait for firebase login response
    private const float VERSION_CHECK_TIMEOUT = 10f;     // Timeout to wait for checking app version
    private const float PROFILE_SYNCHRO_TIMEOUT = 20f;   // Timeout to wait for profile syncrho status
    private const float PROFILE_PULL_TIMEOUT = 15f;      // Timeout to wait for profile pull 
    private const float PROFILE_PUSH_TIMEOUT = 15f;      // Timeout to wait for profile push

    private const string GUN_APP_URL = "market://details?id=mobi.galnovia.gun3&hl=en";

    private Coroutine _firebaseLoginTimeoutCoroutine;
    private Coroutine _checkVersionTimeoutCoroutine;

    private bool _firebaseLoginTimedOut = false;
    private bool _checkingVersionTimedOut = false;

    #region MonoBehaviour methods
    public void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Loading is started by hand only after the engage responses are in, so the preloader must
        // not start itself.
        _sceneProgressBarPreloader.loadOnStart = false;
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
    }
    #endregion

    #region init methods
    private void Start()
    {
        if (!ValidateGooglePlayServcies())
            return;

        _sceneProgressBarPreloader.Initialize();

        // System and graphics memory are both in megabytes; a reported total of zero or less is
        // treated as 5120, which falls to the saved-quality branch.
        int deviceMemory = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;

        if (deviceMemory <= 0)
        {
            deviceMemory = 5120;
        }
        // Below 768 MB on a first run, the popup path returns early; sign-in then resumes from
        // onLowRamPopupClosed instead of the end of Start.
        if (deviceMemory < 768 && QualityController.QualityWasNeverSet())
        {
            if (_lowRamPopup != null)
            {
                _lowRamPopup.Show(deviceMemory, string.Empty, string.Empty);
                EvtBase<EvtDelegate>.Register("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);
                return;
            }
            else
            {
                // With no popup assigned, low quality is applied straight away and the flow goes
                // on without waiting.
                QualityController.SetQuality(QualityController.QualityLevel.LOW, true);
                Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "512_RAM_change");
            }
        }
        else if (deviceMemory <= 1024 && QualityController.QualityWasNeverSet())
        {
            QualityController.SetQuality(QualityController.QualityLevel.NORMAL, true);
            Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "1024_RAM_change");
        }
        else
        {
            QualityController.RestoreSavedQuality(true);
        }

        SignInToSocialAndFirebase();
    }

    /// <summary>
    /// Signs in the firebase and google play services
    /// </summary>
    private void SignInToSocialAndFirebase()
    {
        // Stops any earlier timeout so a repeated sign-in cannot leave two timers that would each
        // call InitializeAppData.
        KillFirebaseLoginTimeout();

        _firebaseLoginTimeoutCoroutine = StartCoroutine(SetFirebaseLoginTimeout());

        SocialManager.SignIn(null, OnSocialFirebaseSignIn, false);
    }

    /// <summary>
    /// Timeout routine in case there is no answer from firebase login
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetFirebaseLoginTimeout()
    {
        // in case the login action doesn't finish due to slow or missing connection we are going to wait for short time and initializzet the app

        yield return new WaitForSeconds(1f);
        // The wait is one second, not FIREBASE_LOGIN_TIMEOUT; after it the app goes on without
        // sign-in.
        KillFirebaseLoginTimeout();

        DDebug.LogError("Splash scene Firebase login timeout", LogTags.defaultTag);

        // A sign-in answer that arrives after this flag is set does nothing more, as loading has
        // already gone on from here.
        _firebaseLoginTimedOut = true;

        InitializeAppData();
    }

    private void KillFirebaseLoginTimeout()
    {
        if (_firebaseLoginTimeoutCoroutine != null)
            StopCoroutine(_firebaseLoginTimeoutCoroutine);
            
        _firebaseLoginTimeoutCoroutine = null;
    }

    /// <summary>
    /// signed in to Firebase (through GooglePlay services if available)
    /// </summary>
    private void OnSocialFirebaseSignIn(bool success)
    {
        KillFirebaseLoginTimeout();

        DDebug.LogError("----------- logged in to Firebase " + success + " ", LogTags.defaultTag);

        // Success within the time limit waits for the version check or its timeout; a failure
        // within it continues loading at once.
        if (success && _firebaseLoginTimedOut == false)
        {
            // start timeout as we have to check for version and only afterwards continue
            KillVersionCheckTimeout();
            _checkVersionTimeoutCoroutine = StartCoroutine(SetVersionCheckTimeout());

            StartCoroutine(CheckForApplicationUpdate());

            return; // we don't want to continue yet in the loading proccess
        }

        // If the timeout already fired, InitializeAppData has run already, so nothing more is done.
        if (_firebaseLoginTimedOut)
            return;

        InitializeAppData();
    }

    /// <summary>
    /// Timeout routine in case there is no answer from the version check
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetVersionCheckTimeout()
    {
        yield return new WaitForSeconds(VERSION_CHECK_TIMEOUT);
        KillVersionCheckTimeout();

        DDebug.LogError("Splash scene checking app version timeout", LogTags.defaultTag);

        _checkingVersionTimedOut = true;

        // As CheckForApplicationUpdate ends without calling anything, this timeout is what moves
        // loading on after ten seconds.
        InitializeAppData();
    }

    private void KillVersionCheckTimeout()
    {
        if (_checkVersionTimeoutCoroutine != null)
            StopCoroutine(_checkVersionTimeoutCoroutine);
            
        _checkVersionTimeoutCoroutine = null;
    }

    /// <summary>
    /// Check for potential application update
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckForApplicationUpdate()
    {
        yield break;
    }

    /// <summary>
    /// Check whether google play is available on the device
    /// </summary>
    /// <returns></returns>
    private bool ValidateGooglePlayServcies()
    {
        Debug.Log("+++ ValidateGooglePlayServcies");
        return true;
    }


    /// <summary>
    /// Calls the synchronization services to check wether there is a conflict in saved data
    /// </summary>
    private void SynchronizeUserProfileWithServer()
    {
        PersistentDataSynchro.instance.SynchronizeData(OnSynchronizeDataResult, PROFILE_SYNCHRO_TIMEOUT);
    }


    #region Firebase synchro methods
    private void OpenAppGunUrl(GameObject go)
    {
    }

    /// <summary>
    /// Evaluates the result of profile syncrhonization
    /// </summary>
    /// <param name="result"></param>
    private void OnSynchronizeDataResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("---- SplashSceneSynchroDataResult: " + result, LogTags.defaultTag);

        // Only the two conflict results ask the player; any other result, failures included, goes
        // on with local data.
        if (result == PersistentDataSynchro.SynchroResult.conflictExternalAndLocalDataChanged || result == PersistentDataSynchro.SynchroResult.conflictCantTellWhenLocalWasChanged)
        {
            // Cancel keeps the local profile and pushes it; confirm takes the server profile.
            _confirmRejectProgressMonit.onCancelClick = OnPushLocalProfileToServerButtonClick;
            _confirmRejectProgressMonit.onConfirmClick = OnPullProfileFromServerButtonClick;

            string devName = FirebaseSynchroBridge.Instance.GetDeviceName();
            DateTime lastDate = GetTimeStamp.UnixTimeStampToDateTime(PersistentDataSynchro.instance.GetLastExternalDataTimestamp());

            // Get current world missions progress in the same manner as on the progresstab
            var missionSets = PersistentAssets.instance.allWorldsMissions.missionSets;
            // Four entries are read, so missionSets must hold at least four worlds; progress is
            // shown as a percentage, e.g. 0.456 becomes 46.
            int[] currentProgress = new int[4];
            for (int i = 0; i < currentProgress.Length; i++)
            {
                currentProgress[i] = Mathf.RoundToInt(missionSets[i].GetWorldProgress() * 100f);
            }

            // Get remote missions progress
            int[] remoteProgress = FirebaseSynchroBridge.Instance.GetWorldProgress();
            _confirmRejectProgressMonit.SetAdditional(devName, lastDate.ToString(), currentProgress, remoteProgress);
            _confirmRejectProgressMonit.Show(Localization.Get("conflictmaintitle", true), Localization.Get("conflictDescription", true), false);
        }
        else
        {
            InitializeAppData();
        }
    }

    private void OnPullProfileFromServerButtonClick(GameObject obj)
    {
        // The last external timestamp is passed so the pull matches the version the player saw in
        // the conflict dialog.
        PersistentDataSynchro.instance.PullAppDataFromExternalDataStore(OnProfilePullResult, PROFILE_PULL_TIMEOUT, PersistentDataSynchro.instance.GetLastExternalDataTimestamp());
    }

    private void OnProfilePullResult(PersistentDataSynchro.SynchroResult result)
    {
        // if was successful it was applied already and values will be loaded through initialization below,
        // if pull wasn't executed properly we just want to take the local data for the moment.. user will
        // be presented with an error popup on the main screen
        
        InitializeAppData();
    }

    private void OnPushLocalProfileToServerButtonClick(GameObject obj)
    {
        PersistentDataSynchro.instance.PushAppDataToExternalDataStore(OnProfilePushResult, PROFILE_PUSH_TIMEOUT);
    }

    private void OnProfilePushResult(PersistentDataSynchro.SynchroResult result)
    {
        // if there is a problem we want to continue to saving phase and inform user afterwards

        InitializeAppData();
    }
    #endregion


    /// <summary>
    /// loads application data synchronously
    /// </summary>
    private void InitializeAppData()
    {
        // if no remote connection was established and user has already played the game, this would mean that the prefs would be deleted
        // this ensures it hasn't
        if (PrefsUpdater.Instance != null)
            PrefsUpdater.Instance.RunUpdate();

        if (DailyTaskManager.Instance != null)
            DailyTaskManager.Instance.Initialize();
        
        /// reset the timer if this is the first session analytic
        WeaponTrialMissionTimer.ResetTimerFirstTime();        
        // Saving prefs and trackable data is allowed only from here on, after any pull or push has
        // settled.
        DailyChallengeController.CanSavePrefs = true;

        SocialManager.RestorreAchievements();
        SocialManager.CanSaveTrackableData = true;

        ProcessDDNAEngagements();
    }

    /// <summary>
    /// Starts processing DDNA engagement requests
    /// </summary>
    private void ProcessDDNAEngagements()
    {
        // Check if DDNA were initialized
        if (GameAnalytics.IsAvailable() && GameAnalytics.instance)
        {
            // Clear responses before requests
            _engageResponseCount = 0;
            // _weaponPromoDPParams is not cleared here, so a value left from an earlier run would
            // still be processed.
            _configDPParams = _testConfigDPParams = null;

            // Send requests and wait for the responses
            GameAnalytics.instance.RequestEngagement(new Engagement("configDP"), OnConfigEngagementComplete, DDNAEngageException);
            GameAnalytics.instance.RequestEngagement(new Engagement("testConfigDP"), OnTestConfigEngagementComplete, DDNAEngageException);
            GameAnalytics.instance.RequestEngagement(new Engagement("weaponPromoDP"), OnWeaponPromoEngagementComplete, DDNAEngageException);
        }
        else
        {
            DDebug.LogError("DDNA cannot reach config decision points as its not initialized yet", LogTags.defaultTag);
            // Sets the count above three so the single call below passes the check and loads the
            // scene without responses.
            _engageResponseCount = 1000;
            TryProcessEngageResponses();
        }
    }

    private void DDNAEngageException(Exception e)
    {
        // A failed request still counts toward the three, so one error cannot stall loading; its
        // params stay null and are skipped.
        TryProcessEngageResponses();
    }

    private void OnWeaponPromoEngagementComplete(DeltaEngageParams engageParams, Engagement engagement)
    {
        _weaponPromoDPParams = engageParams;
        TryProcessEngageResponses();
    }

    /// <summary>
    /// On test config engagement delta response handler
    /// </summary>
    /// <param name="engageParams"></param>
    private void OnTestConfigEngagementComplete(DeltaEngageParams engageParams, Engagement engagement)
    {
        _testConfigDPParams = engageParams;
        TryProcessEngageResponses();
    }

    /// <summary>
    /// On config rngegement delta response handler
    /// </summary>
    /// <param name="engageParams"></param>
    private void OnConfigEngagementComplete(DeltaEngageParams engageParams, Engagement engagement)
    {
        _configDPParams = engageParams;
        TryProcessEngageResponses();
    }

    /// <summary>
    /// Promts delta to process engagement responses
    /// </summary>
    private void TryProcessEngageResponses()
    {
        // The count rises once per response or error; at three or more, and again on every later
        // call, the scene load starts.
        _engageResponseCount++;

        // Check if all responses are ready
        if (_engageResponseCount >= 3)
        {
            // Make DDNA process engage responses
            if (_configDPParams != null)
                GameAnalytics.instance.ProcessEngageResponse(_configDPParams);
            if (_testConfigDPParams != null)
                GameAnalytics.instance.ProcessEngageResponse(_testConfigDPParams);
            if (_weaponPromoDPParams != null)
                GameAnalytics.instance.ProcessEngageResponse(_weaponPromoDPParams);

            // Load next scene
            _sceneProgressBarPreloader.Initialize();
            _sceneProgressBarPreloader.StartLoading();
        }
    }

    #endregion

    #region on events methods
    private void onLowRamPopupClosed()
    {
        // Unregistered first so a second close event cannot start another sign-in.
        EvtBase<EvtDelegate>.Unregister("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);    
        Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameQuality", "512_RAM_change");
        QualityController.SetQuality(QualityController.QualityLevel.LOW, true);

        SignInToSocialAndFirebase();
    }

    private void onSceneLoadingComplete()
    {
        RemoveListeners();

        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "MainMenuActivated");
    }

    private void onSceneLoadingStart()
    {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "startLevelLoadingSecondHalf");
    }

    /// <summary>
    /// removes event listeners
    /// </summary>
    private void RemoveListeners()
    {
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
        EvtBase<EvtDelegate>.Unregister("LowRamPopup.POPUP_CLOSED", onLowRamPopupClosed);
    }
    #endregion


    #region derived from MonoBehaviour
    public void OnDestroy()
    {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "leavingSplashScene");
        // Listeners are removed here as well, for when the object is destroyed before loading
        // completes.
        RemoveListeners();
    }
    #endregion
}
