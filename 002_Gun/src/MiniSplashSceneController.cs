/*
 * Runs the splash scene, starting the real scene loader only after a fake progress animation
 * finishes. Awake stops the preloader from starting itself and subscribes to its start and
 * complete events and to the intro-animation event. Start runs the fake bar alongside bundle
 * download setup, then waits until the intro is marked finished by the animation event or a 3.5
 * second timeout. Loading start, loading complete and scene teardown each send an analytics
 * string, and the loading listeners are removed on completion or destroy.
 */
using System.Collections;
using UnityEngine;

public class MiniSplashSceneController : MonoBehaviour
{
    [SerializeField]
    SceneProgressBarPreloader sceneProgressBarPreloader;
    [SerializeField]
    bool _introFinished;
    Coroutine _introFinishedCor;

    void Awake()
    {
        // Disabling auto-start leaves FakeProgressBar as the one caller of Initialize and
        // StartLoading.
        sceneProgressBarPreloader.loadOnStart = false;
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Register("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
        EvtBase<EvtDelegate>.Register("EventsCaller.ANIM_FINISHED", onIntroAnimFinished);
    }

    IEnumerator Start()
    {
        // Not yielded, so the fake bar runs alongside bundle setup rather than before it.
        StartCoroutine( FakeProgressBar( 0.6f, 0.02f ) );

        yield return StartCoroutine( BundleDownloadManager.Instance.Initialize() );

        // The timeout sets the same flag as onIntroAnimFinished, so the wait below ends after 3.5
        // seconds even if the animation event never comes.
        _introFinishedCor = StartCoroutine( FinishIntroOnTimeout() );

        while (!_introFinished)
        {
            yield return new WaitForEndOfFrame();
        }
        // Stops the timeout when the animation event set the flag first.
        StopCoroutine(_introFinishedCor);
    }

    IEnumerator FakeProgressBar(float toValue, float leap)
    {
        sceneProgressBarPreloader.progressBar.value = 0.0f;
        // With toValue 0.6 and leap 0.02 the loop runs while the value is under 0.5, about 25
        // frames, and then snaps to 0.6.
        while (sceneProgressBarPreloader.progressBar.value < (toValue - 0.1f))
        {
            sceneProgressBarPreloader.progressBar.value += leap;
            yield return new WaitForEndOfFrame();
        }
        sceneProgressBarPreloader.progressBar.value = toValue;
        sceneProgressBarPreloader.Initialize();
        sceneProgressBarPreloader.StartLoading();
    }

    IEnumerator FinishIntroOnTimeout()
    {
        yield return new WaitForSeconds(3.5f);
        _introFinished = true;
    }
    
    void onSceneLoadingComplete()
    {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "splashSceneActivated");
        // OnDestroy calls this again, so unregistering must tolerate handlers that are already
        // gone.
        RemoveListeners();
    }

    void onSceneLoadingStart()
    {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "startLevelLoadingFirstHalf");
    }

    public void onIntroAnimFinished()
    {
        _introFinished = true;
    }

    void RemoveListeners()
    {
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.START_LOADING", onSceneLoadingStart);
        EvtBase<EvtDelegate>.Unregister("SceneProgressBarPreloader.LOADING_COMPLETE", onSceneLoadingComplete);
    }

    public void OnDestroy()
    {
        Evt<string>.Dispatch("GameAnalytics.ApplicationLoading", "leavingMiniSplashScene");
        RemoveListeners();

        // Null when the scene is destroyed before Start has started the timeout.
        if(_introFinishedCor != null)
            StopCoroutine(_introFinishedCor);
    }
}
