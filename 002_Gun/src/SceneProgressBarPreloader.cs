/*
 * Drives a loading screen's progress bar while a scene loads. StartLoading, called directly or
 * through Initialize when loadOnStart is set, runs LoadLevelAsyncCoroutine once. That coroutine
 * waits for the bundle download manager and then does one of two things: it loads sceneName
 * itself, or, for an unfinished tutorial on MainMenu, it lets the TutorialManager start and report
 * the load. UpdateProgress maps the operation's progress into the configured bar range.
 * DisplayLoadingProgress stops it and dispatches LOADING_COMPLETE when the operation finishes.
 */
using System.Collections;
using AssetBundles;
using static GameAnalytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class SceneProgressBarPreloader : MonoBehaviour
{
    /// <summary>
    /// String keys dispatched through Evt at the start and end of loading.
    /// </summary>
    public struct Event
    {
        public const string START_LOADING = "SceneProgressBarPreloader.START_LOADING";
        public const string LOADING_COMPLETE = "SceneProgressBarPreloader.LOADING_COMPLETE";
    }

    [SerializeField] private UILabel version;
    [SerializeField] public UIProgressBar progressBar;
    [SerializeField] private string sceneName;

    [SerializeField] [Tooltip("progress bar is going to start from this value")]
    private float progressBarFromValue;

    [SerializeField] [Tooltip("progress bar is going to stop at this value when scene is loaded")]
    private float progressBarToValue = 1;

    [Tooltip("should I start loading right on Start()?")]
    public bool loadOnStart;

    private float _progressPercent;
    private bool _loadingStarted;
    private AsyncOperation _loadLevelOperation;
    private AssetBundleLoadOperation _bundleLoadLevelOperation;
    private Coroutine _updateProgressCor;
    private Coroutine _loadLevelAsyncCor;
    /// <summary>
    /// Highest bar value shown so far, used to keep the bar from moving backwards.
    /// </summary>
    private float _tempProgressBarValue;

    public void Start()
    {
        version.text = "V. " + CurrentBundleVersion.version;
    }

    public void Initialize()
    {
        if (!_loadingStarted)
        {
            // The bar is reset to its start value only before loading begins, so a later
            // Initialize call does not rewind a running bar.
            progressBar.value = progressBarFromValue;
        }

        if (loadOnStart)
        {
            StartLoading();
        }
    }

    public void StartLoading()
    {
        if (_loadingStarted)
        {
            return;
        }

        // An empty or inverted range falls back to the full 0–1 bar.
        if (progressBarToValue <= progressBarFromValue)
        {
            progressBarFromValue = 0;
            progressBarToValue = 1;
        }

        // Width of the bar range: for from 0.2 and to 0.9 this is 0.7, so 50% loaded shows 0.2 +
        // 0.5 × 0.7 = 0.55.
        _progressPercent = (progressBarToValue - progressBarFromValue);
        _loadingStarted = true;

        Evt.Dispatch(Event.START_LOADING);
        _loadLevelAsyncCor = StartCoroutine(LoadLevelAsyncCoroutine());
    }

    private IEnumerator LoadLevelAsyncCoroutine()
    {
        yield return new WaitUntil(() => { return BundleDownloadManager.Initialized == true; });
        // An unfinished tutorial on the MainMenu scene hands scene loading to the TutorialManager
        // instead of loading sceneName here.
        if (!TutorialManager.TutorialPassed() && sceneName == "MainMenu")
        {
            MonoSingleton<TutorialManager>.instance.Initialize();
            var st = MonoSingleton<TutorialManager>.instance.GetCurrStateStartScene();
            if (st == TutorialManager.MainMenu)
            {
                yield return StartCoroutine(PreloadPopupAssetBundle());

                // When the tutorial dispatches this event with a load operation,
                // OnLevelLoadingAsync unregisters and shows that operation's progress.
                EvtBase<EvtDelegate<AsyncOperation>>.Register("TutorialManager.LEVEL_LOADING_ASYNC", OnLevelLoadingAsync);
                MonoSingleton<TutorialManager>.instance.LaunchTutorial();
            }
            else
            {
                // No scene operation is tracked in this branch, so the bar is filled by 0.1 per
                // frame, ten frames from 0 to 1, before the tutorial starts.
                while (progressBar.value < 1)
                {
                    progressBar.value += 0.1f;
                    yield return new WaitForEndOfFrame();
                }

                MonoSingleton<TutorialManager>.instance.LaunchTutorial();
                Evt.Dispatch(Event.LOADING_COMPLETE);
            }
        }
        else
        {
            yield return StartCoroutine(PreloadPopupAssetBundle());
            StartCoroutine(DisplayLoadingProgress(SceneManager.LoadSceneAsync(sceneName)));
        }
    }

    private IEnumerator PreloadPopupAssetBundle()
    {
        AssetBundleManager.PreLoadAssetBundle("popup-bundle");

        // Progress is only polled after half a second, then loading waits until CheckProgress
        // returns −1.
        yield return new WaitForSeconds(.5f);

        yield return new WaitUntil(() => { return AssetBundleManager.CheckProgress() == -1; });
    }

    private void OnLevelLoadingAsync(AsyncOperation loadLevelOperation)
    {
        EvtBase<EvtDelegate<AsyncOperation>>.Unregister("TutorialManager.LEVEL_LOADING_ASYNC", OnLevelLoadingAsync);

        _updateProgressCor = StartCoroutine(UpdateProgress());
        StartCoroutine(DisplayLoadingProgress(loadLevelOperation));
    }

    private IEnumerator DisplayLoadingProgress(AsyncOperation loadLevelOperation)
    {
        // UpdateProgress waits until _loadLevelOperation is set just below, then follows it.
        _updateProgressCor = StartCoroutine(UpdateProgress());

        _loadLevelOperation = loadLevelOperation;
        yield return _loadLevelOperation;

        if (_updateProgressCor != null)
        {
            StopCoroutine(_updateProgressCor);
        }
        Evt.Dispatch(Event.LOADING_COMPLETE);
    }

    private IEnumerator UpdateProgress()
    {
        while (_loadLevelOperation == null)
        {
            yield return null;
        }

        // Progress never exceeds 1, so this loop runs until DisplayLoadingProgress or OnDestroy
        // stops the coroutine.
        while ((_loadLevelOperation.progress <= 1))
        {
            progressBar.value = progressBarFromValue + _loadLevelOperation.progress * _progressPercent;

            // Only rises are kept: a lower computed value is replaced by the highest one shown.
            if (_tempProgressBarValue <= progressBar.value)
            {
                _tempProgressBarValue = progressBar.value;
            }
            else
            {
                progressBar.value = _tempProgressBarValue;
            }


            yield return null;
        }
    }

    public void OnDestroy()
    {
        if (_loadLevelAsyncCor != null)
        {
            StopCoroutine(_loadLevelAsyncCor);
        }

        if (_updateProgressCor != null)
        {
            StopCoroutine(_updateProgressCor);
        }
    }

    /// <summary>
    /// Loads a scene from an asset bundle named after the lower-cased scene name, then reports the
    /// time taken in seconds through the analytics event and the log.
    /// </summary>
    protected IEnumerator InitializeLevelAsync(string levelName, bool isAdditive)
    {
        var realtimeSinceStartup = Time.realtimeSinceStartup;
        // This is simply to get the elapsed time for this phase of AssetLoading.
        _bundleLoadLevelOperation = AssetBundleManager.LoadLevelAsync(levelName.ToLower(), levelName, isAdditive);
        if (_bundleLoadLevelOperation != null)
            yield return StartCoroutine(_bundleLoadLevelOperation);

        var elapsedTime = Time.realtimeSinceStartup - realtimeSinceStartup;
        Evt<BundleEvent, string>.Dispatch("GameAnalytics.Bundle", BundleEvent.STATS, "Finished loading scene " + levelName + " in " + elapsedTime +
                                        " seconds");
        DDebug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds", LogTags.assetBundles);
    }
}
