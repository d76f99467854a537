/*
 * Keeps one persistent loader object that hides scene switches behind a fading UI panel and two
 * cameras. LoadScene and LoadMainMenu activate the object and start LoadSceneCoroutine, which sets
 * a static busy flag, loads an advisor texture and fades the panel in. It then waits for the asset
 * bundle manifest and either synchronizes profile data first (main menu, outside the editor) or
 * goes straight to ContinueLoadSceneCoroutine. That coroutine loads the scene from a bundle or by
 * name, then either loads SharedScene additively and leaves the panel up until Hide is called, or
 * fades the panel out itself. The sceneLoaded callback clears the busy flag, and OnSceneChanged
 * clears static gameplay references on scene switches.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Galnovia.dataSynchro;
using static GameAnalytics;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// SceneLoader - singleton object which is always present in game instead of exit game scene.
/// It has panel UI, which is displayed during scene load to hide all scene load artifacts (faster first frame rendering, scene finalization,...).
/// It also has two cameras (clear, and one for UI), which are used durign loading, because loading one gameplay scene may cause clear color artifacts on screen.
/// This loaded loads additional shared scene, which contains gameplay specific objects, prefabs,.... 
/// </summary>
public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// Passed to PersistentDataSynchro.SynchronizeData as its timeout when the main menu is loaded
    /// with synchronization.
    /// </summary>
    private const float PROFILE_SYNCHRONIZATION_TIMEOUT = 7;
    /// <summary>
    /// Dispatched with the scene name for every scene Unity reports as loaded, including the
    /// additive SharedScene.
    /// </summary>
    public static string sceneLoadedEvent = "SceneLoader.LevelWasLoaded";

    /// <summary>
    /// Set by the first Awake; any later copy finds it taken and destroys itself.
    /// </summary>
    public static SceneLoader Instance;
    
    /// <summary>
    /// When set, the loader stays active at startup and fades its panel out once, covering the
    /// first scene.
    /// </summary>
    public bool StartWithFadeOut;

    public Advisor advisor;

    public Camera cameraMain;
    public Camera cameraClear;

    /// <summary>
    /// Kept in fields because the load may resume from the synchronization callback, which cannot
    /// carry these values as arguments.
    /// </summary>
    private string _sceneNameToLoad;
    private bool _loadSharedObjects;
    UIPanel panel;

    /// <summary>
    /// Alpha change per frame, so a full fade takes about five frames.
    /// </summary>
    private float fadeSpeed = .2f;

    /// <summary>
    /// True while the main menu is the target; HidePanel then skips the mission's minimum loading
    /// time.
    /// </summary>
    public static bool IsLoadingMenu { get; private set; }

    private void Awake()
    {
        Adunion4Unity.Instance.CloseBanner();
        // Subscribed before the duplicate check, so a duplicate also subscribes; its OnDestroy
        // removes both handlers again.
        SceneManager.activeSceneChanged += OnSceneChanged;
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("Destroying scene loader instance");
            Destroy(gameObject);
      
        }
        else
        {
            SceneManager.sceneLoaded += LevelLoadedCallback;
            Instance = this;
            DontDestroyOnLoad(gameObject);
            DontDestroyOnLoad(this);

            panel = GetComponent<UIPanel>();
            // The loader starts inactive and is only switched on for a load; HidePanel switches it
            // off again at the end. With StartWithFadeOut it stays on for that first HidePanel.
            if (!StartWithFadeOut)
            {
                gameObject.SetActive(false);
            }

            if (StartWithFadeOut)
            {
                StartCoroutine(HidePanel());
            }
        }
    }
    
    IEnumerator SharedObjectLoad()
    {
        yield return SceneManager.LoadSceneAsync("SharedScene", LoadSceneMode.Additive); 
    }
    
    private void OnDisable()
    {
        // Resetting alpha here makes the next ShowPanel always fade in from fully transparent.
        panel.alpha = 0;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        SceneManager.sceneLoaded -= LevelLoadedCallback;
        SceneManager.activeSceneChanged -= OnSceneChanged;
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    #region Scene loading

    public void LoadScene(string sceneName)
    {
        Debug.Log("+++ SceneLoader.LoadScene : " + sceneName);
        // Requests made while a load is running are ignored.
        if (!isSceneAlreadyLoading)
        {
            // The object must be active before StartCoroutine, because Unity cannot run coroutines
            // on an inactive object.
            gameObject.SetActive(true);
            IsLoadingMenu = false;
            StartCoroutine(LoadSceneCoroutine(sceneName, true));
            // Only gameplay loads record LastLoadedScene; main menu loads leave it unchanged.
            LastLoadedScene = sceneName;
        }
    }

    public void LoadPvpSceneAndLobby()
    {
        // Loads directly, without the panel, the busy flag or the coroutine chain.
        SceneManager.LoadScene("PvPLobby");
    }

    public void LoadMainMenu(string view = "overview", bool synchronizeData = true)
    {
        if (!isSceneAlreadyLoading)
        {
            gameObject.SetActive(true);
            UIMap.defaultView = view;
            IsLoadingMenu = true;
            // Shared objects are not loaded, so ContinueLoadSceneCoroutine fades the panel out
            // itself.
            StartCoroutine(LoadSceneCoroutine("MainMenu", false, synchronizeData));
            PopupLoader.Instance.UnloadPopup<GamePausedPopup>();
            UnityHelpers.ActionManager.instance.RemoveAllActions();
        }
    }

    public static void Hide()
    {
        // Does nothing while a load is still flagged as running or when the loader is already
        // hidden.
        if (Instance == null || !Instance.gameObject.activeInHierarchy || isSceneAlreadyLoading)
        {
            return;
        }
        Instance.StartCoroutine(Instance.HidePanel());
    }

    public static bool IsAnySceneLoading()
    {
        return isSceneAlreadyLoading;
    }

    private void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
    {
        DDebug.Log("--- Level loaded: " + scene + " mode: " + mode, LogTags.defaultTag);
        // Cleared on Unity's callback rather than at the end of the coroutine, so the flag drops
        // as soon as the main scene arrives, before any SharedScene load finishes.
        isSceneAlreadyLoading = false;

        Evt<string>.Dispatch(sceneLoadedEvent, scene.name);
    }
    
    private static string sceneToBeLoaded;

    public static string LastLoadedScene;

    private void OnSceneChanged(Scene sceneBefore, Scene sceneAfter)
    {
        // Clean up any UI which have Singletons, or weird behaviour when first changing Unity Scene
        if (sceneAfter.name.ToLower() == "mainmenu")
        {
            UnityHelpers.ActionManager.instance.RemoveAllActions();
            CustomEnemyTargets.targets.Clear();
            EnemyHitHelpers.coinPrefab = null;
            EnemyHitHelpers.bloodDecals = null;
            EnemyHitHelpers.playerCamera = null;
            EnemyHitHelpers.playerWeapon = null;
            Spawn.CleanupStaticReferences();
            ObjectExplosion.enemiesNode = null;
        }
        else
        {
            // No texture clearing when the previous scene has no name or when either side is
            // PvPLobby; every other switch into a non-menu scene clears the gear icon cache.
            if (sceneBefore.name == null)
            {
                return;
            }
            if (sceneAfter.name.ToLower() == "pvplobby" || sceneBefore.name.ToLower() == "pvplobby")
            {
                return;
            }
            
            GearIconsStore.ClearCachedTextures();
        }
    }
    
    private static bool isSceneAlreadyLoading = false;

    /// <summary>
    /// Started at the beginning of LoadSceneCoroutine and stopped after the scene (and SharedScene)
    /// load; HidePanel subtracts its elapsed time from the mission's minimum loading time.
    /// </summary>
    private static System.Diagnostics.Stopwatch loadingTime = new System.Diagnostics.Stopwatch();

    private IEnumerator LoadSceneCoroutine(string sceneName, bool loadSharedObjects = false, bool synchronizeData = false)
    {
        Debug.Log("+++ SceneLoader.LoadSceneCoroutine : " + sceneName);
        loadingTime.Reset();
        loadingTime.Start();
        isSceneAlreadyLoading = true;

        // The argument is true only for the main menu, compared case-insensitively.
        yield return StartCoroutine(advisor.LoadTexture(sceneName.ToLower() == "MainMenu".ToLower()));

        // Loading starts only after the panel is fully opaque, so load artifacts stay hidden.
        yield return StartCoroutine(ShowPanel());

        // Wait until map manifest is loaded
        while (AssetBundles.AssetBundleManager.AssetBundleManifestObject == null)
        {
            yield return null;
        }

        _sceneNameToLoad = sceneName;
        _loadSharedObjects = loadSharedObjects;

        // On this path the load continues in OnDataSynchroResult, whatever the synchronization
        // result is.
        if (synchronizeData && !Application.isEditor)
        {
            DDebug.LogError("------------ Main menu synchronize start", LogTags.defaultTag);
            PersistentDataSynchro.instance.SynchronizeData(OnDataSynchroResult, PROFILE_SYNCHRONIZATION_TIMEOUT);
        }
        else
        {
            // Not yielded: this coroutine goes on to the ad call while the scene loads.
            StartCoroutine(ContinueLoadSceneCoroutine());
        }

        // An exact, case-sensitive match, unlike the other main menu checks.
        if (sceneName.Equals("MainMenu"))
        {
            AdVedioCallBack.Instance.ShowDelayFullScreen("10");
        }
    }

    private IEnumerator ContinueLoadSceneCoroutine()
    {
        // Gameplay scenes come from an asset bundle when the current challenge set is bundled; the
        // main menu is always loaded by name.
        if (ChallengeBalance.instance.currentSet != null && ChallengeBalance.instance.currentSet.IsBundled && _sceneNameToLoad.ToLower() != "MainMenu".ToLower())
        {
            yield return StartCoroutine(InitializeLevelAsync(_sceneNameToLoad, false));
        }
        else
        {
            
            float timestamp = Time.realtimeSinceStartup;
            AsyncOperation load = SceneManager.LoadSceneAsync(_sceneNameToLoad);
            yield return load; 
            float sceneLoadTime = Time.realtimeSinceStartup - timestamp;
            // The timing is sent as a bundle statistics event, just like the bundled path.
            Evt<BundleEvent, string>.Dispatch("GameAnalytics.Bundle", BundleEvent.STATS, "Finished loading scene " + _sceneNameToLoad.ToLower() + " in " + sceneLoadTime + " seconds");
        }

        
        if (_loadSharedObjects)
        {
            // SharedScene loads after the main scene; the panel then stays up until Hide is
            // called.
            yield return StartCoroutine(SharedObjectLoad());
        }

        // Stopped after the optional SharedScene load, so its time counts toward the minimum
        // loading time.
        loadingTime.Stop();

        if (!_loadSharedObjects)
        {
            yield return StartCoroutine(HidePanel());
        }
    }

    private void OnDataSynchroResult(PersistentDataSynchro.SynchroResult result)
    {
        DDebug.LogError("------------ Data synchronized after scene load: " + result, LogTags.defaultTag);
        // Resumes the load stored in _sceneNameToLoad and _loadSharedObjects.
        StartCoroutine(ContinueLoadSceneCoroutine());
    }

    private IEnumerator ShowPanel()
    {
        // Both cameras are enabled before the fade so the screen is covered during the switch.
        cameraMain.enabled = true;
        cameraClear.enabled = true;

        Advisor.Instance.ChangeHint();

        while (panel.alpha < 1)
        {
            panel.alpha += fadeSpeed;
            yield return new WaitForEndOfFrame();
        }

        // Clamps any overshoot or float drift from the stepped fade.
        panel.alpha = 1;
    }

    private IEnumerator HidePanel()
    {
        float adTime = 0;
        if (!IsLoadingMenu &&
            ChallengeBalance.instance.currentMission != null)
        {
            adTime = ChallengeBalance.instance.currentMission.minLoadingTime;
        }
        // Example: minLoadingTime 5 and a 3.2 s load wait 1.8 s; a 6 s load, or any main menu load
        // (adTime 0), waits the 0.1 s minimum.
        yield return new WaitForSeconds(Mathf.Max(.1f, (adTime - (float)loadingTime.Elapsed.TotalSeconds)));

        while (panel.alpha > 0)
        {
            panel.alpha -= fadeSpeed;
            yield return new WaitForEndOfFrame();
        }

        panel.alpha = 0;

        cameraMain.enabled = false;
        cameraClear.enabled = false;
        // Deactivation also triggers OnDisable, which zeroes the alpha.
        gameObject.SetActive(false);
    }

    protected IEnumerator InitializeLevelAsync(string levelName, bool isAdditive)
    {
        float timestamp = Time.realtimeSinceStartup;

        // This is simply to get the elapsed time for this phase of AssetLoading.
        AssetBundleLoadOperation op = AssetBundleManager.LoadLevelAsync(levelName.ToLower(), levelName, isAdditive, true);
        // A null operation means nothing is awaited and no timing is reported.
        if (op != null)
        {
            yield return StartCoroutine(op);

            float elapsedTime = Time.realtimeSinceStartup - timestamp;
            Evt<BundleEvent, string>.Dispatch("GameAnalytics.Bundle", BundleEvent.STATS, "Finished loading scene " + levelName.ToLower() + " in " + elapsedTime + " seconds");
            Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
        }
    }

#endregion

    }
