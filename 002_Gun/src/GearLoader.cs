/*
 * Loads assets from asset bundles with one coroutine per asset, each tracked by an integer loading
 * ID from a shared counter. LoadAssetFromBundle starts and records a single load. LoadGearAndSkin
 * chains two loads from the same bundle, first the model prefab, then the skin texture, under a
 * group ID that maps to the member load IDs. KillLoading on the group ID stops whichever member is
 * still recorded, and progress callbacks are weighted so the model fills the first part of the
 * range and the skin the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

using AssetBundleLoadAssetOperation = AssetBundles.AssetBundleLoadAssetOperation;
using AssetBundleManager = AssetBundles.AssetBundleManager;

public class GearLoader : MonoSingleton<GearLoader>
{
	// MonoBehaviours

	public void Awake()
	{
		_runningCoroutines = new Dictionary<int, Coroutine>();
		_coroutinesGroupsIDs = new Dictionary<int, List<int>>();
	}

	// Public methods
	public int LoadGearAndSkin(GearItem gearItem, string skinID, Action<GameObject, Texture2D> onAssetsLoaded, Action<float> onLoadingProgress = null, float progressWeight = .9f)
	{
		// The returned ID is a group ID; the final callback receives both the prefab and the skin
		// texture.
		int loadingID = GetLoadingID();

		// Both assets come from one bundle: the model is named by item key plus "_model", the skin
		// by the skin ID itself.
		string gearItemModelName = gearItem.itemKey + "_model";
		string bundleName = GetBundleName(gearItem);

		Action<float> onWeaponLoadingProgress = null;
		Action<float> onSkinLodingProgress = null;
		if (onLoadingProgress != null)
		{
			// Example with weight 0.9: model progress 0.5 reports 0.45, skin progress 0.5 reports
			// 0.9 + 0.05 = 0.95.
			progressWeight = Mathf.Clamp01(progressWeight);

			onWeaponLoadingProgress = (progress) =>
			{				
				onLoadingProgress(Mathf.Clamp01(progress * progressWeight));
			};

			onSkinLodingProgress = (progress) =>
			{
				onLoadingProgress(Mathf.Clamp01(progressWeight + progress * (1f - progressWeight)));
			};
		}

		// The skin load starts only after the prefab callback fires, and its ID is added to the
		// group so cancelling the group reaches it.
		Action<GameObject> onPrefabLoaded = delegate(GameObject prefab)
		{
			Action<Texture2D> onSkinLoaded = delegate(Texture2D skin)
			{
				if (onLoadingProgress != null)
				{
					onLoadingProgress(1f);
				}

				onAssetsLoaded(prefab, skin);
				// The group entry is removed after delivery, so a later KillLoading with this ID
				// does nothing.
				if (_coroutinesGroupsIDs.ContainsKey(loadingID))
				{
					_coroutinesGroupsIDs.Remove(loadingID);
				}
			};

			int skinLoadingCoroutineID = LoadAssetFromBundle(bundleName, skinID, onSkinLoaded, onSkinLodingProgress);
			if (_coroutinesGroupsIDs.ContainsKey(loadingID))
			{
				_coroutinesGroupsIDs[loadingID].Add(skinLoadingCoroutineID);
			}
			else
			{
				// Covers the prefab callback running before the group list below has been created.
				_coroutinesGroupsIDs[loadingID] = new List<int>() { skinLoadingCoroutineID };
			}
		};

		int gearItemLodingCoroutineID = LoadAssetFromBundle(bundleName, gearItemModelName, onPrefabLoaded, onWeaponLoadingProgress);
		_coroutinesGroupsIDs[loadingID] = new List<int>() { gearItemLodingCoroutineID };

		return loadingID;
	}

	public int LoadSkin(GearItem forGear, string skinID, Action<Texture2D> onSkinLoaded, Action<float> onLoadingProgress = null)
	{
		string bundleName = GetBundleName(forGear);
		int loadingID = LoadAssetFromBundle(bundleName, skinID, onSkinLoaded, onLoadingProgress);

		return loadingID;
	}

	public int LoadAssetFromBundle<T>(string bundleName, string assetName, Action<T> onAssetLoaded, Action<float> onLoadingProgress = null) where T : UnityEngine.Object
	{
		int loadingID = GetLoadingID();
		Coroutine loadingCoroutine = StartCoroutine(LoadAssetFromBundleCoroutine(loadingID, bundleName, assetName, onAssetLoaded, onLoadingProgress));

		_runningCoroutines[loadingID] = loadingCoroutine;

		return loadingID;
	}

	/// <summary>
	/// Individual load IDs are checked before group IDs; a group kill recurses into each member.
	/// Negative or unknown IDs are ignored.
	/// </summary>
	public void KillLoading(int loadingID)
	{
		if (loadingID < 0)
		{
			return;
		}

		if (_runningCoroutines.ContainsKey(loadingID))
		{
			if (_runningCoroutines[loadingID] != null)
			{
				StopCoroutine(_runningCoroutines[loadingID]);
			}

			_runningCoroutines.Remove(loadingID);
		}
		else if (_coroutinesGroupsIDs.ContainsKey(loadingID))
		{
			List<int> groupMembers = _coroutinesGroupsIDs[loadingID];
			foreach (int coroutineID in groupMembers)
			{
				KillLoading(coroutineID);
			}

			_coroutinesGroupsIDs.Remove(loadingID);
		}
	}

	// Private methods
	private int GetLoadingID()
	{
		// One counter serves both group and individual IDs, so they never collide.
		return s_loadingIDsCounter++;
	}

	// Coroutines
	private IEnumerator LoadAssetFromBundleCoroutine<T>(int loadingID, string bundleName, string assetName, Action<T> onAssetLoaded, Action<float> onLoadingProgress = null) where T : UnityEngine.Object
	{
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), assetName, typeof(T));
		if (request != null) 
		{
			int iterationsCount = 0;
			float newProgress, currProgress = 0;

			while (!request.IsDone()) 
			{
				// Progress is reported every sixth frame and never decreases, even if the
				// manager's value drops.
				if ((++iterationsCount) > 5 && onLoadingProgress != null)
				{
					iterationsCount = 0;
					newProgress = Mathf.Clamp01(AssetBundleManager.CheckProgress());
					if (newProgress > currProgress)
					{
						currProgress = newProgress;
					}
					
					onLoadingProgress(currProgress);
				}

				yield return null;
			}

			// Guarantees callers see a final 1 even if the last sampled value was lower.
			if (currProgress != 1f && onLoadingProgress != null)
			{
				onLoadingProgress(1f);
			}
			
			T asset = request.GetAsset<T>();
			// A missing asset cancels the download, but the callback still receives null.
			if (asset == null)
			{
				AssetBundleManager.CancelDownload();
			}

			onAssetLoaded(asset);
			// Unregisters this load now that it has finished.
			KillLoading(loadingID);
			yield break;
		}

		// Request could not be created: the callback gets null and an error is logged.
		onAssetLoaded((T)null);
		DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + assetName + "\" asset is inside it.", LogTags.defaultTag);

		KillLoading(loadingID);
	}

	private string GetBundleName(GearItem forGear)
	{
		string bundleName = "No bundle name specified";
		// Only WeaponItem gear gets a real bundle name; other gear gets the fixed placeholder
		// string.
		if (forGear is WeaponItem)
		{
			bundleName = "weapon_" + forGear.itemKey;
		}

		return bundleName;
	}

	// Fields
	private static int s_loadingIDsCounter = 0;
	private Dictionary<int, Coroutine> _runningCoroutines;
	private Dictionary<int, List<int>> _coroutinesGroupsIDs;
}
