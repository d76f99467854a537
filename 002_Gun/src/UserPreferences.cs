/*
 * Static access point for the player's saved settings, balances, counters and tuning values, plus
 * a few flags kept only in memory for the current session. Values live in three stores:
 * PersistentData (encrypted or plain entries), CodeStage ObscuredPrefs, and Unity PlayerPrefs.
 * Currency setters work out the change from the stored balance and turn it into spend or earn
 * events through Evt, lifetime totals and PiggyBank credit. The purchase helpers check the balance
 * in the item's currency and then subtract through those setters, so every purchase fires the same
 * events. Some getters cache their first read in a static field, using -1 to mean "not loaded
 * yet".
 */
using UnityEngine;
using System.Collections.Generic;
using Galnovia;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityHelpers;

/// <summary>
/// Provides access to saved user preferences such as money, etc...
/// </summary>
public static class UserPreferences {
	/// <summary>
	/// Held only in static memory and never written to storage, so it starts false on every launch.
	/// </summary>
	public static bool backToMenu = false;

	/// <summary>
	/// Event names passed to Evt.Dispatch by the consumable setters below; listeners must subscribe
	/// with the same strings.
	/// </summary>
	public struct Event{ 
		/// <summary>
		/// A static field assigned in the static constructor rather than a const, so unlike its
		/// siblings it is not a compile-time constant and cannot be used as a switch case label.
		/// The constructor runs before the field is first read.
		/// </summary>
		public static string SPOTTER_VALUE_CHANGED;
		public const string ADRENALINE_VALUE_CHANGED = "UserPreferences.AdrenalineValueChanged"; 
		public const string MEDKIT_VALUE_CHANGED = "UserPreferences.MedkitValueChanged"; 
		public const string GRENADE_VALUE_CHANGED = "UserPreferences.GrenadeValueChanged"; 
		static Event(){
			SPOTTER_VALUE_CHANGED = "UserPreferences.SpotterValueChanged";
		}
	};

	// keys for key-value storage
	private const string newSoftKey = "softCurrencyKey";
	/// <summary>
	/// Shared by HardCurrency and HardCurrencyNoPiggyBank, so both properties read and write one
	/// and the same balance.
	/// </summary>
	private const string newHardKey = "hardCurrencyKey";
	/// <summary>
	/// Backing key for XpCount, which UserRank also reads through that property.
	/// </summary>
	private const string xpCountKey = "xpCountKey";
	private const string worldNameKey = "worldNameKey";

	/// <summary>
	/// Stored in ObscuredPrefs and saved at once on each set; reads 0 when nothing has been stored.
	/// </summary>
	public static int QualitySetting
	{
		set{ObscuredPrefs.SetInt("qualitySetting", value); ObscuredPrefs.Save();}
		get{return ObscuredPrefs.GetInt("qualitySetting", 0);}
	}

	// Player controls customization
	public static ControlsType currentControlsType
	{
		// The enum is stored as its int value. Saving happens before the dispatch, so a listener
		// that reads currentControlsType in response already gets the new type.
		set{ObscuredPrefs.SetInt("controlsType", (int)value); ObscuredPrefs.Save(); Evt.Dispatch("controlsTypeChanged");}
		// Falls back to SWIPE until the player picks another type.
		get{return (ControlsType)ObscuredPrefs.GetInt("controlsType", (int)ControlsType.SWIPE);}
	}
	/// <summary>
	/// Preset sensitivity values; the getter below falls back to the low preset (0.15) when nothing
	/// is stored.
	/// </summary>
	public const float swipeSensitivityLowValue = 0.15f;
	public const float swipeSensitivityNormalValue = 0.2f;
	public const float swipeSensitivityHighValue = 0.3f;
	public static float SwipeSensitivity
	{
		// The event carries the new value, so listeners do not have to read the property again.
		set{ObscuredPrefs.SetFloat("swipeSensitivity", value); ObscuredPrefs.Save(); Evt<float>.Dispatch("swipeSensitivityChanged", value);}
		get{return ObscuredPrefs.GetFloat("swipeSensitivity", swipeSensitivityLowValue);}
	}

	// user transaction info
	public const float defaultHardCurrency = 0;
	/// <summary>
	/// The getter reads the encrypted float and caps it at maxCurrencyAmount, so a stored
	/// 2,000,000,000 reads as 1,000,000,000. If the read throws, the cap itself is returned.
	/// </summary>
	public static float HardCurrency
	{
		get 
		{
			try{
				return Mathf.Min(PersistentData.GetFloat(newHardKey, defaultHardCurrency, PersistentData.StartTrackMode.encrypted), maxCurrencyAmount);
			}catch(System.Exception){ //File access error. Just return max and avoid cheating
				return maxCurrencyAmount;
			}
		}
		set 
		{ 
			// Positive delta means spending, negative means earning. Example: balance 100 set to
			// 70 gives delta 30, so SpendHardCurrency(30) fires; set to 150 gives -50, so
			// EarnHardCurrency(50) fires. Flooring matters for fractions: 100 set to 99.5 gives
			// floor(0.5) = 0 and no event, while 100 set to 100.5 gives floor(-0.5) = -1 and an
			// earn of 1.
			int delta = Mathf.FloorToInt(HardCurrency - value);
			if (delta>0) {
				Evt<int>.Dispatch("SpendHardCurrency", delta);
			} else if (delta<0) {
				Evt<int>.Dispatch("EarnHardCurrency", -delta);
				// Only earnings add to the lifetime total and the piggy bank; spending leaves both
				// as they are.
				LifetimeHardCurrency += -delta;
				PiggyBank.HardCurrencyGathered += Mathf.Abs(delta);
			}
			// In this setter the events fire before the new balance is written, so a listener that
			// reads HardCurrency during dispatch sees the old value. The Soft setter below uses
			// the opposite order.
			PersistentData.SetFloat(newHardKey, value, true);
			PersistentData.Save();
		}
	}
	
	public const float defaultSoftCurrency = 0;
	/// <summary>
	/// The cap applied by all four currency getters, and also their return value when a read
	/// throws.
	/// </summary>
	public const float maxCurrencyAmount = 1000000000f;
	public static float SoftCurrency
	{
		get 
		{
			try{
				// Same capped, encrypted read as HardCurrency, using the soft-currency key.
				return Mathf.Min(PersistentData.GetFloat(newSoftKey, defaultSoftCurrency, PersistentData.StartTrackMode.encrypted), maxCurrencyAmount);
			}catch(System.Exception){ //File access error. Just return max and avoid cheating
				return maxCurrencyAmount;
			}
		}
		set 
		{ 
			// Same delta rule as HardCurrency. Example: 500 set to 200 gives
			// SpendSoftCurrency(300).
			int delta = Mathf.FloorToInt(SoftCurrency - value);
			// The balance is written and saved before any event fires, so soft-currency listeners
			// already see the new stored balance.
			PersistentData.SetFloat(newSoftKey, value, true);
			PersistentData.Save();
			if (delta>0) {
				Evt<int>.Dispatch("SpendSoftCurrency", delta);
			} else if (delta<0) {
				Evt<int>.Dispatch("EarnSoftCurrency", -delta);
				LifetimeSoftCurrency += -delta;
				// Earnings are credited to the piggy bank as an absolute amount; an earn of 40
				// adds 40.
				PiggyBank.SoftCurrencyGathered += Mathf.Abs(delta);
			}
		}
	}

	/// <summary>
	/// Uses the same key and the same getter logic as HardCurrency. The setter matches
	/// HardCurrency's, except that earnings are not credited to PiggyBank; the lifetime total is
	/// still increased.
	/// </summary>
	public static float HardCurrencyNoPiggyBank
	{
		get 
		{
			try{
				return Mathf.Min(PersistentData.GetFloat(newHardKey, defaultHardCurrency, PersistentData.StartTrackMode.encrypted), maxCurrencyAmount);
			}catch(System.Exception){ //File access error. Just return max and avoid cheating
				return maxCurrencyAmount;
			}
		}
		set 
		{ 
			// The delta comes from the capped HardCurrency getter, which reads the same stored
			// entry this property writes.
			int delta = Mathf.FloorToInt(HardCurrency - value);
			if (delta>0) {
				Evt<int>.Dispatch("SpendHardCurrency", delta);
			} else if (delta<0) {
				Evt<int>.Dispatch("EarnHardCurrency", -delta);
				LifetimeHardCurrency += -delta;
			}
			PersistentData.SetFloat(newHardKey, value, true);
			PersistentData.Save();
		}
	}

	/// <summary>
	/// Soft counterpart of HardCurrencyNoPiggyBank: same storage and events as SoftCurrency, but no
	/// piggy bank credit.
	/// </summary>
	public static float SoftCurrencyNoPiggyBank
	{
		get 
		{
			try{
				return Mathf.Min(PersistentData.GetFloat(newSoftKey, defaultSoftCurrency, PersistentData.StartTrackMode.encrypted), maxCurrencyAmount);
			}catch(System.Exception){ //File access error. Just return max and avoid cheating
				return maxCurrencyAmount;
			}
		}
		set 
		{ 
			// The delta is taken before the write, from the SoftCurrency getter, so it compares
			// the old stored balance with the new one.
			int delta = Mathf.FloorToInt(SoftCurrency - value);
			PersistentData.SetFloat(newSoftKey, value, true);
			PersistentData.Save();
			if (delta>0) {
				Evt<int>.Dispatch("SpendSoftCurrency", delta);
			} else if (delta<0) {
				Evt<int>.Dispatch("EarnSoftCurrency", -delta);
				LifetimeSoftCurrency += -delta;
			}
		}
	}

	/// <summary>
	/// Encrypted integer, 0 by default. The setter saves immediately and dispatches no event.
	/// </summary>
	public static int XpCount
	{
		get {return PersistentData.GetInt(xpCountKey, 0, PersistentData.StartTrackMode.encrypted);}
		set 
		{
			int oldXpValue = PersistentData.GetInt(xpCountKey, 0, PersistentData.StartTrackMode.encrypted);
			PersistentData.SetInt(xpCountKey, value, true);
			PersistentData.Save();
		}
	}

	/// <summary>
	/// ObscuredPrefs float that reads 10 until set. Like the other ObscuredPrefs setters here apart
	/// from the first three, it does not call Save itself.
	/// </summary>
	public const float defaultPlayerHP = 10;
	private const string PLAYER_HP_KEY = "UserPreferences.PlayerHP";
	public static float PlayerHP{
		get{ return ObscuredPrefs.GetFloat (PLAYER_HP_KEY, defaultPlayerHP); }
		set{ ObscuredPrefs.SetFloat (PLAYER_HP_KEY, value); }
	}

	/// <summary>
	/// Plain ObscuredPrefs-backed integers, each falling back to its public default constant while
	/// nothing is stored.
	/// </summary>
	public const int defaultMainPromoWeaponCooldownTime = 1;
	private const string MAIN_PROMO_WEAPON_COOLDOWN_TIME_KEY = "UserPreferences.MainPromoWeaponCooldownTime";
	public static int MainPromoWeaponCooldownTime{
		get{ return ObscuredPrefs.GetInt(MAIN_PROMO_WEAPON_COOLDOWN_TIME_KEY, defaultMainPromoWeaponCooldownTime); }
		set{ ObscuredPrefs.SetInt(MAIN_PROMO_WEAPON_COOLDOWN_TIME_KEY, value); }
	}

	public const int defaultFacebookShareEagleReward = 5;
	private const string FACEBOOK_SHARE_EAGLES_AMOUNT_KEY = "UserPreferences.FacebookShareEaglesAmount";
	public static int FacebookShareEaglesAmount
	{
		get{ return ObscuredPrefs.GetInt(FACEBOOK_SHARE_EAGLES_AMOUNT_KEY, defaultFacebookShareEagleReward); }
		set{ ObscuredPrefs.SetInt(FACEBOOK_SHARE_EAGLES_AMOUNT_KEY, value); }
	}

	/// <summary>
	/// Reward amounts read as 3000, 1000 and 10000 until overwritten. Note the key spellings
	/// differ: two use a dot and SingleTaskReward uses an underscore.
	/// </summary>
	public const int defaultDayCompletedReward = 3000;
	public static int DayCompletedReward
	{
		get{ return ObscuredPrefs.GetInt("UserPreferences.DayCompletedReward", defaultDayCompletedReward); }
		set{ ObscuredPrefs.SetInt("UserPreferences.DayCompletedReward", value); }
	}

	public const int defaultSingleTaskReward = 1000;
	public static int SingleTaskReward
	{
		get{ return ObscuredPrefs.GetInt("UserPreferences_SingleTaskReward", defaultSingleTaskReward); }
		set{ ObscuredPrefs.SetInt("UserPreferences_SingleTaskReward", value); }
	}

	public const int defaultWeeklyReward = 10000;
	public static int WeeklyReward
	{
		get{ return ObscuredPrefs.GetInt("UserPreferences.WeeklyReward", defaultWeeklyReward); }
		set{ ObscuredPrefs.SetInt("UserPreferences.WeeklyReward", value); }
	}

	private const string COUNTRY_KEY = "countryIsoCode";
	/// <summary>
	/// The value is stored unencrypted, matching the notEncrypted mode used for reading it.
	/// </summary>
	public static string UserCountry {
		get{
			// While unset, the default is derived on every read from the device's system language
			// through Lang2CountryISOCode. That default is not stored; only an explicit set writes
			// a value.
			return PersistentData.GetString(COUNTRY_KEY, CountryCodesAndLanguages.Lang2CountryISOCode(Application.systemLanguage), PersistentData.StartTrackMode.notEncrypted);
		}
		set{
			PersistentData.SetString(COUNTRY_KEY, value, false);
		}
	}

	private const string PVP_BOT_SKILL_FACTOR_KEY = "UserPreferences_pvpBotSkillFactorKey_";
	/// <summary>
	/// Result is the per-league factor times a global multiplier stored under the bare key. Unset
	/// defaults: for league 5 the per-league factor is 5 / 2.5 = 2 and the global multiplier is 1,
	/// giving 2. For league 20 it is 8, clamped to 7.
	/// </summary>
	public static float GetPvPBotSkillFactor(int leagueIndex) {
		return ObscuredPrefs.GetFloat(PVP_BOT_SKILL_FACTOR_KEY + leagueIndex, Mathf.Clamp(leagueIndex / 2.5f, 0f, 7f)) * ObscuredPrefs.GetFloat(PVP_BOT_SKILL_FACTOR_KEY, 1);
	}
	/// <summary>
	/// A negative leagueIndex appends nothing to the key, so that call sets the global multiplier
	/// instead of a per-league factor. Negative values are clamped to 0.
	/// </summary>
	public static void SetPvPBotSkillFactor(int leagueIndex, float value) {
		string append = leagueIndex >= 0 ? leagueIndex.ToString() : string.Empty;
		if(value < 0)
			value = 0f;
		ObscuredPrefs.SetFloat(PVP_BOT_SKILL_FACTOR_KEY + append, value);
	}
	/// <summary>
	/// Removes the global multiplier and the per-league keys for leagues 0 to 9, so that reads fall
	/// back to the computed defaults. Leagues 10 and above are not touched.
	/// </summary>
	public static void ResetPvPBotSkillFactorToDefault() {
		ObscuredPrefs.DeleteKey(PVP_BOT_SKILL_FACTOR_KEY);

		const int maxLeagues = 10; // Maximum number of PVPLeagues
		for(int i = 0; i < maxLeagues; i++)
			ObscuredPrefs.DeleteKey(PVP_BOT_SKILL_FACTOR_KEY + i);
	}

	public const string ADRENALINE_KEY = "adrenaline";
	public const string GRENADE_KEY = "grenade";
	public const string MEDKIT_KEY = "medkit";
	public const string SPOTTER_KEY = "spotter";

	/// <summary>
	/// Encrypted count. The setter compares against the current stored count and credits only
	/// increases to the piggy bank, then stores the value and fires the change event.
	/// </summary>
	public static int Adrenalines
	{
		get{return PersistentData.GetInt(ADRENALINE_KEY, 0, PersistentData.StartTrackMode.encrypted);}
		set{
			// Example: 3 stored, set to 5, so delta is 2 and AdrenalinesGathered increases by 2.
			// Setting 5 down to 1 credits nothing.
			int delta = value - Adrenalines;
			if(delta > 0)
				PiggyBank.AdrenalinesGathered += delta;
			PersistentData.SetInt(ADRENALINE_KEY, value, true);
			Evt.Dispatch(UserPreferences.Event.ADRENALINE_VALUE_CHANGED);
		}
	}

	public static int Grenades
	{
		get{return PersistentData.GetInt(GRENADE_KEY, 0, PersistentData.StartTrackMode.encrypted);}
		set{
			// Same increase-only piggy bank credit as Adrenalines.
			int delta = value - Grenades;
			if(delta > 0)
				PiggyBank.GrenadesGathered += delta;
			PersistentData.SetInt(GRENADE_KEY, value, true);
			Evt.Dispatch(UserPreferences.Event.GRENADE_VALUE_CHANGED);
		}
	}

	public static int Medkits
	{
		get{return PersistentData.GetInt(MEDKIT_KEY, 0, PersistentData.StartTrackMode.encrypted);}
		set{
			// Same increase-only piggy bank credit as Adrenalines.
			int delta = value - Medkits;
			if(delta > 0)
				PiggyBank.MedkitsGathered += delta;
			PersistentData.SetInt(MEDKIT_KEY, value, true);
			Evt.Dispatch(UserPreferences.Event.MEDKIT_VALUE_CHANGED);
		}
	}

	/// <summary>
	/// Unlike the other three consumables, spotter gains are not credited to the piggy bank; the
	/// setter only stores the value and fires the event.
	/// </summary>
	public static int Spotters
	{
		get{return PersistentData.GetInt(SPOTTER_KEY, 0, PersistentData.StartTrackMode.encrypted);}
		set{
			PersistentData.SetInt(SPOTTER_KEY, value, true);
			Evt.Dispatch(UserPreferences.Event.SPOTTER_VALUE_CHANGED);
		}
	}

	/// <summary>
	/// Crate prices in ObscuredPrefs, each reading its default until set.
	/// </summary>
	public const int defaultBasicCratePrice = 10;
	private const string BASIC_CRATE_PRICE_KEY = "UserPreferences.BasicCratePrice";
	public static int BasicCratePrice
	{
		get{ return ObscuredPrefs.GetInt(BASIC_CRATE_PRICE_KEY, defaultBasicCratePrice); }
		set{ ObscuredPrefs.SetInt(BASIC_CRATE_PRICE_KEY, value); }
	}

	public const int defaultSpecialCratePrice = 50;
	private const string SPECIAL_CRATE_PRICE_KEY = "UserPreferences.SpecialCratePrice";
	public static int SpecialCratePrice
	{
		get{ return ObscuredPrefs.GetInt(SPECIAL_CRATE_PRICE_KEY, defaultSpecialCratePrice); }
		set{ ObscuredPrefs.SetInt(SPECIAL_CRATE_PRICE_KEY, value); }
	}

	public const int defaultWeaponCratePrice = 200;
	private const string WEAPON_CRATE_PRICE_KEY = "UserPreferences.WeaponCratePrice";
	public static int WeaponCratePrice
	{
		get{return ObscuredPrefs.GetInt(WEAPON_CRATE_PRICE_KEY, defaultWeaponCratePrice); }
		set{ ObscuredPrefs.SetInt(WEAPON_CRATE_PRICE_KEY, value); }
	}

	public const int defaultPvPCratePrice = 50;
	private const string PVP_CRATE_PRICE_KEY = "UserPreferences.PvPCratePrice";
	public static int PvPCratePrice
	{
		// Reads 50 when unset, the same value as defaultPvPCratePrice.
		get{ return ObscuredPrefs.GetInt(PVP_CRATE_PRICE_KEY, 50); }
		set{ ObscuredPrefs.SetInt(PVP_CRATE_PRICE_KEY, value); }
	}

	public const bool defaultBlockSpecOpsAndBossByTier = false;
	private const string BLOCK_SPECOPS_BY_TIER_KEY = "UserPreferences.BlockSpecOpsByTier"; 
	public static bool BlockSpecOpsAndBossByTier{
		// Reads false until set.
		get{ return ObscuredPrefs.GetBool(BLOCK_SPECOPS_BY_TIER_KEY, defaultBlockSpecOpsAndBossByTier); }
		set{ ObscuredPrefs.SetBool(BLOCK_SPECOPS_BY_TIER_KEY, value); }
	}

	public const int defaultVideoForEnergyCooldown = 90;
	private const string VIDEO_FOR_ENERGY_COOLDOWN_KEY = "UserPreferences.VideoForEnergyCooldown";
	/// <summary>
	/// -1 means not loaded. After the first read the value stays in memory for the rest of the
	/// session.
	/// </summary>
	private static int _cachedVideoForEnergyCooldown = -1;
	public static int VideoForEnergyCooldown{
		get{ 
			// Storage is read only while the cache holds the sentinel; a stored negative value
			// would therefore be read again on each call.
			if(_cachedVideoForEnergyCooldown < 0)
				_cachedVideoForEnergyCooldown = ObscuredPrefs.GetInt(VIDEO_FOR_ENERGY_COOLDOWN_KEY, defaultVideoForEnergyCooldown);
			return _cachedVideoForEnergyCooldown;
		}
		set{ ObscuredPrefs.SetInt(VIDEO_FOR_ENERGY_COOLDOWN_KEY, value); }
	}

	public const int defaultWeaponTrialPromoPercentage = 70;
	private const string WEAPON_TRIAL_PROMO_PERCENTAGE_KEY = "UserPreferences.weaponTrialPromoPercentage";
	public static int WeaponTrialPromoPercentage{
		get{ return ObscuredPrefs.GetInt(WEAPON_TRIAL_PROMO_PERCENTAGE_KEY, defaultWeaponTrialPromoPercentage); }
		set{ ObscuredPrefs.SetInt(WEAPON_TRIAL_PROMO_PERCENTAGE_KEY, value); }
	}

	public const int defaultBotsJoinDelay = 10;
	private const string BOTS_JOIN_DELAY_KEY = "UserPreferences.BotsJoinDelay";
	public static int BotsJoinDelay{
		get{ return ObscuredPrefs.GetInt(BOTS_JOIN_DELAY_KEY, defaultBotsJoinDelay); }
		set{ ObscuredPrefs.SetInt(BOTS_JOIN_DELAY_KEY, value); }
	}

	/// <summary>
	/// 2 * 60 * 60 = 7200 seconds, that is, two hours.
	/// </summary>
	public const int defaultWeaponTrialPromoDuration = 2 * 60 * 60;
	private const string WEAPON_TRIAL_PROMO_DURATION_KEY = "UserPreferences.weaponTrialPromoDuration";
	public static int WeaponTrialPromoDuration{
		get{ return ObscuredPrefs.GetInt(WEAPON_TRIAL_PROMO_DURATION_KEY, defaultWeaponTrialPromoDuration); }
		set{ ObscuredPrefs.SetInt(WEAPON_TRIAL_PROMO_DURATION_KEY, value); }
	}

	/// <summary>
	/// Cache for the encrypted value below, with -1 meaning not loaded.
	/// </summary>
	private static int _cachedWeaponTrialTimeToNextMission = -1;
	public static int WeaponTrialTimeToNextMission{
		get{ 
			if(_cachedWeaponTrialTimeToNextMission < 0)
				_cachedWeaponTrialTimeToNextMission = PersistentData.GetInt("UserPreferences.WeaponTrialTimeToNextMission", 12 * 3600, PersistentData.StartTrackMode.encrypted);
			return _cachedWeaponTrialTimeToNextMission;
		}
		// Writes storage and the cache together, so the next read returns the new value without
		// touching storage.
		set{ 
			PersistentData.SetInt("UserPreferences.WeaponTrialTimeToNextMission", value, true); 
			_cachedWeaponTrialTimeToNextMission = value;
		}
	}

	public const bool defaultShowInterstitials = false;
	private const string SHOW_INTERSTITIALS_KEY = "UserPreferences.showInterstitials";
	/// <summary>
	/// Caches the bool as an int: -1 means not loaded, 0 means false, any other value means true.
	/// </summary>
	private static int _cachedShowInterstitials = -1;
	public static bool ShowInterstitials {
		get { 
			if(_cachedShowInterstitials < 0)
				_cachedShowInterstitials = PlayerPrefs.GetInt(SHOW_INTERSTITIALS_KEY, 0);
			return _cachedShowInterstitials != 0;
		}
		set { 
			// Stored as 1 or 0 in PlayerPrefs.
			PlayerPrefs.SetInt(SHOW_INTERSTITIALS_KEY, value ? 1 : 0);
		}
	}

	/// <summary>
	/// Kept in memory only; starts false on each launch.
	/// </summary>
	public static bool firstRunAfterAppUpdate = false;

	// Set this when navigating between character customization and another scene to determine where
	// to place the camera
	public static string SelectedCheckpointName{
		get{
			return selectedCheckpointName;
		}
		set{
			selectedCheckpointName = value;
		}
	}
	/// <summary>
	/// Null until something sets it; not persisted.
	/// </summary>
	private static string selectedCheckpointName = null;

	/// <summary>
	/// A session-only flag held in a static field; it is not written to storage.
	/// </summary>
	public static bool SkipMovie{
		get{
			return skipMovie;
		}
		set{
			skipMovie = value;
		}
	}

	private static bool skipMovie = false;

	/// <summary>
	/// A session-only value that reads as an empty string until it is set.
	/// </summary>
	public static string ChallengeMissionLevelName{
		get{
			return challengeMissionLevelName;
		}
		set{
			challengeMissionLevelName = value;
		}
	}

	private static string challengeMissionLevelName = string.Empty;

	public const string shotingRangeLastTimePlayerTimeFormat = "yyy-MM-dd";

#region Upgrade Price Coefficient
	private const float DEFAULT_WEAPON_UPGRADE_PRICE_COEFF = 1f;
	private const string WEAPON_UPGRADE_PRICE_COEFF_KEY = "UserPreferences.weaponUpgradePriceCoeff";
	/// <summary>
	/// Indexed by upgradeLevel - 1. An entry of -1 means that level has not been read from storage
	/// yet.
	/// </summary>
	private static List<float> cachedUpgradeCoeff = new List<float>();
	/// <summary>
	/// Levels are 1-based. Example: with an empty cache, level 3 first pads the list to [-1, -1,
	/// -1], then loads index 2 from key "...weaponUpgradePriceCoeff3", defaulting to 1. Later calls
	/// for level 3 return the cached value.
	/// </summary>
	public static float GetWeaponUpgradePriceCoefficient(int upgradeLevel) {
		// Grows the list with sentinels until it has exactly upgradeLevel entries, so index
		// upgradeLevel - 1 exists. A level of 0 or below leads to index -1, which throws.
		if(cachedUpgradeCoeff.Count < upgradeLevel) {
			while(cachedUpgradeCoeff.Count != upgradeLevel) {
				cachedUpgradeCoeff.Add(-1f);
			}
		}
		if(cachedUpgradeCoeff[upgradeLevel - 1] < 0f) {
			cachedUpgradeCoeff[upgradeLevel - 1] = ObscuredPrefs.GetFloat(WEAPON_UPGRADE_PRICE_COEFF_KEY + upgradeLevel.ToString(), DEFAULT_WEAPON_UPGRADE_PRICE_COEFF);
		}
		
		return cachedUpgradeCoeff[upgradeLevel - 1];
	}
	/// <summary>
	/// Negative coefficients are stored as 0, so values written through this method never match the
	/// -1 sentinel. The cache is updated together with storage.
	/// </summary>
	public static void SetWeaponUpgradePriceCoefficient(int upgradeLevel, float coefficient) {
		if(coefficient < 0f)
			coefficient = 0f;
		if(cachedUpgradeCoeff.Count < upgradeLevel) {
			while(cachedUpgradeCoeff.Count != upgradeLevel) {
				cachedUpgradeCoeff.Add(-1f);
			}
		}
		cachedUpgradeCoeff[upgradeLevel - 1] = coefficient;
		ObscuredPrefs.SetFloat(WEAPON_UPGRADE_PRICE_COEFF_KEY + upgradeLevel.ToString(), coefficient);
	}
	/// <summary>
	/// Deletes the stored keys for levels 1 through numUpgradeLevels - 1; for example, 5 clears
	/// levels 1 to 4. The in-memory cache list is not changed.
	/// </summary>
	public static void ClearAllUpgradePriceCoefficients(int numUpgradeLevels) {
		for(int i = 1; i < numUpgradeLevels; ++i)
			ObscuredPrefs.DeleteKey(WEAPON_UPGRADE_PRICE_COEFF_KEY + i.ToString());
	}
#endregion

#region Virtual Currencies

	/// <summary>
	/// Picks the balance by the item's currency flag; returns true when that balance is at least
	/// the price.
	/// </summary>
	public static bool HasMoneyForItem(GearItem item)
	{
		if (item.CurrencyTypeIsSoft) {
			if (SoftCurrency < item.Price) {
				return false;
			}
		} else if (HardCurrency < item.Price) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Checks the balance, then subtracts through the currency setter, which fires the spend event
	/// and saves. On too little money nothing changes and false is returned.
	/// </summary>
	public static bool PurchaseItem(GearItem item)
	{
		if (item.CurrencyTypeIsSoft) {
			if (SoftCurrency < item.Price) {
				return false;
			}
			// Example: soft balance 500 and price 300 leave 200 and fire SpendSoftCurrency(300).
			SoftCurrency -= item.Price;
		} else {
			if (HardCurrency < item.Price) {
				return false;
			}
			HardCurrency -= item.Price;
		}

		// Fires only after a successful deduction, with the purchased item as payload.
		Evt<GearItem>.Dispatch("itemHasBeenPurchased", item);

		return true;
	}

	/// <summary>
	/// Same flow as the GearItem overload, dispatching the same event name with a WeaponSkin
	/// payload.
	/// </summary>
	public static bool PurchaseItem(WeaponSkin item)
	{
		if (item.CurrencyTypeIsSoft) {
			if (SoftCurrency < item.Price) {
				return false;
			}
			SoftCurrency -= item.Price;
		} else {
			if (HardCurrency < item.Price) {
				return false;
			}
			HardCurrency -= item.Price;
		}
		
		Evt<WeaponSkin>.Dispatch("itemHasBeenPurchased", item);
		
		return true;
	}
	
	/// <summary>
	/// Reads the upgrade's lower-case currencyTypeIsSoft field; otherwise the same rule as
	/// HasMoneyForItem.
	/// </summary>
	public static bool HasMoneyForUpgrade(GearItemUpgrade upgrade)
	{
		if (upgrade.currencyTypeIsSoft) {
			if (SoftCurrency < upgrade.Price) {
				return false;
			}
		} else if (HardCurrency < upgrade.Price) {
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Deducts like PurchaseItem but dispatches no purchase event; only the currency setter's spend
	/// event fires.
	/// </summary>
	public static bool PurchaseUpgrade(GearItemUpgrade upgrade)
	{
		if (upgrade.currencyTypeIsSoft) {
			if (SoftCurrency < upgrade.Price) {
				return false;
			}
			SoftCurrency -= upgrade.Price;
		} else {
			if (HardCurrency < upgrade.Price) {
				return false;
			}
			HardCurrency -= upgrade.Price;
		}
		
		return true;
	}

	/// <summary>
	/// Always charges soft currency. Example: balance 80 with price 100 returns false and nothing
	/// is deducted.
	/// </summary>
	public static bool PurchaseUpgradeDelivery(int price)
	{
		if (SoftCurrency >= price) {
			SoftCurrency -= price;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Always charges hard currency. On success it also fires an analytics event carrying false and
	/// the price.
	/// </summary>
	public static bool PurchaseInstantUpgradeDelivery(int price) {
		if (HardCurrency >= price) {
			HardCurrency -= price;
			Evt<bool, int>.Dispatch("GameAnalytics.InstantUpgradeDelivery", false, price);
			return true;
		}
		return false;
	}
#endregion

#region Asset Bundle Control
	/// <summary>
	/// Asset bundle choice is held in static memory only and resets on each launch.
	/// </summary>
	public static bool UseAssetBundle{
		set{
			useAssetBundle = value;
		}
		get{
			return useAssetBundle;
		}
	}

	public static string AssetBundleName{
		set{
			assetBundleName = value;
		}
		get{
			return assetBundleName;
		}
	}

	private static bool useAssetBundle = false;
	private static string assetBundleName = string.Empty;
#endregion

#region cumulative stats
	/// <summary>
	/// Encrypted lifetime counters with a 0 default. Setters neither save nor dispatch.
	/// LifetimeSoftCurrency and LifetimeHardCurrency are also increased by the currency setters
	/// whenever money is earned.
	/// </summary>
	public static int LifetimeKills {
		get {return PersistentData.GetInt("UserPreferences.LifetimeKills", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeKills", value, true);}
	}
	public static int LifetimeHeadshots {
		get {return PersistentData.GetInt("UserPreferences.LifetimeHeadshots", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeHeadshots", value, true);}
	}
	public static int LifetimeHostagesRescued {
		get {return PersistentData.GetInt("UserPreferences.LifetimeHostagesRescued", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeHostagesRescued", value, true);}
	}
	public static int LifetimeHits {
		get {return PersistentData.GetInt("UserPreferences.LifetimeHits", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeHits", value, true);}
	}
	public static int LifetimeMisses {
		get {return PersistentData.GetInt("UserPreferences.LifetimeMisses", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeMisses", value, true);}
	}
	public static int LifetimeStarsGathered {
		get {return PersistentData.GetInt("UserPreferences.LifetimeStarsGathered", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeStarsGathered", value, true);}
	}
	public static int LifetimeSoftCurrency {
		get {return PersistentData.GetInt("UserPreferences.LifetimeSoftCurrency", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeSoftCurrency", value, true);}
	}
	public static int LifetimeHardCurrency {
		get {return PersistentData.GetInt("UserPreferences.LifetimeHardCurrency", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeHardCurrency", value, true);}
	}
	public static int LifetimeEnergyUsed {
		get {return PersistentData.GetInt("UserPreferences.LifetimeEnergyUsed", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimeEnergyUsed", value, true);}
	}
	public static int LifeTimeAdrenaline {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeAdrenaline", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeAdrenaline", value, true);}
	}
	public static int LifeTimeGrenade {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeGrenade", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeGrenade", value, true);}
	}
	public static int LifeTimeMedkits {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeMedkits", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeMedkits", value, true);}
	}
	public static int LifeTimeSurvivals {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeSurvivals", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeSurvivals", value, true);}
	}
	public static int LifeTimeWeaponTrials {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeWeaponTrials", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeWeaponTrials", value, true);}
	}
	public static int LifeTimeBoxesOpened {
		get {return PersistentData.GetInt("UserPreferences.LifeTimeBoxesOpened", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifeTimeBoxesOpened", value, true);}
	}
	public static int LifetimePvpWins {
		get {return PersistentData.GetInt("UserPreferences.LifetimePvpWins", 0, PersistentData.StartTrackMode.encrypted);}
		set {PersistentData.SetInt("UserPreferences.LifetimePvpWins", value, true);}
	}

#endregion

#region Shooting Range
	public static int ShootingRangeMaxTries {
		// Reads 5 tries while unset.
		get { return PersistentData.GetInt("UserPreferences.ShootingRangeMaxTries", 5, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.ShootingRangeMaxTries", value, true); }
	}

	public static int ShootingRangeTriesLeftDaily {
		// While unset, this defaults to the current ShootingRangeMaxTries value. If the max is set
		// to 8 and daily tries were never stored, this reads 8.
		get { return PersistentData.GetInt("UserPreferences.ShootingRangeTriesLeftDaily", ShootingRangeMaxTries, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.ShootingRangeTriesLeftDaily", value, true); }
	}

	public static int ShootingRangeTriesLeftWeekly {
		get { return PersistentData.GetInt("UserPreferences.ShootingRangeTriesLeftWeekly", ShootingRangeMaxTries, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.ShootingRangeTriesLeftWeekly", value, true); }
	}

	public static string ShootingRangeLastDayPlayed {
		// Encrypted strings that read as empty until the first play stores a value.
		get { return PersistentData.GetString("UserPreferences.ShootingRangeLastDayPlayed", string.Empty, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetString("UserPreferences.ShootingRangeLastDayPlayed", value, true); }
	}

	public static string ShootingRangeLastWeekPlayed {
		get { return PersistentData.GetString("UserPreferences.ShootingRangeLastWeekPlayed", string.Empty, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetString("UserPreferences.ShootingRangeLastWeekPlayed", value, true); }
	}

	public static int ShootingRangeMoreTriesPrice {
		// Reads 5 while unset.
		get { return PersistentData.GetInt("UserPreferences.ShootingRangeMoreTriesPrice", 5, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.ShootingRangeMoreTriesPrice", value, true); }
	}
#endregion

#region Piggy Bank
	/// <summary>
	/// Piggy bank tuning values in ObscuredPrefs, each falling back to its public default constant.
	/// </summary>
	private const string COINS_PERCENTAGE = "UserPreferences.PiggyBankCoinsPercentage";
	public const float defaultCoinsPercentage = 1f;
	public static float CoinsPercentage {
		get { return ObscuredPrefs.GetFloat(COINS_PERCENTAGE, defaultCoinsPercentage); }
		set { ObscuredPrefs.SetFloat(COINS_PERCENTAGE, value); }
	}

	private const string EAGLE_ADD_CHANCE = "UserPreferences.EaglesPiggyBankAddChance";
	public const float defaultEaglesAddChance = 1f;
	public static float EaglesAddChance{
		get{ return ObscuredPrefs.GetFloat(EAGLE_ADD_CHANCE, defaultEaglesAddChance); }
		set{ ObscuredPrefs.SetFloat(EAGLE_ADD_CHANCE, value); }
	}

	private const string BOOSTS_ADD_CHANCE = "UserPreferences.BoostsPiggyBankAddChance";
	public const float defaultBoostsAddChance = 1f;
	public static float BoostsAddChance{
		get { return ObscuredPrefs.GetFloat(BOOSTS_ADD_CHANCE, defaultBoostsAddChance); }
		set { ObscuredPrefs.SetFloat(BOOSTS_ADD_CHANCE, value); }
	}

	private const string PIGGY_BANK_VISIBLE = "UserPreferences.PiggyBankVisible";
	public const bool defaultPiggyBankVisible = false;
	public static bool PiggyBankVisible{
		get { return ObscuredPrefs.GetBool(PIGGY_BANK_VISIBLE, defaultPiggyBankVisible); }
		set { ObscuredPrefs.SetBool(PIGGY_BANK_VISIBLE, value); }
	}

	private const string MAX_EAGLES = "UserPreferences.MaxEaglesPiggyBank";
	public const int defaultMaxEaglesPiggyBank = 100;
	public static int MaxEaglesPiggyBank{
		get { return ObscuredPrefs.GetInt(MAX_EAGLES, defaultMaxEaglesPiggyBank); }
		set { ObscuredPrefs.SetInt(MAX_EAGLES, value); }
	}

	private const string MAX_COINS = "UserPreferences.MaxCoinsPiggyBank";
	public const int defaultMaxCoinsPiggyBank = 100000;
	public static int MaxCoinsPiggyBank{
		get { return ObscuredPrefs.GetInt(MAX_COINS, defaultMaxCoinsPiggyBank); }
		set { ObscuredPrefs.SetInt(MAX_COINS, value); }
	}

	private const string MAX_BOOSTS = "UserPreferences.MaxBoostsPiggyBank";
	public const int defaultMaxBoostsPiggyBank = 10;
	public static int MaxBoostsPiggyBank{
		get { return ObscuredPrefs.GetInt(MAX_BOOSTS, defaultMaxBoostsPiggyBank); }
		set { ObscuredPrefs.SetInt(MAX_BOOSTS, value); }
	}
#endregion

#region levelSelection Tooltips

	private const string NUMBER_OF_TOOLTIPS = "UserPreferences.NumberOfTooltips";
	/// <summary>
	/// Stored unencrypted; reads 10 until set.
	/// </summary>
	public static int NumberOfTooltips
	{
		set
		{
			PersistentData.SetInt(NUMBER_OF_TOOLTIPS, value, false);
		}
		get
		{
			return PersistentData.GetInt(NUMBER_OF_TOOLTIPS, 10, PersistentData.StartTrackMode.notEncrypted);
		}
	}
#endregion

#region Shooting Range Leaderboard

	public static bool WasLastSeenGlobalLeaderboard {
		// Reads true until set; the key constant is declared just below.
		get { return ObscuredPrefs.GetBool(SHOOTING_RANGE_LAST_SEEN_SHOOTINGRANGE_MODE, true); }
		set { ObscuredPrefs.SetBool(SHOOTING_RANGE_LAST_SEEN_SHOOTINGRANGE_MODE, value); }
	}
	private const string SHOOTING_RANGE_LAST_SEEN_SHOOTINGRANGE_MODE = "UserPreferences.ShootingRangeLastSeenMode";
#endregion

#region Spotter
	public const string SPOTTER_PRICE = "UserPreferences.SpotterPrice";
	/// <summary>
	/// Reads 9 when unset; unlike most keys here, this key constant is public.
	/// </summary>
	public static int SpotterPrice {
		get { return ObscuredPrefs.GetInt(SPOTTER_PRICE, 9); }
		set { ObscuredPrefs.SetInt(SPOTTER_PRICE, value); }
	}
#endregion

#region PVP
	public const int defaultPvpMatchmakingMode = 1;
	public const string PVP_MATCHMAKING_MODE_KEY = "UserPreferences.PvpMatchmakingMode";
	public static int PvpMatchmakingMode
	{
		// Reads 1 until set.
		get { return ObscuredPrefs.GetInt(PVP_MATCHMAKING_MODE_KEY, defaultPvpMatchmakingMode); }
		set { ObscuredPrefs.SetInt(PVP_MATCHMAKING_MODE_KEY, value); }
	}

	public const int defaultPhotonBestRegionClear = 0; // Increase this to clear photon's region cache that is saved in playerprefs
	public const string PHOTON_BEST_REGION_CLEAR_KEY = "UserPreferences.PhotonBestRegionClear";
	public static int PhotonBestRegionClear {
		// Read and written in plain PlayerPrefs.
		get { return PlayerPrefs.GetInt(PHOTON_BEST_REGION_CLEAR_KEY, defaultPhotonBestRegionClear); }
		set { 
			// Acts only when the new value is greater than the stored one. Example: stored 0 and
			// set to 1 deletes the "PUNCloudBestRegion" entry and stores 1; setting 1 again, or 0,
			// does nothing.
			if(PhotonBestRegionClear < value) {
				PlayerPrefs.DeleteKey("PUNCloudBestRegion");
				PlayerPrefs.SetInt(PHOTON_BEST_REGION_CLEAR_KEY, value);
			}
		}
	}

	private const string NO_ENERGY_AT_LEAST_ONCE = "UserPreferences.AtLeastOnceNoEnergy";
	public static bool NoEnergyAtLeastOnce{
		// Reads false until set.
		get { return ObscuredPrefs.GetBool(NO_ENERGY_AT_LEAST_ONCE, false); }
		set { ObscuredPrefs.SetBool(NO_ENERGY_AT_LEAST_ONCE, value); }
	}

	public static int PvpCurrentChestProgress {
		// Kept in ObscuredPrefs, whereas PvPScore and PvPRewardsTaken below use encrypted
		// PersistentData entries.
		get { return ObscuredPrefs.GetInt("UserPreferences.PvpCurrentChestProgress", 0); }
		set { ObscuredPrefs.SetInt("UserPreferences.PvpCurrentChestProgress", value); }
	}
	public static int PvPScore {
		get { return PersistentData.GetInt("UserPreferences.PvPScore", 0, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.PvPScore", value, true); }
	}
	public static string PvPRewardsTaken {
		get { return PersistentData.GetString("UserPreferences.PvPRewardsTaken", string.Empty, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetString("UserPreferences.PvPRewardsTaken", value, true); }
	}
	public static int PvPMaxScore {
		// Stored unencrypted, with a plain read mode to match the unencrypted write.
		get { return PersistentData.GetInt("UserPreferences.PvPMaxScore", 0, PersistentData.StartTrackMode.notEncrypted); }
		set { PersistentData.SetInt("UserPreferences.PvPMaxScore", value, false); }
	}
	public static int PvPSniperWonAmount {
		get { return ObscuredPrefs.GetInt("UserPreferences.PvPSniperWonAmount", 0); }
		set { ObscuredPrefs.SetInt("UserPreferences.PvPSniperWonAmount", value); }
	}
	public static int PvPSniperPlayedAmount {
		get { return ObscuredPrefs.GetInt("UserPreferences.PvPSniperPlayedAmount", 0); }
		set { ObscuredPrefs.SetInt("UserPreferences.PvPSniperPlayedAmount", value); }
	}
#endregion

#region Survival and Challenge modes
	public const float dafaultSurvivalInfluence = 1f;
	private const string SURVIVAL_INFLUENCE_MODIFIER = "UserPreferences.SurvivalInfluenceModifier";
	public static float SurvivalInfluenceModifier {
		// Reads 1 until set.
		get { return ObscuredPrefs.GetFloat(SURVIVAL_INFLUENCE_MODIFIER, dafaultSurvivalInfluence); }
		set { ObscuredPrefs.SetFloat(SURVIVAL_INFLUENCE_MODIFIER, value); }
	}
	public static int LifetimeSpotters {
		// The stored key is spelled "LifeTimeSpotters", even though the property name uses
		// "Lifetime".
		get { return PersistentData.GetInt("UserPreferences.LifeTimeSpotters", 0, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.LifeTimeSpotters", value, true); }
	}
	public static int SurvivalsPassed {
		get { return PersistentData.GetInt("UserPreferences.SurvivalsPassed", 0, PersistentData.StartTrackMode.encrypted); }
		set { PersistentData.SetInt("UserPreferences.SurvivalsPassed", value, true); }
	}

	private const string SURVIVAL_UNLOCKED = "UserPreferences.SurvivalUnlocked";
	public static bool SurvivalUnlocked {
		// Mode unlock flags in ObscuredPrefs, each reading false until set.
		get { return ObscuredPrefs.GetBool(SURVIVAL_UNLOCKED, false); }
		set { ObscuredPrefs.SetBool(SURVIVAL_UNLOCKED, value); }
	}

	private const string BOSS_UNLOCKED = "UserPreferences.BossUnlocked";
	public static bool BossUnlocked {
		get { return ObscuredPrefs.GetBool(BOSS_UNLOCKED, false); }
		set { ObscuredPrefs.SetBool(BOSS_UNLOCKED, value); }
	}

	private const string CHALLENGE_UNLOCKED = "UserPreferences.ChallengeUnlocked";
	public static bool ChallengeUnlocked {
		get { return ObscuredPrefs.GetBool(CHALLENGE_UNLOCKED, false); }
		set { ObscuredPrefs.SetBool(CHALLENGE_UNLOCKED, value); }
	}
#endregion

#region First Star Bonus
	private static int _cachedTimeToNextStarBonus = -1;
	private static bool firstStarBonus {
		// Stored unencrypted as 1 or 0; any nonzero stored value reads as true.
		get { return PersistentData.GetInt("UserPreferences.firstStarBonus", 0, PersistentData.StartTrackMode.notEncrypted) != 0; }
		set { PersistentData.SetInt("UserPreferences.firstStarBonus", value ? 1 : 0, false); }
	}

	/// <summary>
	/// On the first read ever, this returns the stored value or 0 and sets the first-bonus flag.
	/// Every later read returns the value set or stored, else 86400 seconds (one day), and caches it.
	/// </summary>
	public static int TimeToNextStarBonus{
		get{ 
			int secondsDelay = 1 * 24 * 60 * 60;
			if(!firstStarBonus) {
				secondsDelay = 0;
				_cachedTimeToNextStarBonus = -1;
				// This getter writes to storage, so only the first read after install sees the
				// first-bonus branch. Its 0 is not cached, so later reads default to one day.
				firstStarBonus = true;
				return PersistentData.GetInt("UserPreferences.TimeToNextStarBonus", secondsDelay, PersistentData.StartTrackMode.encrypted);
			}
			
			if(_cachedTimeToNextStarBonus < 0)
				_cachedTimeToNextStarBonus = PersistentData.GetInt("UserPreferences.TimeToNextStarBonus", secondsDelay, PersistentData.StartTrackMode.encrypted);
			return _cachedTimeToNextStarBonus;
		}
		// Updates the cache as well, so later reads return this value without going to storage.
		set{ 
			PersistentData.SetInt("UserPreferences.TimeToNextStarBonus", value, true); 
			_cachedTimeToNextStarBonus = value;
		}
	}
#endregion

#region First Weapon Trial
	/// <summary>
	/// Uses the same stored key as WeaponTrialTimeToNextMission, so a write through either property
	/// changes what the other reads from storage. While unset, this one reads 0 rather than 43200.
	/// </summary>
	public static int WeaponTrialTimeToFirstMission{
		get{ return PersistentData.GetInt("UserPreferences.WeaponTrialTimeToNextMission", 0, PersistentData.StartTrackMode.encrypted); }
		set{ PersistentData.SetInt("UserPreferences.WeaponTrialTimeToNextMission", value, true); }
	}
#endregion

#region User rank

	public static int UserRank
	{
		get
		{
			// Derived each time from XpCount through the rank table on the PersistentAssets
			// singleton; it has no setter.
			return MonoSingleton<PersistentAssets>.instance.ranks.GetRank(XpCount);
		}
	}

#endregion


#region IAP Validation
	public const bool defaultAreIAPsValidated = true;
	private const string IAPS_VALIDATION_KEY = "UserPreferences.iapsValidation";
	public static bool AreIAPsValidated {
		// Plain PlayerPrefs, where 1 means true. While unset it reads true, and any stored value
		// other than 1 reads false.
		get { return PlayerPrefs.GetInt(IAPS_VALIDATION_KEY, defaultAreIAPsValidated ? 1 : 0) == 1 ; }
		set { PlayerPrefs.SetInt(IAPS_VALIDATION_KEY, value ? 1 : 0); }
	}
#endregion

#region GoldForEagles
	public const bool dafaultCanGoldBeBoughtForEagles = false;
	private const string GOLD_FOR_EAGLES_KEY = "UserPreferences.goldForEagles";
	public static bool CanGoldBeBoughtForEagles
	{
		// Plain PlayerPrefs with the same 1-means-true rule; reads false until set.
		get{ return PlayerPrefs.GetInt(GOLD_FOR_EAGLES_KEY, dafaultCanGoldBeBoughtForEagles ? 1 : 0) == 1; }
		set{ PlayerPrefs.SetInt(GOLD_FOR_EAGLES_KEY, value ? 1 : 0); }
	}
#endregion

#region PVP respawn
	public const int defaultPVPRespawnPrice = 1;
	private const string PVP_RESPAWN_PRICE_KEY = "UserPreferences.pvpRespawnPrice";
	public static int PVPRespawnPrice{
		// Respawn price and its increment live in plain PlayerPrefs, both reading 1 until set.
		get{ return PlayerPrefs.GetInt(PVP_RESPAWN_PRICE_KEY, defaultPVPRespawnPrice); }
		set{ PlayerPrefs.SetInt(PVP_RESPAWN_PRICE_KEY, value); }
	}
	public const int defaultPVPRespawnPriceIncrement = 1;
	private const string PVP_RESPAWN_PRICE_INCREMENT_KEY = "UserPreferences.pvpRespawnPriceIncrement";
	public static int PVPRespawnPriceIncrement{
		get{ return PlayerPrefs.GetInt(PVP_RESPAWN_PRICE_INCREMENT_KEY, defaultPVPRespawnPriceIncrement); }
		set{ PlayerPrefs.SetInt(PVP_RESPAWN_PRICE_INCREMENT_KEY, value); }
	}
#endregion
}
