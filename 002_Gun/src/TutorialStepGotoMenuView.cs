/*
 * Brings the main menu to a requested UI map view and ends once that view is shown. On enter it
 * takes one of three paths. Already in MainMenu, it shows the view, or exits at once if that view
 * is current. In SplashScene, it loads MainMenu asynchronously with the view as the default.
 * Anywhere else, it loads the main menu through SceneLoader. The scene-load and UIMapShowNode
 * listeners report a wrong scene or view through NotifySthWentWrong. With blockExit set, the step
 * never exits by itself and its owner must call Exit.
 */
using System;
using System.Collections;
using Galnovia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;
using Action = System.Action;
using Galnovia.Interfaces;

public class TutorialStepGotoMenuView : TutorialStepSceneLoader
{
    private string _requestedViewName;
    private Action _onViewAvailable;
    private ICoroutable _coroutinesRunner;
    private Coroutine _exitCoroutine;

    private bool _blockExit;

    public TutorialStepGotoMenuView(ICoroutable coroutinesRunner, string viewName = "worldView", Action onViewAvailable = null, bool blockExit = false)
    {
        _coroutinesRunner = coroutinesRunner;
        _blockExit = blockExit;

        OnEnter += () =>
        {
            _requestedViewName = viewName;
            _coroutinesRunner = coroutinesRunner;
            _onViewAvailable = onViewAvailable;
            // A no-op default lets the callback be invoked later without a null check.
            if (_onViewAvailable == null)
                _onViewAvailable = delegate { };

            if (SceneHelpers.IsCurrentScene(SceneName))
            {
                if (_onViewAvailable != null)
                    _onViewAvailable();

                if (UIMap.instance.CurrentView == viewName && !_blockExit)
                {
                    // we are already in the proper menu view
                    Exit();
                }
                else
                {
                    Evt<string>.Register("UIMapShowNode", OnUIMapNodeShown);
                    UIMap.Show(viewName);
                }
            }
            else
            {
                SceneManager.sceneLoaded += onSceneLoaded;
                Evt<string>.Register("UIMapShowNode", OnUIMapNodeShown);

                // From SplashScene, the view becomes UIMap's default and the load operation is
                // published on TutorialManager.LEVEL_LOADING_ASYNC.
                if (SceneHelpers.IsCurrentScene("SplashScene"))
                {
                    UIMap.defaultView = viewName;
                    AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(SceneName);
                    Evt<AsyncOperation>.Dispatch("TutorialManager.LEVEL_LOADING_ASYNC", loadingOperation);
                }
                else
                {
                    // For any view other than "worldView", "worldView" is pushed onto the UI map
                    // history before the menu loads.
                    if (viewName != "worldView"){
						string uiMapNodeShow = "worldView";
						UIMap.AddNodeToHistoryStack(uiMapNodeShow);
					}
					SceneLoader.Instance.LoadMainMenu(viewName);
                }
            }
        };


        OnExit += () =>
        {
            RemoveEvents();

            // Stops a pending one-frame exit so it cannot call Exit after this step has ended.
            if (_exitCoroutine != null) _coroutinesRunner.StopCoroutine(_exitCoroutine);
            _exitCoroutine = null;
            // Nulled on exit; restored from the constructor argument on the next enter.
            _coroutinesRunner = null;
        };
    }

    public override string SceneName
    {
        get
        {
            return "MainMenu";
        }
    }

    private void RemoveEvents()
    {
        SceneManager.sceneLoaded -= onSceneLoaded;
        Evt<string>.Unregister("UIMapShowNode", OnUIMapNodeShown);
    }

    private void OnUIMapNodeShown(string nodeName)
    {
        if (nodeName == _requestedViewName)
        {
			// A matching view exits at once only when no runner is set; otherwise the exit is
			// deferred by one frame.
			if(_coroutinesRunner == null && !_blockExit){
				Exit();
			}else{
				_exitCoroutine = _coroutinesRunner.StartCoroutine(ExitStepAfterOneFrame());
			}
        }
        else
        {
            // Any other view counts as a failure: the listeners are removed and the failure is
            // reported.
            DDebug.LogError("Tutorial should be now in \"" + _requestedViewName + "\" but \"" + nodeName + "\" was loaded", LogTags.defaultTag);
            RemoveEvents();
            NotifySthWentWrong();
        }
    }

    private IEnumerator ExitStepAfterOneFrame()
    {
        yield return null;
        if(!_blockExit){
			Exit();
		}
    }

    void onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Checks the current scene rather than the scene argument.
        if (!SceneHelpers.IsCurrentScene(SceneName))
        {
            // this is not normal. Scene should be MainMenu.
            DDebug.LogError("Tutorial should load MainMenu but loaded scene is " + scene.name, LogTags.defaultTag);

            RemoveEvents();
            NotifySthWentWrong();
            return;
        }

        _onViewAvailable();
    }

}
