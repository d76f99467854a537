// Stand-in for Unity's AssetBundleManager sample: there is no bundle server, so every bundle counts as cached,
// nothing is ever downloading (progress -1, no queue, no errors) and assets come back as blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
    public class AssetBundleManager : MonoBehaviour
    {
        static readonly List<string> loadedBundles = new List<string>();
        static string sourceUrl;

        /// The manifest, made by Initialize: it lists no bundles.
        public static AssetBundleManifest AssetBundleManifestObject { get; private set; }
        public static bool Initialized { get; private set; }
        public static bool FailedToDownloadManifest { get; set; }
        /// The build date saved with the last manifest; no manifest was ever saved here.
        public static int buildDateWhenManifestSaved { get { return 0; } }

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            sourceUrl = absolutePath.EndsWith("/") ? absolutePath : absolutePath + "/";
            Debug.Log("AssetBundleManager: source " + sourceUrl + " (no bundle server; placeholders are used)");
        }

        public static void Initialize()
        {
            if (AssetBundleManifestObject == null)
                AssetBundleManifestObject = new AssetBundleManifest { name = "AssetBundleManifest" };
            Initialized = true;
        }

        public static bool IsBundleCached(string assetBundleName) { return true; }

        public static void PreLoadAssetBundle(string assetBundleName) { MarkLoaded(assetBundleName); }

        /// Overall download progress, -1 when nothing is downloading (always, here).
        public static float CheckProgress() { return -1f; }

        public static int GetQueuedDownloads() { return 0; }

        public static void CancelDownload() { }

        public static string GetDownloadError(string assetBundleName) { return null; }

        public static bool GetDownloadErrors(out string assetBundleName, out string error)
        {
            assetBundleName = null;
            error = null;
            return false;
        }

        public static string[] GetLoadedAssetBundleNames() { return loadedBundles.ToArray(); }

        public static void UnloadAssetBundle(string assetBundleName) { loadedBundles.Remove(assetBundleName); }

        /// Hook: assets the Player or a test supplies by name (a popup's prefab); null gives the blank placeholder.
        public static Func<string, Object> AssetSource;

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            MarkLoaded(assetBundleName);
            return new AssetBundleLoadAssetOperation((AssetSource != null ? AssetSource(assetName) : null) ?? Placeholder(type, assetName));
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive, bool allowSceneActivation = true)
        {
            MarkLoaded(assetBundleName);
            return new AssetBundleLoadLevelOperation(levelName, isAdditive, allowSceneActivation);
        }

        static void MarkLoaded(string assetBundleName)
        {
            if (!loadedBundles.Contains(assetBundleName)) loadedBundles.Add(assetBundleName);
        }

        /// A blank asset of the type: a GameObject outside every scene (like a prefab), a 1x1 texture, an empty clip or object.
        static Object Placeholder(Type type, string name)
        {
            if (type == null || type == typeof(GameObject))
            {
                var go = new GameObject(name);
                EngineLoop.GameObjects.Remove(go);
                return go;
            }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return Texture2D.Placeholder(name);
            if (type == typeof(Sprite)) return Sprite.Placeholder(name);
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 0, 1, 44100, false);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
