/*
 * Keeps a timed energy pool and timed weapon and powerup upgrade deliveries, and stores their
 * deadlines so they survive a restart. Each deadline is stored as seconds on the local clock and,
 * once a server timestamp has been synced, also on an extrapolated server clock; reads prefer the
 * server value while sync holds. StartUpgradeDelivery records the deadlines, appends the key to a
 * comma-separated list and schedules a timer. RestoreUpgradesDeliveryTimes rebuilds those timers
 * from the list, and UpgradeItem applies the upgrade and clears its entry. Energy regenerates only
 * while Update is called and CanSavePrefs is true, one unit per refill interval.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityHelpers;
using Action = System.Action;
using Galnovia;

public static class DailyChallengeController {
	/// <summary>
	/// Refill interval in minutes, kept in plain PlayerPrefs rather than ObscuredPrefs and saved on
	/// every write; the getter falls back to 5.
	/// </summary>
	public static int oneEnergyRefillTimeInMinutes {
		get {
			return PlayerPrefs.GetInt (energyRefillKey, 5);
		}
		set {
			PlayerPrefs.SetInt (energyRefillKey , value);
			PlayerPrefs.Save ();
		}
	}

	private const int timeSpanInMinutes = 1440;		//in minutes  = 24 hours
	private const bool resetAfterTimeSpan = true;
	private static readonly string energyRefillKey = "energyRefillKey";

	public const int default_oneEnergyRefillTimeInMinutes = 5;
	public const float default_numEaglesForUpgradeDeliveryMinute = 0.2f;
	private const string NumEaglesForUpgradeDeliveryMinuteKey = "NumEaglesForUpgradeDeliveryMinute_Key";

	public const int default_refillPrice = 10;
	private const string EnergyRefillPriceKey = "EnergyRefillPrice_Key";

	public const int default_headshotBonus = 5;
	private const string HeadshotBonusKey = "HeadshotBonus_Key";
	static float _numEaglesForUpgradeDeliveryMinute = default_numEaglesForUpgradeDeliveryMinute;
	static bool numEaglesForUpgradeDeliveryMinuteAssigned = false;
	/// <summary>
	/// Rate used to price instant delivery. A stored positive value is cached for the session. A
	/// missing or non-positive value is re-read on each get, and the default or last cached value
	/// is returned. The setter writes storage only, so once a value is cached the getter keeps
	/// returning it for the rest of the session.
	/// </summary>
	public static float NumEaglesForUpgradeDeliveryMinute {
		get{
			if (numEaglesForUpgradeDeliveryMinuteAssigned)
				return _numEaglesForUpgradeDeliveryMinute;
			else{
				float val = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(NumEaglesForUpgradeDeliveryMinuteKey , default_numEaglesForUpgradeDeliveryMinute);
				if (val > 0f){
					_numEaglesForUpgradeDeliveryMinute = val;
					numEaglesForUpgradeDeliveryMinuteAssigned = true;
				}
				return _numEaglesForUpgradeDeliveryMinute;
			}
		}
		set{
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat(NumEaglesForUpgradeDeliveryMinuteKey , value);
		}
	}
	public static int refillPrice{
		get{
			return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(EnergyRefillPriceKey , default_refillPrice);
		}
		set{
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(EnergyRefillPriceKey , value);
		}
	}
	public static int headshotBonus{
		get{
			return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(HeadshotBonusKey , default_headshotBonus);
		}
		set{
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(HeadshotBonusKey , value);
		}
	}
	
	/// <summary>
	/// Gates energy regeneration in Update; while false, Update only refreshes the time sync.
	/// </summary>
	public static bool CanSavePrefs = false;
	#region UPGRADE_DELIVERY_TIMES KEYS

	public const string enableEnergyAutoRefill = "enableEnergyAutoRefill";

	public const string localTimeSuffix = "_local";
	public const string serverTimeSuffix = "_server";
	/// <summary>
	/// Ongoing-upgrade keys are the upgrade name plus one of these suffixes. The local and server
	/// forms differ only in the last part, which is why the code switches between them with string
	/// Replace.
	/// </summary>
	public const string ongoingUpgradeKeySuffixLocal = "_deliveryTime" + localTimeSuffix;
	public const string ongoingUpgradeKeySuffixServer = "_deliveryTime" + serverTimeSuffix;
	/// <summary>
	/// Key of the list of every ongoing local key, each followed by the separator, e.g.
	/// "A_deliveryTime_local,B_deliveryTime_local,".
	/// </summary>
	public const string ongoingUpgradesKeys = "ongoingUpgradesKeys";
	public const char ongoingUpgradesSeparator = ',';

	/// <summary>
	/// At most one pending timer per local key; created lazily by SetDelayedUpgradeCallback.
	/// </summary>
	static Dictionary<string, Sequence> delayedUpgradeCallbacks;

	private const string upgradeDeliveryTimeForWeaponKey = "weaponUpgradeDeliveryTimeForLevel_";
	/// <summary>
	/// Default weapon delivery times in seconds, for levels 1 to 7.
	/// </summary>
	private static readonly int[] defaultLevelTime = new int[] { 30, 5 * 60, 15 * 60, 30 * 60, 60 * 60, 2 * 60 * 60, 3 * 60 * 60};

	/// <summary>
	/// Re-arms the timers a restart loses and applies any delivery whose deadline passed while the
	/// game was closed. The trailing separator leaves an empty last entry, which the empty check
	/// skips, and entries whose deadline key is gone are ignored too.
	/// </summary>
	public static void RestoreUpgradesDeliveryTimes(){
		if (!PersistentData.HasKey(ongoingUpgradesKeys)) return;
		string[] keys = PersistentData.GetString(ongoingUpgradesKeys, string.Empty, PersistentData.StartTrackMode.encrypted).Split(ongoingUpgradesSeparator);

		long delayInSeconds;
		foreach(string key in keys){
			if (string.IsNullOrEmpty(key) || !PersistentData.HasKey(key)) continue;
			// The server deadline is used only when it was stored and sync is currently up;
			// otherwise the local one is used. Both are whole seconds, so the difference is
			// seconds remaining.
			string serverKey = key.Replace(localTimeSuffix, serverTimeSuffix);
			//calculate remaining seconds
			if (PersistentData.HasKey(serverKey) && isSync){
				delayInSeconds = PersistentData.GetLong(serverKey, 0, PersistentData.StartTrackMode.encrypted) - serverTime;
			} else {
				delayInSeconds = PersistentData.GetLong(key, 0, PersistentData.StartTrackMode.encrypted) - localTime;
			}

			//execute if already complete
			if (delayInSeconds <= 0){
				UpgradeItem(key);
				RemoveOngoingUpgrade(key, false);
			} else {
				// Per-iteration copies keep each closure bound to its own key and delay.
				long delayInSeconds2 = delayInSeconds;
				string keyParam = key;
				SetDelayedUpgradeCallback(
					delayInSeconds2
					, () => {
					UpgradeItem(keyParam);
				}
				, key
				);
			}
		}
	}
	/// <summary>
	/// Remaining seconds of pending deliveries, in stored order, using the same server-or-local
	/// choice as RestoreUpgradesDeliveryTimes. Deliveries already due are dropped, and null means
	/// no list was ever stored.
	/// </summary>
	public static List<long> GetUpgradesDeliveryTimes(){
		if (!PersistentData.HasKey(ongoingUpgradesKeys)) return null;
		string[] keys = PersistentData.GetString(ongoingUpgradesKeys, string.Empty, PersistentData.StartTrackMode.encrypted).Split(ongoingUpgradesSeparator);
		List<long> result = new List<long>();

		long remainingSeconds;
		foreach(string key in keys){
			if (string.IsNullOrEmpty(key) || !PersistentData.HasKey(key)) continue;
			string serverKey = key.Replace(localTimeSuffix, serverTimeSuffix);
			//calculate remaining seconds
			if (PersistentData.HasKey(serverKey) && isSync){
				remainingSeconds = PersistentData.GetLong(serverKey, 0, PersistentData.StartTrackMode.encrypted) - serverTime;
			} else {
				remainingSeconds = PersistentData.GetLong(key, 0, PersistentData.StartTrackMode.encrypted) - localTime;
			}

			//keep only pending deliveries
			if (remainingSeconds > 0){
				result.Add(remainingSeconds);
			}
		}
		return result;
	}
	/// <summary>
	/// Takes a full local key, meaning the name plus the local suffix, and returns false when no
	/// delivery is pending for it. The timer and stored deadlines are cleared before the stat and
	/// weapon are looked up. A key that fails that lookup therefore still ends its delivery without
	/// applying anything.
	/// </summary>
	public static bool UpgradeItem(string key){
		string[] possibleStats = new string[]{"clipCapacity", "accuracy", "fireRate", "cooldown", "zoom"};
		string currentStat = string.Empty;
		WeaponItem currentWeapon = null;
		GearItemUpgrade Upgrade = null;
		//finish if not upgrading or anything
		if (!IsUpgrading(key, false)) return false;

		if (delayedUpgradeCallbacks != null && delayedUpgradeCallbacks.ContainsKey(key)){
			delayedUpgradeCallbacks[key].Abort();
			delayedUpgradeCallbacks.Remove(key);
		}

		RemoveOngoingUpgrade(key, false);

		// The stat is the first name in possibleStats that the key contains, and the weapon is the
		// first available one whose itemKey the key contains.
		foreach(string possibleStat in possibleStats){
			if(key.Contains(possibleStat)){
				currentStat = possibleStat;
				break;
			}
		}
		if (string.IsNullOrEmpty(currentStat)) return false;


		List<WeaponItem> list = EquipmentManager.Instance.GetAllAvailableWeapons ();
		WeaponItem weapon = list.FirstOrDefault (weaponItem => key.Contains (weaponItem.itemKey));
		if (weapon == null) return false;
		currentWeapon = (WeaponItem) weapon;

		// The index into the stat's upgrade array is one more than what
		// PersistentDataAccessors.IsItemUpgraded returns; an index outside the array yields no
		// upgrade and a false result.
		int level = PersistentDataAccessors.IsItemUpgraded (weapon, currentStat) + 1;

		switch (currentStat) {
		case "accuracy": 
			Upgrade = level >= 0 && level < currentWeapon.UpgradesAccuracy.Length ? currentWeapon.UpgradesAccuracy[level]: null;
			break;
		case "fireRate": 
			Upgrade = level >= 0 && level < currentWeapon.UpgradesFireRate.Length ? currentWeapon.UpgradesFireRate[level]: null;
			break;
		case "zoom": 
			Upgrade = level >= 0 && level < currentWeapon.UpgradesZoom.Length ? currentWeapon.UpgradesZoom[level]: null;
			break;
		case "clipCapacity": 
			Upgrade = level >= 0 && level < currentWeapon.UpgradesClipCapacity.Length ? currentWeapon.UpgradesClipCapacity[level]: null;
			break;
		case "cooldown": 
			Upgrade = level >= 0 && level < currentWeapon.UpgradesCooldown.Length ? currentWeapon.UpgradesCooldown[level]: null;
			break;
		}

		if (Upgrade == null) return false;
		// The applied-level counter lives under itemKey_stat, not under the delivery key; it is
		// incremented, saved and dispatched with its new value.
		key = weapon.itemKey + "_" + currentStat;

		//Set item upgraded
		var upgradeValue = PersistentData.GetInt(key, 0, PersistentData.StartTrackMode.encrypted) + 1;
		PersistentData.SetInt(key,
		                      upgradeValue,
		                      true);
		PersistentData.Save ();
		Evt<GearItem, string, GearItemUpgrade, int>.Dispatch ("UserUpgradeItem", weapon, currentStat, Upgrade, upgradeValue);
		return true;
	}

	/// <summary>
	/// Takes a bare upgrade name; appending the local suffix lets UpgradeItem finish the delivery
	/// at once and cancel its timer.
	/// </summary>
	public static void BuyInstantUpgradeDelivery(string upgradeName){
		if (!IsUpgrading(upgradeName)) return;
		upgradeName += ongoingUpgradeKeySuffixLocal;

		//This function adds the upgrade permanently and executes any pending callback
		UpgradeItem(upgradeName);
	}

	/// <summary>
	/// Price is ceil(seconds / 60 × rate): with 600 s left and rate 0.2, 10 minutes × 0.2 gives 2.
	/// Zero or negative time costs nothing.
	/// </summary>
	public static int ConvertAwaitingTimeToInstantDeliveryPrice (long time) {
		if (time<=0){
			return 0;
		}

		//The calculation is: Gems = TimeInMinutes/5;
		int timeInMinutes = Mathf.CeilToInt(time/60f / NumEaglesForUpgradeDeliveryMinute);
		int divisionValue = Mathf.CeilToInt(time/60f * NumEaglesForUpgradeDeliveryMinute);
		return divisionValue;
	}

	public static int GetUpgradeDeliveryTimeForWeapon(int upgradeLevel){
		// Levels count from 1 (the first upgrade) and are clamped to 1 to 7, which read the
		// defaults for 30 s up to 3 h.
		upgradeLevel = Mathf.Clamp(upgradeLevel, 1, defaultLevelTime.Length);
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(upgradeDeliveryTimeForWeaponKey + upgradeLevel, defaultLevelTime[upgradeLevel - 1]);
	}
	
	/// <summary>
	/// Stores the level exactly as given, but reads clamp the level first, so an override outside 1
	/// to 7 is never read back.
	/// </summary>
	public static void SetUpgradeDeliveryTimeForWeapon(int upgradeLevel, int time){
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(upgradeDeliveryTimeForWeaponKey + upgradeLevel, time);
	}
	/// <summary>
	/// Clears stored overrides for levels 0 to 7, so later reads fall back to the defaults.
	/// </summary>
	public static void ResetUpgradeDeliveryTimesForWeapons(){
		for(int i = 0; i <= defaultLevelTime.Length; i++){
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey(upgradeDeliveryTimeForWeaponKey + i);
		}
	}
	#endregion

	#region FASTER UPGRADE DELIVERY KEYS
	private const string weaponUpgradeFasterDelivery = "weaponUpgradeFasterDelivery_";
	/// <summary>
	/// Per-upgrade flag set when SetNewTimeUntilUpgradeDelivery halves a delivery; nothing here
	/// clears it.
	/// </summary>
	public static void SetFasterUpgradeDeliveryUsedToTrueForWeapon(string upgradeName){
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(weaponUpgradeFasterDelivery + upgradeName, true);
	}
	
	public static bool GetFasterUpgradeDelivery(string upgradeName){
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool(weaponUpgradeFasterDelivery + upgradeName);
	}
	#endregion


	#region POWERUP UPGRADE DELIVERY TIME KEYS
	/// <summary>
	/// Powerup deliveries take 0 seconds unless a level has an override, and powerup levels are not
	/// clamped.
	/// </summary>
	private const int default_upgradeDeliveryTimeForPowerup = 0;
	private const string upgradeDeliveryTimeForPowerupKey = "powerupUpgradeDeliveryTimeForLevel_";
	
	public static int GetUpgradeDeliveryTimeForPowerup(int upgradeLevel){
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(upgradeDeliveryTimeForPowerupKey + upgradeLevel, default_upgradeDeliveryTimeForPowerup);
	}
	
	public static void SetUpgradeDeliveryTimeForPowerup(int upgradeLevel, int time){
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(upgradeDeliveryTimeForPowerupKey + upgradeLevel, time);
	}
	/// <summary>
	/// Deletes overrides for levels 0 to numUpgradeLevels − 1.
	/// </summary>
	public static void ResetAllUpgradeDeliveryTimesForPowerup(int numUpgradeLevels){
		for(int i = 0; i < numUpgradeLevels; i++){
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey(upgradeDeliveryTimeForPowerupKey + i);
		}
	}

	#endregion

	/// <summary>
	/// Any GearItem that is not a WeaponItem uses the powerup table.
	/// </summary>
	public static int GetUpgradeDeliveryTimeFor(GearItem item, int upgradeLevel){
		if (item is WeaponItem){
			return GetUpgradeDeliveryTimeForWeapon(upgradeLevel);
		} else {
			return GetUpgradeDeliveryTimeForPowerup(upgradeLevel);
		}
	}

	public static void SetUpgradeDeliveryTimeFor(GearItem item, int upgradeLevel, int time){
		if (item is WeaponItem){
			SetUpgradeDeliveryTimeForWeapon(upgradeLevel, time);
		} else {
			SetUpgradeDeliveryTimeForPowerup(upgradeLevel, time);
		}
	}

	/// <summary>
	/// With addSuffix false, the caller passes a full local key. Only the local key is checked, so
	/// a server key alone does not count as upgrading.
	/// </summary>
	public static bool IsUpgrading(string upgradeName, bool addSuffix = true){
		if (addSuffix) {
			upgradeName += ongoingUpgradeKeySuffixLocal;
		}
		return PersistentData.HasKey(upgradeName);
	}
	/// <summary>
	/// Does nothing if a delivery for this name is already pending; deliveryTime is in seconds. The
	/// server deadline is stored only while synced, so deliveries started offline are later read on
	/// local time.
	/// </summary>
	public static void StartUpgradeDelivery(string upgradeName, long deliveryTime){
		if (IsUpgrading(upgradeName)) return;

		string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
		string serverKey = upgradeName + ongoingUpgradeKeySuffixServer;

		PersistentData.SetLong(localKey, localTime + deliveryTime, true);

		if (DailyChallengeController.isSync){
			PersistentData.SetLong(serverKey, serverTime + deliveryTime, true);
		}
	
		Evt<string>.Dispatch("ItemDeliveryStarted", upgradeName);

		SetDelayedUpgradeCallback (deliveryTime,
		                          () => {
			UpgradeItem (localKey);
			}
		, localKey
		);

		//Add the ongoing upgrade key to the string with all ongoing upgrades keys
		//and save back to localStorage
		if (PersistentData.HasKey(ongoingUpgradesKeys)) {
			// Appends the key and a separator to the list; RemoveOngoingUpgrade strips the same
			// text again.
			string items = PersistentData.GetString(ongoingUpgradesKeys, string.Empty, PersistentData.StartTrackMode.encrypted);
			PersistentData.SetString(ongoingUpgradesKeys,
			                          items + localKey + ongoingUpgradesSeparator, true);
		}else{
			PersistentData.SetString(ongoingUpgradesKeys,
			                          localKey + ongoingUpgradesSeparator, true);
		}
		PersistentData.Save ();
	}
	/// <summary>
	/// With addSuffix true it takes a bare name and builds both keys. With false it takes a full
	/// local key and derives the server key by swapping the suffix. Both keys and the list entry
	/// are deleted even if no delivery was pending.
	/// </summary>
	public static void RemoveOngoingUpgrade(string upgradeName, bool addSuffix = true){
		string localKey = upgradeName;
		string serverKey = addSuffix ? upgradeName : upgradeName.Replace(localTimeSuffix, serverTimeSuffix);
		if (addSuffix) {
			localKey += ongoingUpgradeKeySuffixLocal;
			serverKey += ongoingUpgradeKeySuffixServer;
		}

		PersistentData.DeleteKey(localKey);
		PersistentData.DeleteKey(serverKey);
		//Remove the ongoing upgrade key from the string with all ongoing upgrades keys
		//and save back to localStorage
		if (PersistentData.HasKey(ongoingUpgradesKeys)) {
			string items = PersistentData.GetString(ongoingUpgradesKeys, string.Empty, PersistentData.StartTrackMode.encrypted);
			PersistentData.SetString(ongoingUpgradesKeys,
			                         items.Replace(localKey + ongoingUpgradesSeparator, string.Empty), true);
		}
		PersistentData.Save ();
	}

	/// <summary>
	/// Any existing timer for the key is aborted first, so at most one runs per key. Timers are
	/// tied to the RestoreUpgradesDelivery singleton's game object, and the long delays passed in
	/// arrive as float seconds.
	/// </summary>
	static void SetDelayedUpgradeCallback(float delay, UnityHelpers.Call.Delegate call, string key){
		if (delayedUpgradeCallbacks == null){
			delayedUpgradeCallbacks = new Dictionary<string, Sequence>();
		} else {
			if (delayedUpgradeCallbacks.ContainsKey(key)){
				delayedUpgradeCallbacks[key].Abort();
				delayedUpgradeCallbacks.Remove(key);
			}
		}
		delayedUpgradeCallbacks.Add(key,
		                            UnityHelpers.Delayed.Call(
			delay,
			call
			, MonoSingleton<RestoreUpgradesDelivery>.instance.gameObject
		));
	}
	/// <summary>
	/// Seconds left for a bare upgrade name. The result is negative once overdue, and long.MaxValue
	/// when no local deadline exists and the server one can't be used.
	/// </summary>
	public static long GetTimeUntilUpgradeDelivery(string upgradeName){
		string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
		string serverKey = upgradeName + ongoingUpgradeKeySuffixServer;

		if (PersistentData.HasKey(serverKey) && isSync){
			return PersistentData.GetLong(serverKey, 0, PersistentData.StartTrackMode.encrypted) - serverTime;
		}else{
			if (!PersistentData.HasKey(localKey)) return long.MaxValue;

			return PersistentData.GetLong(localKey, 0, PersistentData.StartTrackMode.encrypted) - localTime;
		}
	}

	/// <summary>
	/// Halves the remaining time and records that the faster delivery has been used. For 600 s
	/// left, delivery moves to 300 s from now. The delivery timer is rescheduled to the new time.
	/// </summary>
	public static void SetNewTimeUntilUpgradeDelivery(string upgradeName, int upgradeNumber){
		string localKey = upgradeName + ongoingUpgradeKeySuffixLocal;
		string serverKey = upgradeName + ongoingUpgradeKeySuffixServer;

		// server sync available
		if (PersistentData.HasKey(serverKey) && isSync){
			// Remaining time uses integer division, so 601 s halves to 300. The local deadline is
			// rewritten from the same halved value so both clocks agree.
			long remainingTime = (PersistentData.GetLong(serverKey, 0, PersistentData.StartTrackMode.encrypted) - serverTime)/2;
			PersistentData.SetLong(serverKey, serverTime + remainingTime, true);
			PersistentData.SetLong(localKey, localTime + remainingTime, true);
			SetFasterUpgradeDeliveryUsedToTrueForWeapon(upgradeName + "_" + upgradeNumber);
			SetDelayedUpgradeCallback(remainingTime, () => { UpgradeItem(localKey); }, localKey);
		}else{ //only local time
			if (!PersistentData.HasKey(localKey)) return;
			
			long remainingTime = (PersistentData.GetLong(localKey, 0, PersistentData.StartTrackMode.encrypted) - localTime)/2;
			PersistentData.SetLong(localKey, localTime + remainingTime, true);
			// Without sync the server deadline is dropped, so later reads use only the halved
			// local one.
			PersistentData.DeleteKey(serverKey);
			SetFasterUpgradeDeliveryUsedToTrueForWeapon(upgradeName + "_" + upgradeNumber);
			SetDelayedUpgradeCallback(remainingTime, () => { UpgradeItem(localKey); }, localKey);
		}
	}

	#region TIME CONTROLLER
	/// <summary>
	/// Setting the server time also records the local clock at that moment, and serverTime
	/// extrapolates from there: set 1000 when local is 500, and at local 530 serverTime reads 1030.
	/// </summary>
	public static long serverTimestamp {
		set{
			_serverTimestamp = value;
			_localTimestamp = localTime;
		}
	}
	static long _serverTimestamp = 0;
	static long _localTimestamp = 0;

	public static long serverTime {
		get{
			return _serverTimestamp + (localTime - _localTimestamp);
		}
	}

	/// <summary>
	/// False until a positive server timestamp has been set, and whenever the GetTimeStamp
	/// singleton reports no sync.
	/// </summary>
	public static bool isSync {
		get{
			return _serverTimestamp > 0 && MonoSingleton<GetTimeStamp>.instance.IsSync;
		}
	}

	static readonly DateTime time1970 = new DateTime (1970, 1, 1,0, 0, 0,0);
	/// <summary>
	/// Whole seconds taken from DateTime.Now, the device's local wall clock.
	/// </summary>
	public static long localTime {
		get {
			return (long)DateTime.Now.Subtract (time1970).TotalSeconds;
		}
	}
	#endregion

	#region ENERGY REFILL
	//Use this to retrieve the current available energy
	public static int GetCurrentEnergy(){
		return currentEnergy;
	}

	//Use this to retrieve the max available energy
	public static int GetMaxEnergy(){
		return MaxEnergy;
	}

	/// <summary>
	/// Returns the absolute deadline on the clock that the last SetNextEnergyTimeStamp chose,
	/// falling back to local if sync has since been lost.
	/// </summary>
	public static long GetNextEnergyTime(){
		if (isSync && nextEnergyTimeUseServer) {
			return nextEnergyTimeServer;
		} else {
			return nextEnergyTimeLocal;
		}
	}

	public static long GetTimeUntilNextEnergy(){
		if (isSync && nextEnergyTimeUseServer){
			return nextEnergyTimeServer - serverTime;
		}else{
			return nextEnergyTimeLocal - localTime;
		}
	}

	public static bool HasMaxEnergy(){
		return currentEnergy == MaxEnergy;
	}

	/// <summary>
	/// Spends only if enough energy is available and otherwise does nothing. Spending from full
	/// starts the regeneration deadline now; while below max, the running deadline is kept. The
	/// event fires before the decrement.
	/// </summary>
	public static void UseEnergy(int pEnergy = 1){
		if (currentEnergy >= pEnergy){
			if (HasMaxEnergy()){
				SetNextEnergyTimeStamp();
			}
			Evt.Dispatch("EnergyConsumed");
			currentEnergy -= pEnergy;
		}
	}
	public static void UseAllEnergy(){
		currentEnergy = 0;
	}

	public static void RefillEnergyToMax(){
		currentEnergy = GetMaxEnergy();
	}
	public static void AddFreeEnergy(){
		// Adds one unit, capped at MaxEnergy.
		currentEnergy = Mathf.Min(currentEnergy = currentEnergy + 1, MaxEnergy);
    }
    static Action ceu;
    /// <summary>
    /// The refill action is built once and cached in ceu. With enough hard currency, it pays and
    /// refills at once; otherwise a purchase popup opens with the refill action as its callback.
    /// The analytics event reports how many units the refill adds, counted before refilling.
    /// </summary>
    public static void BuyEnergy(){
        if (ceu == null) {
            ceu = () => {
                UserPreferences.HardCurrency -= refillPrice;
                Evt<bool, int, int>.Dispatch("GameAnalytics.EnergyBought", false, refillPrice, MaxEnergy - currentEnergy);
                currentEnergy = GetMaxEnergy();
            };
        }
		Action RefillEnergy = ceu;
        if (UserPreferences.HardCurrency >= refillPrice)
            RefillEnergy();
        else {
            PopupLoader.PopupDelegate<PurchasePopup> del = purchasePopup => purchasePopup.Show(refillPrice, false, "NOT_ENOUGH_ENERGY", () => RefillEnergy(), null, string.Empty);
            PopupLoader.Instance.GetPopup(del, null);
        }
	}

    /// <summary>
    /// Re-requests a server timestamp while unsynced, then credits regenerated energy when
    /// CanSavePrefs allows. A zero local deadline means none was ever set, so that call only starts
    /// one.
    /// </summary>
    public static void Update(){
        if (!isSync) GetTimeStamp.instance.Refresh();

        if (!CanSavePrefs) return;

		if (nextEnergyTimeLocal == 0){
			SetNextEnergyTimeStamp();
			return;
		}

		if (isSync && nextEnergyTimeUseServer){
			if (serverTime > nextEnergyTimeServer && !HasMaxEnergy()){
				// One unit is credited for reaching the deadline plus one per further whole
				// interval. With an interval of 300 s, deadline 1000 and now 1650, remainingSec
				// 1650, 1350 and 1050 each exceed 1000, giving 3 units. The new deadline is now
				// plus one interval, so the 50 s already spent toward a fourth unit is not carried
				// over.
				long remainingSec = serverTime;
				while(remainingSec > nextEnergyTimeServer && currentEnergy < MaxEnergy){
					currentEnergy++;
					remainingSec -= oneEnergyRefillTimeInMinutes * 60;
					Evt.Dispatch("EnergyRefilled");
				}
				SetNextEnergyTimeStamp();
			}
		}else{
			if (localTime > nextEnergyTimeLocal && !HasMaxEnergy()){
				long remainingSec = localTime;
				while(remainingSec > nextEnergyTimeLocal && currentEnergy < MaxEnergy){
					currentEnergy++;
					remainingSec -= oneEnergyRefillTimeInMinutes * 60;
					Evt.Dispatch("EnergyRefilled");
				}
				SetNextEnergyTimeStamp();
			}
		}
	}

	/// <summary>
	/// Deadlines are stored unencrypted as decimal strings, default "0", and saved on every write.
	/// </summary>
	static long nextEnergyTimeServer {
		get{
			return long.Parse(PersistentData.GetString("nextEnergyTimeServer", "0", PersistentData.StartTrackMode.notEncrypted));
		}
		set{
			PersistentData.SetString("nextEnergyTimeServer", value.ToString(), false);
			PersistentData.Save ();
		}
	}
	static long nextEnergyTimeLocal {
		get{
			return long.Parse(PersistentData.GetString("nextEnergyTimeLocal", "0", PersistentData.StartTrackMode.notEncrypted));
		}
		set{
			PersistentData.SetString("nextEnergyTimeLocal", value.ToString(), false);
			PersistentData.Save ();
		}
	}

	/// <summary>
	/// Set by SetNextEnergyTimeStamp to record which clock the current deadline was taken on.
	/// </summary>
	static bool nextEnergyTimeUseServer {
		get{
			if (PersistentData.GetInt ("nextEnergyTimeUseServer", 0, PersistentData.StartTrackMode.notEncrypted) == 0){
				return false;
			}else
				return true;
		}
		set{
			PersistentData.SetInt("nextEnergyTimeUseServer", value?1:0, false);
			PersistentData.Save ();
		}
	}

	/// <summary>
	/// -1 means the stored energy has not been read yet this session.
	/// </summary>
	static int _cachedCurrentEnergy = -1;

	//PlayerPrefs values
	static int currentEnergy {
		// Reads are capped at MaxEnergy, so lowering MaxEnergy hides any stored surplus without
		// rewriting it.
		get {
			if(_cachedCurrentEnergy < 0) {
				_cachedCurrentEnergy = PersistentData.GetInt("dc_energy", MaxEnergy, PersistentData.StartTrackMode.encrypted);
			}

            int actualEnergy = Mathf.Min(_cachedCurrentEnergy, MaxEnergy);
			return actualEnergy;
		}
		
		set {
			// Writes are not clamped. Any drop from the stored value is added to
			// UserPreferences.LifetimeEnergyUsed before the new value is saved and cached.
			int currentEnergy = PersistentData.GetInt("dc_energy", MaxEnergy, PersistentData.StartTrackMode.encrypted);
			if (value<currentEnergy){
				UserPreferences.LifetimeEnergyUsed += currentEnergy - value;
			}
			PersistentData.SetInt ("dc_energy", value, true);
			PersistentData.Save ();
			_cachedCurrentEnergy = value;
		}
	}

	public const int MAX_ENERGY_DEFAULT = 8;
	private const string MAX_ENERGY = "DailyChallangeController.MaxEnergy";

	/// <summary>
	/// Obscured pref with a default of 8.
	/// </summary>
	public static int MaxEnergy {
		get { return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(MAX_ENERGY, MAX_ENERGY_DEFAULT); }
		set { CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(MAX_ENERGY, value); }
	}

	/// <summary>
	/// The next deadline is one interval from now, always on the local clock and also on the server
	/// clock when synced; the flag tells Update which one to test.
	/// </summary>
	static void SetNextEnergyTimeStamp(){
		long toAdd = oneEnergyRefillTimeInMinutes * 60;
		if (isSync){
			nextEnergyTimeLocal = localTime + toAdd;
			nextEnergyTimeServer = serverTime + toAdd;
			nextEnergyTimeUseServer = true;
		}else{
			nextEnergyTimeLocal = localTime + toAdd;
			nextEnergyTimeUseServer = false;
		}
	}
	#endregion

	/// <summary>
	/// Values below 1 minute are ignored.
	/// </summary>
	public static void SetOneEnergyRefillTime(int numMinutes){
		if (numMinutes < 1) return;

		oneEnergyRefillTimeInMinutes = numMinutes;
	}
}
