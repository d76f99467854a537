// Stand-in for Unity's UnityEngine.Resources: files embedded from the game's Resources folder, assets handed in by path, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        const string Prefix = "Resources/";
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        // Stand-in hook: the Player or a test hands in the asset found at a path (a prefab, a config object...).
        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // A registered asset, then an embedded file, then a blank placeholder for art; otherwise null as for a missing asset.
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (registered.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset)) { return asset; }
            string key = systemTypeInstance.FullName + ":" + path;
            if (loaded.TryGetValue(key, out asset) && asset != null) { return asset; }
            asset = FromFile(path, systemTypeInstance) ?? Placeholder(AssetName(path), systemTypeInstance);
            if (asset != null) { loaded[key] = asset; }
            return asset;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        // Every registered asset and embedded file of the type in the folder and below it.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = path.Trim('/');
            folder = folder.Length == 0 ? "" : folder + "/";
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string p in registered.Keys) { if (p.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) { paths.Add(p); } }
            foreach (string name in EmbeddedNames())
            {
                string p = name.Substring(Prefix.Length);
                int dot = p.LastIndexOf('.');
                if (dot > p.LastIndexOf('/')) { p = p.Substring(0, dot); }
                if (p.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) { paths.Add(p); }
            }
            // Each call builds new objects from the embedded files and does not use the loaded
            // cache, so Load and LoadAll of one path give different objects; in Unity they give
            // the same asset.
            return paths.Select(p => registered.ContainsKey(p) && systemTypeInstance.IsInstanceOfType(registered[p]) ? registered[p] : FromFile(p, systemTypeInstance))
                .Where(a => a != null).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (string key in loaded.Where(kv => kv.Value == assetToUnload).Select(kv => kv.Key).ToList()) { loaded.Remove(key); }
        }

        // Forgets what was loaded; later loads give new objects.
        public static AsyncOperation UnloadUnusedAssets()
        {
            loaded.Clear();
            return new ResourceRequest(null);
        }

        static string AssetName(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        static IEnumerable<string> EmbeddedNames()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => SafeNames(a)).Where(n => n.StartsWith(Prefix, StringComparison.Ordinal));
        }

        static string[] SafeNames(Assembly a)
        {
            try { return a.GetManifestResourceNames(); }
            catch (NotSupportedException) { return new string[0]; }
        }

        // The embedded file "Resources/<path>.<ext>" read as the type asked for, if it can be.
        static Object FromFile(string path, Type type)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic))
            {
                foreach (string name in SafeNames(a))
                {
                    if (!name.StartsWith(Prefix + path + ".", StringComparison.OrdinalIgnoreCase)) { continue; }
                    string ext = name.Substring(Prefix.Length + path.Length + 1);
                    if (ext.Contains("/")) { continue; }
                    byte[] bytes;
                    using (Stream s = a.GetManifestResourceStream(name))
                    using (var ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        bytes = ms.ToArray();
                    }
                    string assetName = AssetName(path);
                    if (type.IsAssignableFrom(typeof(TextAsset)) && (type == typeof(TextAsset) || !IsImage(ext)))
                    {
                        return new TextAsset(bytes) { name = assetName };
                    }
                    // Only TextAsset and Texture2D are made from files: a Sprite request finds
                    // nothing here, and Load falls back to a blank placeholder sprite, whereas
                    // Unity returns the sprite of an image imported as one.
                    if (type.IsAssignableFrom(typeof(Texture2D)) && IsImage(ext))
                    {
                        Texture2D t = new Texture2D(1, 1) { name = assetName };
                        // The result of LoadImage is not checked: JPG data, or a PNG kind Png
                        // cannot read, leaves a blank 1x1 texture, while Unity loads the image's
                        // real pixels.
                        t.LoadImage(bytes);
                        return t;
                    }
                }
            }
            return null;
        }

        static bool IsImage(string ext)
        {
            return ext.Equals("png", StringComparison.OrdinalIgnoreCase) || ext.Equals("jpg", StringComparison.OrdinalIgnoreCase);
        }

        static Object Placeholder(string name, Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture)) { return Texture2D.Placeholder(name); }
            if (type == typeof(Sprite)) { return Sprite.Placeholder(name); }
            if (type == typeof(AudioClip)) { return AudioClip.Create(name, 0, 1, 44100, false); }
            if (type == typeof(Material)) { return new Material(Shader.Find("Standard")) { name = name }; }
            return null;
        }
    }

    // A load that is done at once.
    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
            Finish();
        }

        public Object asset { get; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text ?? "")) { }

        internal TextAsset(byte[] bytes) { data = bytes; }

        public byte[] bytes { get { return (byte[])data.Clone(); } }

        // The bytes as UTF-8, without a byte-order mark.
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    public class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }
    }
}
