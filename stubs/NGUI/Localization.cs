// Stand-in for NGUI's Localization (the game's customised one): keys looked up in the CSV Resources/Localization
// (first row KEY,English,...), extended by the game's own JSON; switching language sends OnLocalize to every object.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    public delegate void OnLocalizeNotification();

    public static OnLocalizeNotification onLocalize;
    public static bool localizationHasBeenSet;
    public static bool useSystemFont;

    private static Dictionary<string, string[]> mDict = new Dictionary<string, string[]>();
    private static string[] mLanguages;
    private static string mLanguage;
    private static int mIndex;
    private static bool mLoaded;

    // Every row by key, values one per language; the "KEY" row holds the language names.
    public static Dictionary<string, string[]> mDictionary
    {
        get { Load(); return mDict; }
        set { mLoaded = true; mDict = value ?? new Dictionary<string, string[]>(); }
    }

    public static string[] knownLanguages
    {
        get { Load(); return mLanguages; }
        set { mLanguages = value; }
    }

    public static string language
    {
        get { return mLanguage; }
        set
        {
            if (mLanguage == value) return;
            mLanguage = value;
            if (onLocalize != null) onLocalize();
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
                if (t.parent == null) t.gameObject.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public static bool Exists(string key)
    {
        return key != null && mDictionary.ContainsKey(key);
    }

    // A missing key comes back as the key; with unusedTextAsDefault an empty translation falls back to the first language.
    public static string Get(string key, bool unusedTextAsDefault = false)
    {
        string[] vals;
        if (string.IsNullOrEmpty(key) || !mDictionary.TryGetValue(key, out vals)) return key;
        // A language the data doesn't know keeps the last known one (the first until one is chosen), as NGUI does.
        int index = mLanguages != null && mLanguage != null ? System.Array.IndexOf(mLanguages, mLanguage) : -1;
        if (index >= 0) mIndex = index;
        else index = mIndex;
        string text = index < vals.Length ? vals[index] : null;
        if (string.IsNullOrEmpty(text) && unusedTextAsDefault && vals.Length > 0) text = vals[0];
        return text ?? key;
    }

    private static void Load()
    {
        if (mLoaded) return;
        mLoaded = true;
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null) return;
        List<List<string>> rows = ReadCsv(asset.text);
        if (rows.Count == 0) return;
        mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        mDict["KEY"] = mLanguages;
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (string.IsNullOrEmpty(row[0])) continue;
            string[] values = new string[mLanguages.Length];
            for (int i = 0; i < values.Length; ++i)
                values[i] = i + 1 < row.Count ? row[i + 1].Replace("\\n", "\n") : string.Empty;
            mDict[row[0]] = values;
        }
        localizationHasBeenSet = true;
    }

    // Comma-separated rows; a quoted field may hold commas, newlines and doubled quotes.
    private static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> fields = new List<string>();
        StringBuilder sb = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') sb.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') sb.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',')
            {
                fields.Add(sb.ToString());
                sb.Length = 0;
            }
            else if (c == '\n')
            {
                fields.Add(sb.ToString());
                sb.Length = 0;
                rows.Add(fields);
                fields = new List<string>();
            }
            else if (c != '\r' && c != '\uFEFF') sb.Append(c);
        }
        if (sb.Length > 0 || fields.Count > 0)
        {
            fields.Add(sb.ToString());
            rows.Add(fields);
        }
        return rows;
    }
}
