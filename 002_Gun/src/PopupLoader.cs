/*
 * Loads popup prefabs from the "popup-bundle" asset bundle on demand and keeps one instance per
 * popup type under the 3D or 2D camera. Each request runs GetPopupCoroutine, which reuses the
 * cached instance or loads, instantiates and caches a new one, then passes it to a callback.
 * Requests that must wait for the bundle are tracked in _prefabsLoadingData by type name, so a
 * later GetPopup or HidePopup for the same type can cancel or replace them. Hiding is a request
 * too: the popup is fetched, loaded if needed, and then hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PopupLoader : MonoBehaviour
{
    private const string bundleName = "popup-bundle";
    /// <summary>
    /// Asset names are the popup's full type name plus this suffix, so ConfirmMonit is looked up as
    /// "ConfirmMonit-Prefab".
    /// </summary>
    private const string bundleSufix = "-Prefab";

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; with several loaders the last to wake wins.
    /// </summary>
    public static PopupLoader Instance;

    public Camera Camera3D;
    public Camera Camera2D;

    /// <summary>
    /// Keyed by typeof(T).ToString(). An entry can hold a destroyed object, which GetPopupCoroutine
    /// drops and reloads.
    /// </summary>
    private Dictionary<string, AbstractPopup> currentPopups; // prefabName ->  gameObjectInstance
    /// <summary>
    /// Only loads that are waiting on the bundle appear here; each entry records why the load was
    /// started, so overlapping requests can be resolved.
    /// </summary>
    private Dictionary<string, LoadingData> _prefabsLoadingData;

    /// <summary>
    /// Captured in Awake, so both camera references must already be assigned; RestoreCamera3DDepth
    /// resets Camera3D to its value.
    /// </summary>
    private float defaultCamera2DDepth;
    private float defaultCamera3DDepth;

    public Dictionary<string, AbstractPopup> CurrentPopups
    {
        get { return currentPopups; }
    }


    void Awake()
    {
        Instance = this;

        currentPopups = new Dictionary<string, AbstractPopup>();
        _prefabsLoadingData = new Dictionary<string, LoadingData>();

        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += LevelLoadedCallback;

        defaultCamera2DDepth = Camera2D.depth;
        defaultCamera3DDepth = Camera3D.depth;
    }


    public delegate void PopupDelegate<T>(T popupInstance);

    /// <summary>
    /// If a GetPopup load is still pending, it is cancelled without its callbacks and replaced by a
    /// hiding request; a second HidePopup while one is pending does nothing.
    /// </summary>
    public void HidePopup<T>(PopupDelegate<T> customHide = null) where T : AbstractPopup
    {
        string prefabName = typeof (T).ToString();

        AbstractPopup prefab;
        currentPopups.TryGetValue(prefabName, out prefab);
        // Depth is restored from the cached instance up front, and again in the callback for an
        // instance that is loaded only to be hidden.
        RestoreCamera3DDepth(prefab);

        if (_prefabsLoadingData.ContainsKey(prefabName))
        {
            if (_prefabsLoadingData[prefabName].Type == LoadingData.LoadingType.forHiding)
            {
                // already being hid
                return;
            }

            if (_prefabsLoadingData[prefabName].Type == LoadingData.LoadingType.externalRequest)
            {
                // not going to show, need to hide
                KillLoading<T>();
                // goto default callback
            }
            else
            {
                DDebug.LogError("Not handled case");
            }
        }

        if (customHide == null)
        {
            // standart case
            // call standart callback that hides game object
            StartPopupLoadingCoroutine(LoadingData.LoadingType.forHiding, (T localInstance) => { RestoreCamera3DDepth(localInstance); localInstance.Hide(); });
        }
        else
        {
            // call custom hiding callback
            StartPopupLoadingCoroutine(LoadingData.LoadingType.forHiding, (T localInstance) => { RestoreCamera3DDepth(localInstance); customHide(localInstance); });
        }
    }

    /// <summary>
    /// Same conditions under which GetPopupCoroutine raised the depth, so popups that never changed
    /// it leave Camera3D alone.
    /// </summary>
    private void RestoreCamera3DDepth(AbstractPopup popup)
    {
        if (popup != null && popup.Require3DCamera && popup.CameraDepth >= 0)
        {
            Camera3D.depth = defaultCamera3DDepth;
        }
    }

    /// <summary>
    /// Stops the pending coroutine and forgets the entry without calling onFound or onFailed;
    /// returns false if nothing was pending.
    /// </summary>
    public bool KillLoading<T>() where T : AbstractPopup
    {
        string prefabName = typeof (T).ToString();

        if (_prefabsLoadingData.ContainsKey(prefabName))
        {
            if (_prefabsLoadingData[prefabName].LoadingCoroutine != null)
            {
                StopCoroutine(_prefabsLoadingData[prefabName].LoadingCoroutine);
            }

            _prefabsLoadingData.Remove(prefabName);
            return true;
        }

        return false;
    }


    public void GetPopup<T>(PopupDelegate<T> onFound, Action onFailed = null) where T : AbstractPopup
    {
        string prefabName = typeof (T).ToString();

        if (_prefabsLoadingData.ContainsKey(prefabName))
        {
            LoadingData loading = _prefabsLoadingData[prefabName];
            // there is already initiated loading that is in progress
            if (loading.Type == LoadingData.LoadingType.externalRequest)
            {
                // if it is multiple loadings, cancel the previous one
                // WARNING this case can cause crashes reporting success twice!
                DDebug.LogWarning("Trying to load popup " + prefabName + " that is currently loaded from bundles. Previous request is going to fail");
                if (loading.OnFailed != null)
                {
                    loading.OnFailed();
                }

                // cancel previous loading
                KillLoading<T>();
            }
            else
            {
                if (loading.Type == LoadingData.LoadingType.forHiding)
                {
                    // continue current loading, but change loading type and on found callback
                    KillLoading<T>();
                }
                else
                {
                    DDebug.LogError("Not handled case");
                }
            }
        }

        StartPopupLoadingCoroutine(LoadingData.LoadingType.externalRequest, onFound, onFailed);
    }


    /// <summary>
    /// StartCoroutine runs the body up to its first yield, so a cached popup is delivered before
    /// the check below, and only a load that is really waiting gets an entry.
    /// </summary>
    private void StartPopupLoadingCoroutine<T>(LoadingData.LoadingType type, PopupLoader.PopupDelegate<T> onFound, Action onFailed = null)
    {
        Coroutine crtn = StartCoroutine(GetPopupCoroutine(onFound, onFailed));
        string prefabName = typeof (T).ToString();
        if (!currentPopups.ContainsKey(prefabName))
        {
            _prefabsLoadingData.Add(prefabName, new LoadingData(crtn, type, onFailed));
        }
    }


    void OnDestroy()
    {
        StopAllCoroutines();
        SceneManager.sceneLoaded -= LevelLoadedCallback;
        Instance = null;
    }


    /// <summary>
    /// On every scene load only the RewardsController popup is destroyed; other cached popups are
    /// kept.
    /// </summary>
    void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
    {
        UnloadPopup<RewardsController>();
    }


    private IEnumerator GetPopupCoroutine<T>(PopupDelegate<T> onFound, Action onFailed = null)
    {
        string prefabName = typeof (T).ToString();
        T finalPrefab = default(T);
        AbstractPopup finalPopup;

        // A destroyed cached instance compares equal to null, so it takes the load path.
        if ((currentPopups.TryGetValue(prefabName, out finalPopup) && finalPopup != null))
        {
            finalPrefab = finalPopup.GetComponent<T>();
        }
        else
        {
            // Drops the stale key so the caching step below can add the new instance.
            currentPopups.Remove(prefabName);

            AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName, prefabName + bundleSufix, typeof (GameObject));
            yield return new WaitUntil(() =>
            {
                return loadAssetOp.IsDone();
            });

            // Removed once the load finishes, so later requests stop treating this type as
            // pending.
            if (_prefabsLoadingData.ContainsKey(prefabName))
            {
                _prefabsLoadingData.Remove(prefabName);
            }

            GameObject loadedAsset = loadAssetOp.GetAsset<GameObject>();
            if (loadedAsset != null)
            {
                GameObject asset = Instantiate(loadedAsset, Vector3.zero, Quaternion.identity) as GameObject;
                if (asset != null)
                {
                    finalPrefab = asset.GetComponent<T>();
                }
            }
            else
            {
                // asset bundle manager has big bug with loading game object asset from bundle.
                // I guess the root of evil comes from incorrectly handling assetBundle.popup-bundle.Unload(true);
                // this case is very rare and i do not know how to fix it. Releasing a fix that will force crash that happens in this case
                // More memory in use and more often crashes is preferred than popups not loaded at all at some cases

                DDebug.LogError("Asset bundle manager has failed loding popup loaded asset bundle, forcing a crash");
                Crashlytics.RecordCustomException("Asset bundles not loaded",
                                                  "Asset bundle manager has failed loding popup loaded asset bundle, forcing a crash",
                                                  Environment.StackTrace);

                Crashlytics.Crash();
                Application.Quit();
            }
        }

        if (finalPrefab != null)
        {
            AbstractPopup abstractPopup = finalPrefab as AbstractPopup;

            if (abstractPopup != null)
            {
                // Placement and scaling happen only when the instance is first cached; a reused
                // instance only gets its Camera3D depth applied again.
                if (!currentPopups.ContainsKey(prefabName))
                {
                    currentPopups.Add(prefabName, finalPrefab as AbstractPopup);
                    if (abstractPopup.Require3DCamera)
                    {
                        abstractPopup.transform.parent = Camera3D.transform;
                        abstractPopup.transform.localPosition = new Vector3(-68.5f, 0, 665.1f);
                        if (abstractPopup.CameraDepth >= 0)
                        {
                            Camera3D.depth = abstractPopup.CameraDepth;
                        }
                    }
                    else
                    {
                        abstractPopup.transform.parent = Camera2D.transform;
                        abstractPopup.transform.localPosition = Vector3.zero;
                    }
                    abstractPopup.transform.localScale = Vector3.one;
                }
                else if (abstractPopup.Require3DCamera && abstractPopup.CameraDepth >= 0)
                {
                    // Re-applied because HidePopup and UnloadPopup reset the depth when the popup
                    // was last hidden.
                    Camera3D.depth = abstractPopup.CameraDepth;
                }

                // onFound gets the component of type T on the cached instance.
                onFound(finalPrefab);
            }
            else
            {
                DDebug.Log("Popup type of: '" + prefabName + "' is not an abstract popup");
                if (onFailed != null)
                {
                    onFailed();
                }
            }
        }
        else
        {
            DDebug.Log("Popup type of: '" + prefabName + "' was not found");
            if (onFailed != null)
            {
                onFailed();
            }
        }
    }


    /// <summary>
    /// Destroys the cached instance after restoring the camera depth; returns false when nothing is
    /// cached or the instance is already destroyed.
    /// </summary>
    public bool UnloadPopup<T>()
    {
        AbstractPopup prefab;
        string prefabName = typeof (T).ToString();
        currentPopups.TryGetValue(prefabName, out prefab);
        RestoreCamera3DDepth(prefab);
        
        if (prefab != null)
        {
            currentPopups.Remove(prefabName);
            Destroy(prefab.gameObject);
            return true;
        }

        return false;
    }
}
