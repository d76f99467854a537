/*
 * Serializable string-to-string map stored as a list of key/value pairs. Each lookup scans the
 * list in order and uses the first pair whose key equals the given one. SetSpecialKeyValue
 * overwrites that pair's value or appends a new pair, and GetSpecialKeyValue returns null when no
 * key matches.
 */
using UnityEngine;

// Serializable Dictionary<String, String> implementation



	[System.Serializable]
    public class DictionaryStringString

	{
		[SerializeField] private System.Collections.Generic.List<DictionaryStringStringPair> contents = new System.Collections.Generic.List<DictionaryStringStringPair>();

		public bool HasSpecialKey(string key)
		{
			foreach (DictionaryStringStringPair item in contents)
			{
				if (item.Key == key)
					return true;
			}
			return false;
		}

		public string GetSpecialKeyValue(string key)
		{
			foreach (DictionaryStringStringPair item in contents)
			{
				if (item.Key == key)
					return item.Value;
			}
			return null;
		}

		public void SetSpecialKeyValue(string key, string value)
		{
			foreach (DictionaryStringStringPair item in contents)
			{
				if (item.Key == key)
				{
					item.Value = value;
					return;
				}
			}
			DictionaryStringStringPair newPair = new DictionaryStringStringPair();
			newPair.Key = key;
			newPair.Value = value;
			contents.Add(newPair);
		}

		[System.Serializable]
		public class DictionaryStringStringPair
		{
			public string Key = string.Empty;
			public string Value = string.Empty;
		}
	}
