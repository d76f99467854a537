using System;
using UnityEngine;




namespace Galnovia
{
	/// <summary>
	/// Only handler for knowing what keys are being used within the game on Playerprefs.
	/// It keeps and updates the currenlty used keys into Playerprefs to access this info when needed. 
	/// This way PersistentData class can store its values without loosing the info of what keys are in use on PlayerPrefs .
	/// </summary>
	static class AllKeysData
	{
		/// <summary>
		/// Capacity grows in steps of 100 slots, for example 3 loaded keys give arrays of length
		/// 103.
		/// </summary>
		private const int					KEYS_COUNT_INCREASE	    = 100;	// How many extra keys we increase the array for using Resize ( trying no to use the slow dynamic new List<>() );
		private const string				ALL_KEYS_KEY		    = "PersistentDataAllKeys";
        /// <summary>
        /// Postfix layout: '_' + type char + optional 'e'. For example "coins" as an encrypted int
        /// becomes "coins_ie".
        /// </summary>
        private static readonly char[]      ALL_VAR_TYPES_POSTFIXES = { TYPE_INT, TYPE_FLOAT, TYPE_STRING, TYPE_BOOL, TYPE_LONG };
        

		/// <summary>
		/// The index is saved as one PlayerPrefs string, so base keys containing ';' would split
		/// wrongly on load.
		/// </summary>
		private const string				KEYS_SEPARATOR		= ";";
		private const char					POSTFIX_SEPARATOR	= '_';	// Because playerprefs can't add multiple data under the same key but different type ( Thanks playerprefs ...), we need to add a _ essentially making it a different key. either if it was encrypted or not, which is also necessary to know because we need to load it with the same method it was added isn't?
		private const char					KEY_ENCRYPTED		= 'e';	// Even if ObscuredPrefs wasn't enough to keep track if it's encrypted or not , it's done so from the get go, storing it here too just in case. And doesn't hurt
		private const char					TYPE_INT			= 'i';
		private const char					TYPE_FLOAT			= 'f';	// Same as above, double check it's the kind of variable requested
		private const char					TYPE_STRING			= 's';
		private const char					TYPE_BOOL			= 'b';
        private const char					TYPE_LONG			= 'l';
		
		
		/// <summary>
		/// These four arrays are parallel. Only slots before _numKeys are valid; the rest is spare
		/// capacity.
		/// </summary>
		private static string[]				_fullKeys;
		private static string[]				_baseKeys;
		private static VarType[]			_keysTypes;
		private static bool[]				_keysEncrypted;
		private static string				_fullKeysString;
		
		private static int					_numKeys = 0;
		private static int					_arrayLengths;
		
		private static bool					_initialized	= false;
		/// <summary>
		/// Shared scratch index overwritten by every lookup.
		/// </summary>
		private static int					_index;


		
		
		
		/////  PUBLIC /////
		
		/// <summary>
		/// CALL BEFORE ANY OTHER AllKeysData METHOD!! 
		/// </summary>
		public static void Initialize()
		{
			if( _initialized )
			{
				return;
			}
			GetAllDataKeys();
			_initialized = true;
		}
		
		/// <summary>
		/// Adds a new key to the tracking list.
		/// </summary>
		/// <param name="baseKey">The playerprefs key itself</param>
		/// <param name="varType">Type of variable</param>
		/// <param name="encrypted">Whether or not the variable is encrypted ( to be saved with ObscuredPrefs , if false , saved as normal playerprefs )</param>
        public static string AddKey( string baseKey, VarType varType, bool encrypted )
		{
			if( ! _initialized )
			{
				Initialize();
			}
            // The same base key with a different type or encryption flag gives a different full
            // key, so it is added as a separate entry.
            string undorthodoxKey = baseKey + GetPostfixFor( varType, encrypted ); 
			_index = GetFullKeyIndex( undorthodoxKey );
			if( _index < 0 )
			{
				// Add it
				_fullKeysString = ( _fullKeysString == string.Empty ? undorthodoxKey : _fullKeysString + KEYS_SEPARATOR + undorthodoxKey );
				// The index string is persisted before the arrays are updated.
				SaveAllDataKeys();
			
				if( _numKeys >= _arrayLengths )
				{
					ResizeArrays();
				}
				
                _fullKeys[ _numKeys ] = undorthodoxKey;
				_baseKeys[ _numKeys ] = baseKey;
				_keysTypes[ _numKeys ] = varType;
				_keysEncrypted[ _numKeys ] = encrypted;
				++ _numKeys;
                return undorthodoxKey;
			}
		    return undorthodoxKey;
		}
		
		/// <summary>
		/// Removes the key from the tracking list.
		/// </summary>
		/// <param name="baseKey">The playerprefs key to remove</param>
        public static string RemoveKey( string baseKey )
		{
			if( ! _initialized )
			{
				Initialize();
			}
            string            fullKey = string.Empty;
            _index = GetBaseKeyIndex( baseKey );
            // A failed lookup returns an empty string, which callers read as not tracked.
            if( _index >= _numKeys || _index < 0 )
            {
                // No key found
                return fullKey;
            }
		    
		    fullKey = _fullKeys[ _index ];
		    // Swap-remove: the last entry fills the gap, so entry order is not kept.
		    -- _numKeys;
		    _fullKeys[ _index ] = _fullKeys[ _numKeys ];
		    _fullKeys[ _numKeys ] = null;
		    
		    _baseKeys[ _index ] = _baseKeys[ _numKeys ];
		    _baseKeys[ _numKeys ] = null;
		    
		    _keysTypes[ _index ] = _keysTypes[ _numKeys ];
		    _keysTypes[ _numKeys ] = VarType.none;
		    
		    _keysEncrypted[ _index ] = _keysEncrypted[ _numKeys ];
		    
		    
		    

		    System.Collections.Generic.List<string>		fullKeysList = new System.Collections.Generic.List<string>( _fullKeys );
		    // Rebuilding the string from the trimmed arrays keeps the saved index in step with
		    // them.
		    fullKeysList = fullKeysList.GetRange( 0, _numKeys );
		    _fullKeysString = string.Join( KEYS_SEPARATOR, fullKeysList.ToArray() );
		    SaveAllDataKeys();
            return fullKey;
		}



		public static bool ContainsFullKey( string fullKey )
		{
			if( ! _initialized )
			{
				Initialize();
			}
			return GetFullKeyIndex( fullKey ) > -1;
		}


		public static bool ContainsBaseKey( string baseKey )
		{
			if( ! _initialized )
			{
				Initialize();
			}
			return GetBaseKeyIndex( baseKey ) > -1;
		}
		

		public static VarType GetVarTypeOf( string fullKey )
		{
            // Reads the character right after the last '_'. A key without '_' uses index 0 instead
            // of throwing.
            return Character2VarType( fullKey[ fullKey.LastIndexOf( POSTFIX_SEPARATOR ) +1	 ] );
		}

		
		public static bool IsFullKeyEncrypted( string fullKey )
		{
		    // An int key ending in 'e' but without a type postfix would also count as encrypted;
		    // tracked keys always carry the postfix.
		    return fullKey[ fullKey.Length - 1 ].Equals( KEY_ENCRYPTED );
		}


		public static string GetFullKeyFor( string baseKey )
		{
			if( ! _initialized )
			{
				Initialize();
			}
			_index = GetBaseKeyIndex( baseKey );

            // An empty string means the base key is not tracked.
            return _index >= 0 ? _fullKeys[ _index ] : string.Empty;
		}
		
		
		public static int GetNumKeys()
		{
			if( ! _initialized )
			{
				Initialize();
			}
			return _numKeys;
		}

        public static string[] GetAllFullKeys()
        {
            if( ! _initialized )
            {
                Initialize();
            }
            return _fullKeys;
        }
		
		public static VarType[] GetAllVarTypes()
		{
			if( ! _initialized )
			{
				Initialize();
			}
			return _keysTypes;
		}
		
		public static bool[] GetAllEncryptedFlags()
		{
			if( ! _initialized )
			{
				Initialize();
			}
			return _keysEncrypted;
		}

        public static string ExtractBaseKeyFrom( string fullKey )
		{
            // Throws on a key without '_'; base keys may contain '_' because the last one is used.
            return fullKey.Substring( 0, fullKey.LastIndexOf( POSTFIX_SEPARATOR ) );
		}
		
		
		public static void RemoveAll()
		{
		    _fullKeysString = string.Empty;
		    SaveAllDataKeys();
		    GetAllDataKeys();
		}


		
		///// PRIVATE /////
		
		
		private static void GetAllDataKeys()
		{
			_fullKeysString = PlayerPrefs.GetString( ALL_KEYS_KEY, string.Empty );
			// Empty segments are dropped, so an empty stored index loads zero keys.
			_fullKeys =  _fullKeysString.Split( new[ ]{ KEYS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries );
		    
		    _numKeys = _arrayLengths = _fullKeys.Length;
		    _baseKeys = new string[ _numKeys ];
		    _keysTypes = new VarType[ _numKeys ];
		    _keysEncrypted = new bool[ _numKeys ];
		    string            currentKey;
		    for( int i = 0; i < _numKeys; ++i )
		    {
		        currentKey = _fullKeys[ i ];
                _baseKeys[ i ] = currentKey.Substring( 0, currentKey.LastIndexOf( POSTFIX_SEPARATOR ) );
		        _keysTypes[ i ] = GetVarTypeOf( currentKey );
		        _keysEncrypted[ i ] = IsFullKeyEncrypted( currentKey );
		    }
		    // Leaves 100 spare slots beyond the loaded keys.
		    ResizeArrays();
		}
		
		
		private static void SaveAllDataKeys()
		{
		    PlayerPrefs.SetString( ALL_KEYS_KEY, _fullKeysString );
		}


        private static int GetFullKeyIndex( string fullKey )
		{
		    _index = 0;
		    while( _index < _numKeys )
		    {
		        if( fullKey.Equals( _fullKeys[ _index ] ) )
		        {
		            return _index;
		        }
		        ++_index;
		    }
		    return -1;
		}


        private static int GetBaseKeyIndex( string baseKey )
		{
		    _index = 0;
		    while( _index < _numKeys )
		    {
		        if( baseKey.Equals( _baseKeys[ _index ] ) )
		        {
		            return _index;
		        }
		        ++_index;
		    }
		    return -1;
		}
		
		
		private static string GetPostfixFor( VarType varType, bool encrypted )
		{
			if( encrypted )
			{
				return string.Format( "{0}{1}{2}", POSTFIX_SEPARATOR, VarType2Charcater( varType), KEY_ENCRYPTED );
			}
			return string.Format( "{0}{1}", POSTFIX_SEPARATOR, VarType2Charcater( varType ) );
		}
		
		
		private static void ResizeArrays()
		{
			_arrayLengths += KEYS_COUNT_INCREASE;
			Array.Resize<string>( ref _fullKeys, _arrayLengths );
			Array.Resize<string>( ref _baseKeys, _arrayLengths );
			Array.Resize<VarType>( ref _keysTypes, _arrayLengths );
			Array.Resize<bool>( ref _keysEncrypted, _arrayLengths );
		}
		
		private static char VarType2Charcater( VarType varType )
		{
			switch( varType )
			{
				case VarType.intType:    return TYPE_INT;
				case VarType.floatType:  return TYPE_FLOAT;
				case VarType.stringType: return TYPE_STRING;
				case VarType.boolType:   return TYPE_BOOL;
                case VarType.longType:   return TYPE_LONG;
                // '@' maps back to VarType.none when the key is read again.
                default:              return '@';
			}
		}
		
		private static VarType Character2VarType( char typeCharacter )
		{
			switch( typeCharacter )
			{
				case TYPE_INT:    return VarType.intType;
				case TYPE_FLOAT:  return VarType.floatType;
				case TYPE_STRING: return VarType.stringType;
				case TYPE_BOOL:   return VarType.boolType;
                case TYPE_LONG:   return VarType.longType;
                default:          return VarType.none;
			}
		}
	}
}
