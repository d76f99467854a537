using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Extender for Prime31 NGUI localization, that allows to have fully independent setup from main scene
/// -- create JSON file in resources,
/// -- Call extender right after NGUI localization initialization.
/// 
/// NGUI's localization does not support 2+ localization sources without modifications to NGUI.
/// So only workaround is to extend NGUIs dictionary.
/// 
/// If you use standard NGUI localization localization before new scene loads NGUI localization will clear up back to empty.
/// To initialize extended localization do the same as the normal localization :
/// Localization.language = Application.systemLanguage.ToString();
/// Also you need to initialize NGUI localization or Localization.Get() will fail.
/// </summary>
public static class LocalizationExtension
{
	public const string jsonFileName = "BuildInLocalization";

	/// <summary>
	/// Loads the bundled JSON from Resources; if the file is missing this does nothing and NGUI's
	/// dictionary is left untouched.
	/// </summary>
	public static void LoadJSONLocalization()
	{
		var resource = Resources.Load<TextAsset>(jsonFileName);
		if( resource != null )
		{
			LoadJSONLocalization( resource.text );
		}
	}

	/// <summary>
	/// Expects a top-level object mapping language name to an object of key/translation pairs; each
	/// language is merged into NGUI's existing dictionary rather than replacing it.
	/// </summary>
	public static void LoadJSONLocalization( string text )
	{
		// parse the file into a Dictionary
		var deserialized = JsonReader.Deserialize<Dictionary<string, object>>( text );

		var dict = Localization.mDictionary;

		// loop through each of the languages and build up the overall dictionary, extending if it's already there
		ExtendLocalization( dict, deserialized );

		// The "KEY" row holds the language names, so its array order defines each language's
		// column index in every other row.
		Localization.knownLanguages = dict["KEY"];
		Localization.localizationHasBeenSet = true;
		// Falls back to the first known language only when none was chosen before loading.
		if( string.IsNullOrEmpty( Localization.language ) )
			Localization.language = Localization.knownLanguages[0];
	}

	static void ExtendLocalization( Dictionary<string,string[]> dict, Dictionary<string,object> deserialized )
	{
		foreach( KeyValuePair<string, object> kv in deserialized )
		{
			var languageName = kv.Key;
			// A top-level "restrictions" entry, any case, is skipped and never becomes a language
			// column.
			if( string.IsNullOrEmpty( languageName ) || languageName.ToLower() == "restrictions" )
				continue;

			var languageKeys = kv.Value as Dictionary<string, object>;
			ExtendLanguage( dict, languageName, languageKeys );
		}
	}

	/// <summary>
	/// Adds or updates one language column. Every row must end up with as many entries as the "KEY"
	/// row, so a new language widens all rows by one.
	/// </summary>
	static void ExtendLanguage( Dictionary<string,string[]> dict, string languageName, Dictionary<string,object> languageKeys )
	{
		// if the language doesnt exist yet, we need to add it to all of the keys. If it already exists, we need to grab its index
		// all new languages need to be added at the end of the array
		int index = -1;
		string[] keys = null;
		if( dict.TryGetValue( "KEY", out keys ) )
		{
			// increase the size of the keys array by 1 for the new language
			for( int i = 0; i < keys.Length; i++ )
			{
				if( keys[i] == languageName )
				{
					index = i;
					break;
				}
			}

			// A new language is always appended, so existing column indices stay valid.
			if( index == -1 ) // create a new language
			{
				System.Array.Resize( ref keys, keys.Length + 1 );
				dict["KEY"] = keys; // make sure to set it back in the dict since keys is just a reference!
				index = keys.Length - 1;
				keys[index] = languageName; // make sure to set the language key
			}
		}
		else
		{
			keys = new string[1];
			index = 0;
			keys[index] = languageName;
			dict.Add( "KEY", keys );
		}


		// loop through each key in the dict, bump the array size if necessary and set the key -> translated value
		var keyCount = keys.Length;

		// first store the dict keys into a list so that we dont get an exception when we try to set the new dict values.
		// we use a copy of the keys so we don't get an exception during enumeration.
		var dictKeys = new List<string>( dict.Count );
		foreach( KeyValuePair<string, string[]> kv in dict )
			dictKeys.Add( kv.Key );

		// second, loop through the keys and check array length. Resize if necessary
		foreach( var k in dictKeys )
		{
			var values = dict[k];
			// Rows too short for the new column get the key name itself as the placeholder, so a
			// missing translation shows its key. Example: with 3 languages, row "ok" becomes
			// ["OK","Ok","ok"] before the new value is written.
			if( values.Length < keyCount )
			{
				System.Array.Resize( ref values, keyCount );
				values[keyCount - 1] = k;
				dict[k] = values;
			}
		}

		// lastly, loop through the languages keys in the file and set the value appropriately
		foreach( KeyValuePair<string, object> kv in languageKeys )
		{
			var keyName = kv.Key;
			var val = kv.Value.ToString();
			// Keys already present only have this language's column overwritten; other languages
			// keep their text.
			if( dict.ContainsKey( keyName ) )
			{
				var values = dict[keyName];
				values[index] = ParseValue( val );
			}
			else // if the keyName isnt in the dict, create it for all languages
			{
				// A key first seen here is filled with its own name for all languages, then this
				// language's slot is set.
				var values = new string[keyCount];
				for( var i = 0; i < keyCount; i++ )
					values[i] = keyName;
				values[index] = ParseValue( val );
				dict.Add( keyName, values );
			}
		}
	}

	/// <summary>
	/// Turns the literal escape sequences backslash-n and backslash-quote left in the text into a
	/// real newline and quote.
	/// </summary>
	static string ParseValue( string value )
	{
		return value.Replace( "\\n", "\n" ).Replace( "\\\"", "\"" );
	}
}
