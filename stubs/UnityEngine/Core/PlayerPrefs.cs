// Stand-in for Unity's UnityEngine.PlayerPrefs: keys kept in memory and written by Save (and at quit) to a JSON file
// in PlayerPrefs.Folder, a setting (environment GUN_PREFS_DIR, else Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string folder;

        public static string Folder
        {
            get { return folder ?? Environment.GetEnvironmentVariable("GUN_PREFS_DIR") ?? Application.persistentDataPath; }
            set { folder = value; values = null; }
        }

        static string FilePath { get { return Path.Combine(Folder, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) Reload();
                return values;
            }
        }

        /// Forgets unsaved changes and reads the saved file again, as a restarted player would.
        public static void Reload()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            var saved = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
            foreach (var pair in saved ?? new Dictionary<string, Entry>())
                values[pair.Key] = pair.Value.t == "i" ? (object)int.Parse(pair.Value.v) : pair.Value.t == "f" ? (object)float.Parse(pair.Value.v, System.Globalization.CultureInfo.InvariantCulture) : pair.Value.v;
        }

        class Entry
        {
            public string t;
            public string v;
        }

        public static void Save()
        {
            var saved = new Dictionary<string, Entry>();
            foreach (var pair in Values)
                saved[pair.Key] = new Entry
                {
                    t = pair.Value is int ? "i" : pair.Value is float ? "f" : "s",
                    v = pair.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture),
                };
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved, Formatting.Indented));
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
    }
}
