/*
 * Manages asset-bundle downloads through AssetBundleManager. Initialize fetches the platform
 * manifest under a 3-second watchdog, then clears the cache when the current build date is later
 * than the one saved with the manifest. Each Preload method cancels the current download and
 * starts a coroutine that fetches uncached bundles one at a time, waiting for CheckProgress to
 * reach -1 or below between them. A busy flag per kind makes a repeat call do nothing while that
 * kind is running. PreloadPvp chains a weapons preload with every PvP scene. Awake sets the
 * singleton, reads the bundled-name list and starts a progress-logging loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Gun.Map;
using Debug = UnityEngine.Debug;

public class BundleDownloadManager : MonoBehaviour
{
    public bool LogProgress = true;
    public float LogDelay = 0.5f;
    public static bool ManagerInitialzeFailed;
    public static BundleDownloadManager Instance;
    public bool PreloadingWorld;
    public bool PreloadingWeapons;
    private bool initializing;
    private bool initialized;
    public static List<string> StreamingAssetsBundleNames;

    private IEnumerator preloadWorldRequest;
    private IEnumerator preloadWeaponsRequest;
    private IEnumerator prealodingPvpRequest;
    private IEnumerator preloadSceneRequest;
    private string lastBundleDownloaded;
    /// <summary>
    /// ObscuredPrefs key that records whether the one-time removal of old mission bundles in Awake
    /// has run.
    /// </summary>
    private readonly string oldBundlesRemovedKey = "oldBundlesRemoved";

    /// <summary>
    /// Versioned base URL ending in a slash, so Initialize can append the platform path to it.
    /// </summary>
    private readonly string bundleServerAddress = "http://bundles.example/beta/" + CurrentBundleVersion.version + "/";
    //-----
    public static bool Initialized { get { return Instance.initialized; } }

    public bool PreloadingPvp { get; private set; }

    public bool PreloadingScene { get; private set; }

    /// <summary>
    /// Number of uncached scenes that PreloadWorldCoroutine found; PreloadingWorldCountDownloaded
    /// counts up towards it, and both return to 0 when the world preload ends.
    /// </summary>
    public int PreloadingWorldCountToDownload { get; private set; }

    public int PreloadingWorldCountDownloaded { get; private set; }

    private bool oldBundlesRemoved
    {
        get
        {
            return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool(oldBundlesRemovedKey, defaultValue: false);
        }
        set
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(oldBundlesRemovedKey, value);
        }
    }

    private void Awake()
    {
        // The flag persists in prefs, so these three bundles are removed from the cache only until
        // the first successful pass.
        if (!oldBundlesRemoved)
        {
            AssetBundlesRemover.RemoveAssetBundleFromCache("harborMission328475");
            AssetBundlesRemover.RemoveAssetBundleFromCache("metroMission56789");
            AssetBundlesRemover.RemoveAssetBundleFromCache("desertMission97089");
            oldBundlesRemoved = true;
        }

        StreamingAssetsBundleNames = GetstreamingAssetsBundleNames();
        Instance = this;
        // Kept across scene loads so that running download coroutines and the progress logger are
        // not stopped.
        DontDestroyOnLoad(this);
        StartCoroutine(CheckProgress());
    }

    /// <summary>
    /// Clears only the busy flags, so the next Preload call can start again; no running coroutine
    /// is stopped.
    /// </summary>
    public void ResetDownloadManager()
    {
        PreloadingWeapons = false;
        PreloadingPvp = false;
        PreloadingScene = false;
        PreloadingWorld = false;
    }

    /// <summary>
    /// Reads the "bundle" text resource as one name per line, trimming '\r' from CRLF endings. The
    /// empty-string removal runs after every add, so a blank line, such as one left by a trailing
    /// newline, never stays in the list.
    /// </summary>
    public List<string> GetstreamingAssetsBundleNames()
    {
        List<string> names = new List<string>();

        TextAsset fileContent = Resources.Load<TextAsset>("bundle");

        string[] lines = fileContent.text.Split('\n');
        foreach (string line in lines)
        {
            names.Add(line.Trim('\r'));
            names.Remove(string.Empty);
        }

        return names;
    }

    /// <summary>
    /// Stops only the world coroutine; weapon, PvP and scene preloads keep their flags and
    /// coroutines.
    /// </summary>
    public void CancelPreloading()
    {
        AssetBundles.AssetBundleManager.CancelDownload();
        StopCoroutine(preloadWorldRequest);
        PreloadingWorld = false;
    }

    /// <summary>
    /// Weapon bundles are named "weapon_" plus the lower-cased item key. The method also returns
    /// true when there are no weapons, since 0 equals 0.
    /// </summary>
    public static bool AreWeaponBundlesCached()
    {
        int weaponBundlesCachedCount = 0;
        int weaponTotalCount = 0;
        foreach (WeaponItem w in EquipmentManager.Instance.GetAllAvailableWeapons())
        {
            if (AssetBundles.AssetBundleManager.IsBundleCached("weapon_" + w.itemKey.ToLower()))
            {
                weaponBundlesCachedCount++;
            }
            weaponTotalCount++;
        }
        if (weaponBundlesCachedCount == weaponTotalCount)
        {
            return true;
        }
        else
        {
            DDebug.Log("There are " + (weaponTotalCount - weaponBundlesCachedCount) + " weapon bundles not cached", LogTags.assetBundles);
            return false;
        }
    }

    /// <summary>
    /// A set that is not bundled counts as cached for all of its maps, and empty lists pass All.
    /// </summary>
    public static bool ArePvpMapsCached()
    {
        List<ChallengeMissionSet> sets = MapView.AllSets.missionSets;
        bool result = sets.All(set => set.sniperPVP.All
            (
                pvpMap => AssetBundles.AssetBundleManager.IsBundleCached(pvpMap.SceneName.ToLower()) || !set.IsBundled
            ));
        DDebug.Log("==== pvp maps cached: " + result, LogTags.defaultTag);
        return result;
    }

    /// <summary>
    /// The current download is cancelled before the new coroutine starts, even when another preload
    /// kind started it.
    /// </summary>
    public void PreloadWorld(ChallengeMissionSet set, Action onFinished = null)
    {
        if (!PreloadingWorld)
        {
            AssetBundles.AssetBundleManager.CancelDownload();
            preloadWorldRequest = PreloadWorldCoroutine(set, onFinished);
            StartCoroutine(preloadWorldRequest);
        }
    }

    public void PreloadWeapons(Action onFinished = null)
    {
        if (!PreloadingWeapons)
        {
            AssetBundles.AssetBundleManager.CancelDownload();
            preloadWeaponsRequest = PreloadWeaponsCoroutine(onFinished);
            StartCoroutine(preloadWeaponsRequest);
        }
    }

    public void PreloadPvp(Action onFinished = null)
    {
        if (!PreloadingPvp)
        {
            AssetBundles.AssetBundleManager.CancelDownload();
            prealodingPvpRequest = PreloadPvpCoroutine(onFinished);
            StartCoroutine(prealodingPvpRequest);
        }
    }

    public void PreloadScene(ChallengeMission mission, Action onFinished = null, Action onError = null)
    {
        if (!PreloadingScene)
        {
            AssetBundles.AssetBundleManager.CancelDownload();
            preloadSceneRequest = PreloadSceneCoroutine(mission, onFinished, onError);
            StartCoroutine(preloadSceneRequest);
        }
    }

    /// <summary>
    /// The wait also ends when PreloadingWeapons is false. This covers a weapons preload that was
    /// already running: PreloadWeapons then returned without starting anything, so this callback
    /// would never fire.
    /// </summary>
    private IEnumerator PreloadPvpCoroutine(Action onFinished = null)
    {
        PreloadingPvp = true;

        bool weaponsDownloadFinished = false;
        PreloadWeapons(() => weaponsDownloadFinished = true);
        yield return new WaitUntil(() => weaponsDownloadFinished || !PreloadingWeapons);

        List<ChallengeMissionSet> sets = MapView.AllSets.missionSets;
        foreach (ChallengeMissionSet set in sets)
        {
            foreach (ChallengeMission mission in set.sniperPVP)
            {
                // This call is ignored while another scene preload is running. The wait treats a
                // progress value of -1 or below as no download in flight.
                PreloadScene(mission);
                yield return new WaitUntil(() => AssetBundles.AssetBundleManager.CheckProgress() <= -1);
            }
        }

        if (onFinished != null)
        {
            onFinished();
        }
        PreloadingPvp = false;
    }

    /// <summary>
    /// A counting pass comes first so progress UI can know the total, then a download pass. For
    /// example, with 5 missions of which 2 are cached, the count to download rises by 3 and the
    /// downloaded count climbs 0, 1, 2, 3.
    /// </summary>
    private IEnumerator PreloadWorldCoroutine(ChallengeMissionSet set, Action onFinished = null)
    {
        PreloadingWorld = true;

        foreach (ChallengeMission mission in set.sniperPVP)
        {
            if (!AssetBundles.AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
            {
                PreloadingWorldCountToDownload++;
            }
        }

        PreloadingWorldCountDownloaded = 0;

        foreach (ChallengeMission mission in set.sniperPVP)
        {
            if (!AssetBundles.AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
            {
                lastBundleDownloaded = mission.SceneName.ToLower();
                AssetBundles.AssetBundleManager.PreLoadAssetBundle(mission.SceneName.ToLower());

                yield return new WaitUntil(() => AssetBundles.AssetBundleManager.CheckProgress() <= -1);
                PreloadingWorldCountDownloaded++;
            }
        }

        if (onFinished != null)
        {
            onFinished();
        }

        PreloadingWorldCountToDownload = PreloadingWorldCountDownloaded = 0;
        PreloadingWorld = false;
    }

    /// <summary>
    /// Only weapons that the shop's sale prices mark as purchasable or already bought are fetched.
    /// </summary>
    private IEnumerator PreloadWeaponsCoroutine(Action onFinished = null)
    {
        PreloadingWeapons = true;

        ItemPrice[] prices = ShopNGUIController.WeaponShopManager.GetPrices();
        var weapons = EquipmentManager.Instance.GetWeaponsPurchasableAndAlreadyPurchasedFromSalePrices(prices);
        foreach (WeaponItem w in weapons)
        {
            if (!AssetBundles.AssetBundleManager.IsBundleCached("weapon_" + w.itemKey.ToLower()))
            {
                lastBundleDownloaded = w.itemKey.ToLower();
                AssetBundles.AssetBundleManager.PreLoadAssetBundle("weapon_" + w.itemKey.ToLower());

                yield return new WaitUntil(() => AssetBundles.AssetBundleManager.CheckProgress() <= -1);
            }
        }

        if (onFinished != null)
        {
            onFinished();
        }
        PreloadingWeapons = false;
    }

    /// <summary>
    /// Success needs no reported download error and the bundle present in the cache afterwards.
    /// Each failure path logs the problem, calls onError and clears the flag without calling
    /// onFinished; only a reported error also sends an analytics event.
    /// </summary>
    private IEnumerator PreloadSceneCoroutine(ChallengeMission mission, Action onFinished = null, Action onError = null)
    {
        PreloadingScene = true;

        if (!AssetBundles.AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
        {
            lastBundleDownloaded = mission.name.ToLower();
            AssetBundles.AssetBundleManager.PreLoadAssetBundle(mission.SceneName.ToLower());

            // Progress is polled only after this short delay, so polling starts after the download
            // has been requested.
            yield return new WaitForSeconds(0.1f);
            yield return new WaitUntil(() => AssetBundles.AssetBundleManager.CheckProgress() <= -1);
        }

        string error = AssetBundles.AssetBundleManager.GetDownloadError(mission.SceneName.ToLower());
        if (!string.IsNullOrEmpty(error))
        {
            DDebug.LogError("Something went wrong when trying to download bundle (" + mission.SceneName.ToLower() + ") : " + error, LogTags.assetBundles);

            Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.ERROR, error);

            if (onError != null)
            {
                onError();
            }
            PreloadingScene = false;
            yield break;
        }
        else if (!AssetBundles.AssetBundleManager.IsBundleCached(mission.SceneName.ToLower()))
        {
            DDebug.LogError("Something went wrong when trying to download bundle (" + mission.SceneName.ToLower() + ") : ", LogTags.assetBundles);
            if (onError != null)
            {
                onError();
            }
            PreloadingScene = false;
            yield break;
        }

        if (onFinished != null)
        {
            onFinished();
        }
        PreloadingScene = false;
    }

    /// <summary>
    /// Polls every LogDelay seconds and logs only when the value changes. Setting LogProgress to
    /// false ends the loop for good, since only Awake starts it.
    /// </summary>
    private IEnumerator CheckProgress()
    {
        float last = -1;
        float current;

        while (LogProgress)
        {
            current = AssetBundles.AssetBundleManager.CheckProgress();
            if (current != last)
            {
                DDebug.Log("Bundle download progress: " + current, LogTags.assetBundles);
            }
            last = current;

            yield return new WaitForSeconds(LogDelay);
        }
    }

    /// <summary>
    /// If AssetBundleManager reports it is not initialized, initialized is cleared so that
    /// initialization can run again. A call made while another is in progress, or after it has
    /// finished, returns early.
    /// </summary>
    public IEnumerator Initialize()
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        DDebug.Log("Waiting for caching ready", LogTags.assetBundles);
        yield return new WaitUntil(() => Caching.ready);
        watch.Stop();
        DDebug.Log("Caching was ready in: " + watch.Elapsed.TotalSeconds, LogTags.assetBundles);

        if (!AssetBundles.AssetBundleManager.Initialized)
        {
            initialized = false;
        }

        if (initializing || initialized)
        {
            yield break;
        }
        // Read before anything else runs, so the cache check below compares against the build date
        // saved with the previous manifest.
        int lastBuildDate = AssetBundles.AssetBundleManager.buildDateWhenManifestSaved;
        AssetBundles.AssetBundleManager.CancelDownload();
        initializing = true;

        AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(bundleServerAddress);
        Evt<GameAnalytics.BundleEvent, string>.Dispatch("GameAnalytics.Bundle", GameAnalytics.BundleEvent.STATS, "Bundle server address is: " + bundleServerAddress);
        DDebug.Log("Bundle server address is: " + bundleServerAddress, LogTags.assetBundles);
        // The manifest path is the platform name twice, e.g. base + "Android/Android".
        WWW www = new WWW(bundleServerAddress + AssetBundles.Utility.GetPlatformName() + "/" + AssetBundles.Utility.GetPlatformName());
        float watchdogStart = Time.realtimeSinceStartup;
        bool watchdogTriggered = false;
        // The watchdog uses real time and allows 3 seconds. On timeout the request is passed to
        // DisposeWWWAfterIsDone and the manifest is marked as failed, but
        // AssetBundleManager.Initialize still runs.
        while (!www.isDone)
        {
            if (Time.realtimeSinceStartup - watchdogStart > 3f)
            {
                StartCoroutine(DisposeWWWAfterIsDone(www));
                watchdogTriggered = true;
                AssetBundles.AssetBundleManager.FailedToDownloadManifest = true;
                break;
            }
            yield return null;
        }

        if (!watchdogTriggered && !string.IsNullOrEmpty(www.error))
        {
            AssetBundles.AssetBundleManager.FailedToDownloadManifest = true;
        }
        AssetBundles.AssetBundleManager.Initialize();
        yield return new WaitWhile(() => AssetBundles.AssetBundleManager.AssetBundleManifestObject == null);

        // Build dates are seconds since 1970, so a stored 1000 and a current 2000 count as an
        // update and the whole cache is cleared.
        int currentBuildDate = DDebug.GetSecondsFrom1970ToBuildDate();
        if (AssetBundles.AssetBundleManager.AssetBundleManifestObject != null)
        {
            if (currentBuildDate > lastBuildDate)
            {
                AssetBundlesRemover.NukeCache();
                DDebug.Log("Update detected. Nuking cache !", LogTags.defaultTag);
            }
        }
        else
        {
            DDebug.LogError("Asset bundles were not initialized correctly, all failsafes failed ", LogTags.assetBundles);
        }

        // Both branches finish by marking the manager initialized.
        initializing = false;
        initialized = true;

        yield break;
    }

    /// <summary>
    /// Lets Initialize carry on after a timeout while the abandoned request is disposed only once
    /// it completes.
    /// </summary>
    private static IEnumerator DisposeWWWAfterIsDone(WWW www)
    {
        while (!www.isDone)
        {
            yield return null;
        }

        www.Dispose();
    }
}
