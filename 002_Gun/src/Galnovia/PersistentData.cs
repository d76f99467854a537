using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
namespace Galnovia
{
	/// <summary>
	/// Enhanced PlayerPrefs wrapper for Unity Engine ( From newer versions ).
	/// You can easily select which playerPrefs you want to encrypt with CodeStage's anti cheat ObscuredPrefs
	/// </summary>
	public static class PersistentData
	{
		/// <summary>
		/// How a getter treats an untracked key that already has a stored value: move it into
		/// encrypted storage, move it into plain storage, or keep it in whichever store it is found
		/// in.
		/// </summary>
		public enum StartTrackMode
		{
			encrypted		= 0,
			notEncrypted	= 1,
			dont			= 2
		}

		/// <summary>
		/// Not enforced by any code in this class.
		/// </summary>
		public const int		MAX_KEY_LENGTH		    = 40;
		/// <summary>
		/// Not enforced here; callers can compare against GetLastTimeDataWasChanged to throttle
		/// their own writes.
		/// </summary>
		public const float		MIN_READ_WRITE_INTERVAL	= .04f;	// MIN_INTERVAL RECOMMENDED: .04 SECONDS (25 READS - WRITES X SEC)
		
		
		
		// COMPATIBILITY CONST
		
		private const int		DEFAULT_INT		        = 0;
		private const float		DEFAULT_FLOAT	        = 0;
		private const string	DEFAULT_STRING	        = "";
		private const bool		DEFAULT_BOOL	        = false;
        private const long      DEFAULT_LONG            = 0;
        
        private const int       NUM_FORBIDDEN_CHARS     = 6;
        /// <summary>
        /// Paired by index with CHARS_TO_REPLACE_FORBIDDEN; both arrays must keep
        /// NUM_FORBIDDEN_CHARS entries in the same order.
        /// </summary>
        private static readonly string[] FORBIDDEN_CHARS = { "/", ".", "#", "$", "[", "]"};
	    private static readonly string[] CHARS_TO_REPLACE_FORBIDDEN = { "%_s", "%_d", "%_h", "%_m", "%_lb", "%_rb"};
		
		// STATIC MEMBERS
		
        private static float                     _lastChangeTime =	-1;
	    /// <summary>
	    /// Shared scratch slot overwritten by nearly every public call, so these methods are not
	    /// reentrant or thread safe.
	    /// </summary>
	    private static string				    _fullKey;
        private static string[]                  _allKeys;
        private static VarType[]                _allTypes;
        private static bool[]                   _allEncryptedFlags;
	    /// <summary>
	    /// Rebuilt as a new dictionary on every GetWholeSavedData call; the returned reference
	    /// stays valid after the next call.
	    /// </summary>
	    private static Dictionary<string, object> _wholeSavedData;
        private static Dictionary<string, object> _cachedData;
	    /// <summary>
	    /// Remembers keys found in neither store so later reads skip the HasKey lookups. An entry
	    /// is never removed here, not even when the key is later set, but a set key is tracked and
	    /// the tracked branch runs first.
	    /// </summary>
	    private static List<string>             _keysNeverSaved = new List<string>();
	    private static bool                     _cacheAllData				= false;
		
		
		/// <summary>
		/// Whether to save all the data into a static cache to avoid Playerprefs read/writes every time
		/// </summary>
		public static bool CacheAllData
		{
			get { return _cacheAllData; }
			set { _cacheAllData = value; }
		}
		
		
		
		///// PUBLIC METHODS /////
		
		/// <summary>
		/// Initializes all playerprefs and ObscuredPrefs enhanced functionality.
		/// Call once only at the start of the Main menu Scene
		/// </summary>
		public static void Initialize()
		{
		    AllKeysData.Initialize();
		}		
		
		
        /// <summary>
        /// Tracked keys read straight from their recorded store. An untracked key found on disk is
        /// adopted into tracking, and moved between stores if startTrackAs asks for the other one.
        /// With dont, it stays where it was found.
        /// </summary>
        public static string GetString( string key, string defaultValue = DEFAULT_STRING, StartTrackMode startTrackAs = StartTrackMode.encrypted )
		{
		    _fullKey = AllKeysData.GetFullKeyFor( key );
            if( !string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is being tracked
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    return ObscuredPrefs.GetString( key, defaultValue );
                }
                return PlayerPrefs.GetString( key, defaultValue );
            }


			// Only reached for untracked keys, because the tracked check above returns first.
			if( _keysNeverSaved.Contains( key ) )	// Don't need to look this up as we already know this key wasn't saved before
			{
                return defaultValue;
			}
			
			string            originalValue = defaultValue;
            if( ObscuredPrefs.HasKey( key ) )
            {

                originalValue = ObscuredPrefs.GetString( key );
                if( startTrackAs == StartTrackMode.notEncrypted )
                {
                    // Move it to normal one
                    ObscuredPrefs.DeleteKey( key );
                    PlayerPrefs.SetString( key, originalValue );
                    AllKeysData.AddKey( key, VarType.stringType, false );
                }
                else
                {
                    // Continue tracking as encrypted
                    AllKeysData.AddKey( key, VarType.stringType, true );
                }
            }
            else if( PlayerPrefs.HasKey( key ) )
            {
                originalValue = PlayerPrefs.GetString( key );
                if( startTrackAs == StartTrackMode.encrypted )
                {
                    // Move it to encrytped one
                    PlayerPrefs.DeleteKey( key );
                    ObscuredPrefs.SetString( key, originalValue );
                    AllKeysData.AddKey( key, VarType.stringType, true );
                }
                else
                {
                    // Continue traking as normal
                    AllKeysData.AddKey( key, VarType.stringType, false );
                }
            }
			else
			{
				// The default is returned, but the key is not written or tracked.
				_keysNeverSaved.Add( key );
			}
	        return originalValue;
		}
		
		public static void SetString( string key, string value, bool encrypt = true )
		{
            // Registers the key before writing, so the index already lists it even if the write
            // fails. A key tracked under another type or encryption gets a second entry with a
            // different postfix.
            _fullKey = AllKeysData.AddKey( key, VarType.stringType, encrypt );
		    
            if( encrypt )
            {
                ObscuredPrefs.SetString( key, value );
            }
            else
            {
                PlayerPrefs.SetString( key, value );
            }
		    
            if( _cacheAllData )
            {
                // The cache is keyed by full key (for example "score_ie") so FlushCachedData can
                // recover the type and encryption flag from it.
                SaveToCache( _fullKey, value );
            }
			
            // Unscaled time since startup, so this stays correct while timeScale is 0.
            _lastChangeTime =  Time.realtimeSinceStartup;
        }
		
		public static float GetFloat( string key, float defaultValue = DEFAULT_FLOAT, StartTrackMode startTrackAs = StartTrackMode.encrypted  )
		{
		    _fullKey = AllKeysData.GetFullKeyFor( key );
            if( !string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is being tracked
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    return ObscuredPrefs.GetFloat( key, defaultValue );
                }
                return PlayerPrefs.GetFloat( key, defaultValue );
            }
		    

			if( _keysNeverSaved.Contains( key ) )	// Don't need to look this up as we already know this key wasn't saved before
			{
                return defaultValue;
			}
			
            float             originalValue = defaultValue;
		    if( ObscuredPrefs.HasKey( key ) )
            {

                originalValue = ObscuredPrefs.GetFloat( key );
                if( startTrackAs == StartTrackMode.notEncrypted )
                {
                    // Move it to normal one
                    ObscuredPrefs.DeleteKey( key );
                    PlayerPrefs.SetFloat( key, originalValue );
                    AllKeysData.AddKey( key, VarType.floatType, false );
                }
                else
                {
                    // Continue tracking as encrypted
                    AllKeysData.AddKey( key, VarType.floatType, true );
                }
            }
            else if( PlayerPrefs.HasKey( key ) )
            {
                originalValue = PlayerPrefs.GetFloat( key );
                if( startTrackAs == StartTrackMode.encrypted )
                {
                    // Move it to encrytped one
                    PlayerPrefs.DeleteKey( key );
                    ObscuredPrefs.SetFloat( key, originalValue );
                    AllKeysData.AddKey( key, VarType.floatType, true );
                }
                else
                {
                    // Continue traking as normal
                    AllKeysData.AddKey( key, VarType.floatType, false );
                }
            }
			else
			{
				_keysNeverSaved.Add( key );
			}
	        return  originalValue;
		}
		
		public static void SetFloat( string key, float value, bool encrypt = true )
		{
            _fullKey = AllKeysData.AddKey( key, VarType.floatType, encrypt );
		    
            if( encrypt )
            {
                ObscuredPrefs.SetFloat( key, value );
            }
            else
            {
                PlayerPrefs.SetFloat( key, value );
            }
		    
            if( _cacheAllData )
            {
                SaveToCache( _fullKey, value );
            }
			
            _lastChangeTime =  Time.realtimeSinceStartup;			
		}

        public static int GetInt( string key, int defaultValue = DEFAULT_INT, StartTrackMode startTrackAs = StartTrackMode.encrypted )
        {
            _fullKey = AllKeysData.GetFullKeyFor( key );
            if( !string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is being tracked
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    return ObscuredPrefs.GetInt( key, defaultValue );
                }
                return PlayerPrefs.GetInt( key, defaultValue );
            }
            

            if( _keysNeverSaved.Contains( key ) )	// Don't need to look this up as we already know this key wasn't saved before
            {
                return defaultValue;
            }
            
            int               originalValue = defaultValue;
            if( ObscuredPrefs.HasKey( key ) )
            {

                originalValue = ObscuredPrefs.GetInt( key );
                if( startTrackAs == StartTrackMode.notEncrypted )
                {
                    // Move it to normal one
                    ObscuredPrefs.DeleteKey( key );
                    PlayerPrefs.SetInt( key, originalValue );
                    AllKeysData.AddKey( key, VarType.intType, false );
                }
                else
                {
                    // Continue tracking as encrypted
                    AllKeysData.AddKey( key, VarType.intType, true );
                }
            }
            else if( PlayerPrefs.HasKey( key ) )
            {
                originalValue = PlayerPrefs.GetInt( key );
                if( startTrackAs == StartTrackMode.encrypted )
                {
                    // Move it to encrytped one
                    PlayerPrefs.DeleteKey( key );
                    ObscuredPrefs.SetInt( key, originalValue );
                    AllKeysData.AddKey( key, VarType.intType, true );
                }
                else
                {
                    // Continue traking as normal
                    AllKeysData.AddKey( key, VarType.intType, false );
                }
            }
            else
            {
                _keysNeverSaved.Add( key );
            }
            return  originalValue;
        }
        
        public static void SetInt( string key, int value, bool encrypt = true )
		{
            Debug.Log("+++ PersistentData.SetInt : " + key + " | " + value  + " | " + encrypt );
            _fullKey = AllKeysData.AddKey( key, VarType.intType, encrypt );
		    
            if( encrypt )
            {
                ObscuredPrefs.SetInt( key, value );
            }
            else
            {
                PlayerPrefs.SetInt( key, value );
            }
		    
            if( _cacheAllData )
            {
                SaveToCache( _fullKey, value );
            }
			
            _lastChangeTime =  Time.realtimeSinceStartup;
        }        

		/// <summary>
		/// Plain longs are stored as decimal strings, since PlayerPrefs only stores 32-bit ints.
		/// </summary>
		public static long GetLong( string key, long defaultValue = DEFAULT_LONG, StartTrackMode startTrackAs = StartTrackMode.encrypted  )
		{
            _fullKey = AllKeysData.GetFullKeyFor( key );
            if( !string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is being tracked
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    // Encrypted longs are under the hood stored as strings ( because they are over 32bits long )
                    return ObscuredPrefs.GetLong( key, defaultValue );
                }
                else
                {
                    // Unencrypted int are stored as strings , and they are over the 32bits long
                    if( !PlayerPrefs.HasKey( key ) )
                    {
                        return defaultValue;
                    }
                    long        resultint;
                    // If parsing fails, TryParse leaves resultint at 0, not defaultValue.
                    long.TryParse( PlayerPrefs.GetString( key, "0" ), out resultint );	//Only way to get the 64bit longs
                    return resultint;
                }
            }		    
		    
		    
			if( _keysNeverSaved.Contains( key ) )	// Don't need to look this up as we already know this key wasn't saved before
			{
                return defaultValue;
			}
			
            long              originalValue = defaultValue;
		    if( ObscuredPrefs.HasKey( key ) )
            {
                // Encrypted longs are under the hood stored as strings ( because they are over 32bits long )
                originalValue = ObscuredPrefs.GetLong( key, defaultValue );
                if( startTrackAs == StartTrackMode.notEncrypted )
                {
                    // Move it to normal one
                    ObscuredPrefs.DeleteKey( key );
                    // Stored as a decimal string to match how SetLong writes plain longs, for
                    // example 5000000000 becomes "5000000000".
                    PlayerPrefs.SetString( key, originalValue.ToString() );
                    AllKeysData.AddKey( key, VarType.longType, false );
                }
                else
                {
                    // Continue tracking as encrypted
                    AllKeysData.AddKey( key, VarType.longType, true );
                }
            }
            else if( PlayerPrefs.HasKey( key ) )
            {
                // The stored value was a string, because PlayerPrefs.SetString is the only plain
                // write SetLong uses.
                long.TryParse( PlayerPrefs.GetString( key, "0" ), out originalValue );			//Only way to get the 64bit longs
                if( startTrackAs == StartTrackMode.encrypted )
                {
                    // Move it to encrytped one
                    PlayerPrefs.DeleteKey( key );
                    ObscuredPrefs.SetLong( key, originalValue );
                    AllKeysData.AddKey( key, VarType.longType, true );
                }
                else
                {
                    // Continue traking as normal
                    AllKeysData.AddKey( key, VarType.longType, false );
                }
            }
			else
			{
				_keysNeverSaved.Add( key );
			}
	        return  originalValue;
		}
		
        public static void SetLong( string key, long value, bool encrypt = true )
		{
            _fullKey = AllKeysData.AddKey( key, VarType.longType, encrypt );
		    
            if( encrypt )
            {
                ObscuredPrefs.SetLong( key, value );
            }
            else
            {
                // DIRTY WAY TO STORE LONG + NOT REALLY SECURE CAUSE IT'S PLAIN STRING
                PlayerPrefs.SetString( key, value.ToString() );	//Only way to store 64bit ints
            }
		    
            if( _cacheAllData )
            {
                SaveToCache( _fullKey, value );
            }
			
            _lastChangeTime =  Time.realtimeSinceStartup;
        }

		public static bool GetBool( string key, bool defaultValue = DEFAULT_BOOL, StartTrackMode startTrackAs = StartTrackMode.encrypted  )
		{
            Debug.Log("+++ PersistentData.GetBool : " + key + " | " + defaultValue + " | " + startTrackAs );
            _fullKey = AllKeysData.GetFullKeyFor( key );
            if( !string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is being tracked
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    return ObscuredPrefs.GetBool( key, defaultValue );
                }
                // Plain bools are stored as ints, and only 1 reads as true; any other stored int
                // reads as false.
                return PlayerPrefs.GetInt( key, defaultValue ? 1 : 0 ) == 1;
            }
		    


			if( _keysNeverSaved.Contains( key ) )	// Don't need to look this up as we already know this key wasn't saved before
			{
                return defaultValue;
			}
			
            bool              originalValue = defaultValue;
		    if( ObscuredPrefs.HasKey( key ) )
            {

                // This reads the encrypted entry as a bool, matching how SetBool writes encrypted bools
                // with ObscuredPrefs.SetBool.
                originalValue = ObscuredPrefs.GetBool( key, defaultValue );
                if( startTrackAs == StartTrackMode.notEncrypted )
                {
                    // Move it to normal one
                    ObscuredPrefs.DeleteKey( key );
                    PlayerPrefs.SetInt( key, originalValue ? 1 : 0 );
                    AllKeysData.AddKey( key, VarType.boolType, false );
                }
                else
                {
                    // Continue tracking as encrypted
                    AllKeysData.AddKey( key, VarType.boolType, true );
                }
            }
            else if( PlayerPrefs.HasKey( key ) )
            {
                originalValue = PlayerPrefs.GetInt( key, defaultValue ? 1 : 0 ) == 1;
                if( startTrackAs == StartTrackMode.encrypted )
                {
                    // Move it to encrytped one
                    PlayerPrefs.DeleteKey( key );
                    ObscuredPrefs.SetBool( key, originalValue );
                    AllKeysData.AddKey( key, VarType.boolType, true );
                }
                else
                {
                    // Continue traking as normal
                    AllKeysData.AddKey( key, VarType.boolType, false );
                }
            }
			else
			{
				_keysNeverSaved.Add( key );
			}
	        return  originalValue;
		}

        public static void SetBool( string key, bool value, bool encrypt = true )
		{
            Debug.Log("+++ PersistentData.SetBool : " + key + " | " + value  + " | " + encrypt );
            _fullKey = AllKeysData.AddKey( key, VarType.boolType, encrypt );
		    
            if( encrypt )
            {
                ObscuredPrefs.SetBool( key, value );
            }
            else
            {
                PlayerPrefs.SetInt( key, value ? 1 : 0 );
            }
		    
            if( _cacheAllData )
            {
                SaveToCache( _fullKey, value );
            }
			
            _lastChangeTime =  Time.realtimeSinceStartup;
        }
		
		
		/// <summary>
		/// <para>Deletes the key ( stored into encrypted or normal playerprefs ).</para>
		/// <para>If the key isn't tracked, will delete the key from normal playerprefs or encrypted ones , whichever ( if at all )</para>
		/// </summary>
		/// <param name="key">Key.</param>
		public static void DeleteKey( string key )
		{
            // RemoveKey drops the key from the index first, and its returned full key tells which
            // store still holds the value.
            _fullKey = AllKeysData.RemoveKey( key );
            if( ! string.IsNullOrEmpty( _fullKey ) )
            {
                // The base key is the full key without its postfix, for example "score_ie" becomes
                // "score".
                string            undorthodoxKey = AllKeysData.ExtractBaseKeyFrom( _fullKey );
                if( AllKeysData.IsFullKeyEncrypted( _fullKey ) )
                {
                    ObscuredPrefs.DeleteKey( undorthodoxKey );
                }
                else
                {
                    PlayerPrefs.DeleteKey( undorthodoxKey );
                }

				_lastChangeTime =  Time.realtimeSinceStartup;
            }
            else
            {
                // Key not tracked , let's try getting it as it was saved in a page which didn't had PersistentData init
                if( PlayerPrefs.HasKey( key ) )
                {
                    PlayerPrefs.DeleteKey( key );
                    return;
                }
                ObscuredPrefs.DeleteKey( key );
            }
		}
		
		/// <summary>
		/// Deletes all data for the game ( Encrypted and normal saved)
		/// </summary>		
		public static void DeleteAll()
		{
            int       numKeys = AllKeysData.GetNumKeys();
            // These are the backing arrays, which may be longer than numKeys, so the loop stops at
            // numKeys.
            _allKeys = AllKeysData.GetAllFullKeys();
            _allEncryptedFlags = AllKeysData.GetAllEncryptedFlags();
			Debug.Log("DeleteAll() "+numKeys);
            string                  key;
		    bool                    encrypted;
            for( int i = 0; i <numKeys; ++i )
            {
                key = AllKeysData.ExtractBaseKeyFrom( _allKeys[i] );
                encrypted = _allEncryptedFlags[i];
                if( encrypted )
                {
                    ObscuredPrefs.DeleteKey( key );
                }
                else
                {
                    PlayerPrefs.DeleteKey( key );
                }
            }
		    // The index is cleared only after every listed value has been deleted. Data stored
		    // under untracked keys is left in place.
		    AllKeysData.RemoveAll();	
		    
		    
		}

		/// <summary>
		/// Returns true if the key is currently tracked by PersistentData
		/// </summary>
		/// <param name="key">The requesting key</param>
		/// <returns></returns>
		public static bool IsTracked( string key )
		{
			_fullKey = AllKeysData.GetFullKeyFor( key );
			return ! string.IsNullOrEmpty( _fullKey );
		}
		
		
		/// <summary>
		/// <para>Detects if the requested key is stored in any playerprefs (normal or encrypted ). </para>
		/// </summary>
		/// <param name="key">The requesting key</param>
		/// <returns></returns>
		public static bool	HasKey( string key )
		{
            // Untracked keys are looked up in both stores. Tracked keys are looked up only in the
            // store their flag names.
            _fullKey = AllKeysData.GetFullKeyFor( key );
            if( string.IsNullOrEmpty( _fullKey ) )
            {
                // Key is not being tracked ( Getting it old school wat!)
                if( ObscuredPrefs.HasKey( key ) )
                {
                    return true;
                }

                if( PlayerPrefs.HasKey( key ) )
                {
                    return true;
                }
                return false;
            }
            // Key is being tracked
            if( AllKeysData.IsFullKeyEncrypted(_fullKey) )
            {
                return ObscuredPrefs.HasKey( key );
            }
            return PlayerPrefs.HasKey( key );
		}
        


        /// <summary>
        /// Exported keys are full keys with the forbidden characters escaped, for example "a.b_f"
        /// becomes "a%_db_f", so SetDataImage can restore the type and encryption flag.
        /// </summary>
        public static Dictionary<string, object> GetWholeSavedData()
        {
            int         numKeys = AllKeysData.GetNumKeys();
            _allKeys = AllKeysData.GetAllFullKeys();
            _allTypes = AllKeysData.GetAllVarTypes();
            _allEncryptedFlags = AllKeysData.GetAllEncryptedFlags();
            _wholeSavedData = new Dictionary<string, object>();
            
            
            object                      loadedObject;
            string                      fullKey;
            string                      undorthodoxKey;
            VarType                     varType;
            bool                        encrypted;
            for( int i = 0; i < numKeys; ++i )
            {
                
                loadedObject = null;
                fullKey = _allKeys[i];
                undorthodoxKey = AllKeysData.ExtractBaseKeyFrom( fullKey );
		        encrypted = _allEncryptedFlags[i];

		        varType = _allTypes[i];
		        if( varType.Equals( VarType.floatType ) )
                {
                    // It's a float
                    if( encrypted )
                    {
                        loadedObject = ObscuredPrefs.GetFloat( undorthodoxKey, DEFAULT_FLOAT );
                    }
                    else
                    {
                        loadedObject = PlayerPrefs.GetFloat( undorthodoxKey, DEFAULT_FLOAT );
                    }
                }
                else if( varType.Equals( VarType.intType ) )
                {
                    // It's a int
                    if( encrypted )
                    {
                        loadedObject = ObscuredPrefs.GetInt( undorthodoxKey, DEFAULT_INT );
                    }
                    else
                    {
                        loadedObject = PlayerPrefs.GetInt( undorthodoxKey, DEFAULT_INT );
                    }
                }
                else if( varType.Equals( VarType.stringType ) )
                {
                    // It's a string
                    if( encrypted )
                    {
                        loadedObject = ObscuredPrefs.GetString( undorthodoxKey, DEFAULT_STRING );
                    }
                    else
                    {
                        loadedObject = PlayerPrefs.GetString( undorthodoxKey, DEFAULT_STRING );
                    }
                }
                else if( varType.Equals( VarType.boolType ) )
                {
                    // It's a bool
                    if( encrypted )
                    {
                        loadedObject = ObscuredPrefs.GetBool( undorthodoxKey, DEFAULT_BOOL );
                    }
                    else
                    {
                        // Plain bools are ints, and only 1 reads as true.
                        loadedObject = ( PlayerPrefs.GetInt( undorthodoxKey, DEFAULT_INT ) == 1 );
                    }
                }
                else if( varType.Equals( VarType.longType ) )
                {
                    // It's a Long
                    if( encrypted )
                    {
                        // Encrypted longs are under the hood stored as strings ( because they are over 32bits long )
                        loadedObject = ObscuredPrefs.GetLong( undorthodoxKey, DEFAULT_LONG );
                    }
                    else
                    {
                        // DIRTY WAY TO READ LONG + NOT REALLY SECURE CAUSE IT'S PLAIN STRING
                        // Unencrypted longs are stored as strings , and they are over the 32bits long
                        long        resultLong;
                        long.TryParse( PlayerPrefs.GetString( undorthodoxKey, "0" ), out resultLong );			//Only way to get the 64bit longs
                        loadedObject = resultLong;
                    }
                }
                else
                {
                    // Entries with an unknown type are left out of the export.
                    Debug.LogError( "Trying to get not handled PlayerPrefs type: " + varType );
                    continue;
                }
                
                if( loadedObject != null )
                {
                    _wholeSavedData.Add( ReplaceForbiddenCharacters( fullKey ), loadedObject );
                }
            }
            return _wholeSavedData;
        }


        /// <summary>
        /// Each entry key must be a full key with a type postfix. Values are converted to the type
        /// named in the postfix. A failing entry is skipped and its exception only logged; the rest of
        /// the image is still written.
        /// </summary>
        public static void SetDataImage( Dictionary<string, object> image )
        {
            Debug.Log( "----- STACK TRACE -----: " + StackTraceUtility.ExtractStackTrace() );
            Debug.Log("Setting data image... " );
            try
            {
                string            fullOrigianlKey;
                string            undorthodoxKey;
                VarType           keyType;
                bool              encrypted;
                foreach( var image_kvPair in image )
                {
                    try
                    {
                        // This reverses ReplaceForbiddenCharacters from GetWholeSavedData.
                        fullOrigianlKey = RestoreForbiddenChars( image_kvPair.Key );
                        undorthodoxKey = AllKeysData.ExtractBaseKeyFrom( fullOrigianlKey );   //When encrypting , it's stored with added _x ( where x is the varType prefix ) bcause PlayerPrefs (for some weird reason) doesn't supoort multiple data types for the same key LOL
                        keyType = AllKeysData.GetVarTypeOf( fullOrigianlKey );
                        encrypted = AllKeysData.IsFullKeyEncrypted( fullOrigianlKey );
                    
                        // The setter below calls AddKey again; the repeat finds the key already listed
                        // and adds nothing.
                        AllKeysData.AddKey( undorthodoxKey, keyType, encrypted );
                    
                        if( keyType.Equals( VarType.floatType ) )
                        {
                            // It's a float
                            Debug.Log("Float " + undorthodoxKey);
                            SetFloat( undorthodoxKey, Convert.ToSingle( image_kvPair.Value ), encrypted );
                        }
                        else if( keyType.Equals( VarType.intType ) )
                        {
                            // It's a int
                            Debug.Log("Int " + undorthodoxKey);
                            SetInt( undorthodoxKey, Convert.ToInt32( image_kvPair.Value ), encrypted );
                        }
                        else if( keyType.Equals( VarType.stringType ) )
                        {
                            // It's a string
                            Debug.Log("String" + undorthodoxKey);
                            // A string or bool value that is not already that exact type throws here,
                            // and the entry is skipped.
                            SetString( undorthodoxKey, ( string ) image_kvPair.Value, encrypted );
                        }
                        else if( keyType.Equals( VarType.boolType ) )
                        {
                            // It's a bool
                            Debug.Log("Bool" + undorthodoxKey);
                            SetBool( undorthodoxKey, (bool)image_kvPair.Value, encrypted );
                        }
                        else if( keyType.Equals( VarType.longType ) )
                        {
                            // It's a Long
                            Debug.Log("Long" + undorthodoxKey);
                            // A boxed int here throws InvalidCastException, because unboxing needs an
                            // exact long.
                            SetLong( undorthodoxKey, ( long ) image_kvPair.Value, encrypted );
                        }
                        else
                        {
                            Debug.LogError( "Trying to set not handled PlayerPrefs type: " + keyType );
                            continue;
                        }
                    }
                    catch( Exception e )
                    {
                        // A failing entry is logged and skipped, and the rest of the image is still written.
                        Debug.Log("ERROR SAVING DATA IMAGE: " + e );
                    }
                }
            }
            catch( Exception e )
            {
                Debug.Log("ERROR SAVING DATA IMAGE: " + e );
            }
        } 
        
        public static float GetLastTimeDataWasChanged()
        {
            return _lastChangeTime;
        }


        /// <summary>
        /// <para>Writes all cached data to Playerprefs.</para>
        /// </summary>
        /// <returns>True if successfull</returns>
        public static bool FlushCachedData()
        {
            if( _cachedData == null || _cachedData.Count == 0 )
            {
                return false;
            }

            // SetDataImage goes through the setters, which cache again while CacheAllData is on.
            // Passing a copy keeps that from changing the dictionary while it is being iterated.
            SetDataImage( new Dictionary<string, object>( _cachedData ) );
            // With caching on, this clears the entries the setters just re-added during the flush.
            _cachedData.Clear();
            return true;
        }


		public static void Save()
		{
			// Encrypted entries written with ObscuredPrefs end up in PlayerPrefs too; this flushes
			// everything to disk.
			PlayerPrefs.Save();
		}
		
		
		
		
		///// PRIVATE METHODS /////
		
		private static string RestoreForbiddenChars( string key )
	    {
	        string          forbiddenCharSurrogate = string.Empty;
	        // Surrogates are swapped back in array order; a key that already contained text like
	        // "%_d" before escaping would be altered.
	        for( int i = 0; i < NUM_FORBIDDEN_CHARS; ++i )
	        {
	            forbiddenCharSurrogate = CHARS_TO_REPLACE_FORBIDDEN[ i ];
	            if( key.Contains( forbiddenCharSurrogate ) )
	            {
	                key = key.Replace( forbiddenCharSurrogate, FORBIDDEN_CHARS[ i ] );
	            }
	        }
	        return key;
	    }
	
	    private static string ReplaceForbiddenCharacters( string key )
	    {
	        string          forbiddenChar = string.Empty;
	        for( int i = 0; i < NUM_FORBIDDEN_CHARS; ++i )
	        {
	            forbiddenChar = FORBIDDEN_CHARS[ i ];
	            if( key.Contains( forbiddenChar ) )
	            {
	                key = key.Replace( forbiddenChar, CHARS_TO_REPLACE_FORBIDDEN[ i ] );
	            }
	        }
	        return key;
	    }
	

        static void SaveToCache( string fullKey, object value )
        {
            if( _cachedData == null )
            {
                _cachedData = new Dictionary<string, object>();
            }
            if( _cachedData.ContainsKey( fullKey ) )
            {
                _cachedData[ fullKey ] = value;
            }
            else
            {
                _cachedData.Add(fullKey, value);
            }
        }
	}
}
