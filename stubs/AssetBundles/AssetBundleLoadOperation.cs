// Stand-in for the operations of Unity's AssetBundleManager sample: yieldable IEnumerators that run until IsDone().
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool IsDone();
    }

    /// An asset load: there is no bundle server, so the asset is a blank placeholder named after it, ready at once.
    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly Object asset;

        public AssetBundleLoadAssetOperation(Object asset) { this.asset = asset; }

        public override bool IsDone() { return true; }

        public T GetAsset<T>() where T : Object { return asset as T; }
    }

    /// A bundled scene: loads through SceneManager (the engine's scene hook makes its objects).
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly AsyncOperation request;

        public AssetBundleLoadLevelOperation(string levelName, bool isAdditive, bool allowSceneActivation)
        {
            request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            request.allowSceneActivation = allowSceneActivation;
        }

        public override bool IsDone() { return request.isDone; }
    }
}
