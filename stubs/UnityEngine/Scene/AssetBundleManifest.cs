// Stand-in for Unity's UnityEngine.AssetBundleManifest: bundle names with their hashes, as whoever builds the manifest adds them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, Hash128> hashes = new Dictionary<string, Hash128>();

        // Stand-in hook: adds a bundle to the manifest.
        public void AddAssetBundle(string assetBundleName, Hash128 hash) { hashes[assetBundleName] = hash; }

        public string[] GetAllAssetBundles() { return hashes.Keys.ToArray(); }

        // The bundle's hash; an invalid (zero) hash for a bundle not in the manifest.
        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Hash128 h;
            hashes.TryGetValue(assetBundleName, out h);
            return h;
        }
    }
}
