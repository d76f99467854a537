/*
 * Acts as the scene-persistent hub for gear data. It is built from one serialized gear collection,
 * which it caches lazily as a weapon-only list and as a full gear list. Ownership, equip slots,
 * upgrade levels and item counts are read through PersistentDataAccessors. From these it answers
 * queries about bought, equipped and locked weapons and their power, and it picks weapons for
 * rewards and offers. It also applies consumable gear to the Player-tagged object. Awake must
 * register the singleton before other code reads Instance. Index-based lookups rely on the cached
 * weapon order matching the collection order.
 */
using UnityEngine;


using System;

using System.Linq;

using System.Collections.Generic;

public class EquipmentManager : MonoBehaviour {
    
    /// <summary>
    /// Key under which LastWeaponUsed is stored.
    /// </summary>
    private const string LAST_WEAPON_USED = "last_weapon_used";

    /// <summary>
    /// Source for both lazy caches below; its items are read once, on the first access of
    /// AllWeapons or AllGears.
    /// </summary>
    [SerializeField]
    private GearItemCollection allGearsCollection;

    [HideInInspector]
    public GearItem itemToShow;

    /// <summary>
    /// Null until AllWeapons is first read, then filled once and never rebuilt, so later changes to
    /// the collection are not picked up.
    /// </summary>
    private List<WeaponItem> _allWeapons;
    /// <summary>
    /// Copy of the collection's item list, made on first access of AllGears; only the list is new,
    /// the items are the same objects.
    /// </summary>
    private List<GearItem> _allGears;

    public EquipmentManager() {
    }
    /// <summary>
    /// Reads with an empty-string default in unencrypted mode; each assignment writes the key and
    /// calls Save at once, so every set persists immediately.
    /// </summary>
    public static string LastWeaponUsed {
	    get {
		    return Galnovia.PersistentData.GetString(LAST_WEAPON_USED, string.Empty, Galnovia.PersistentData.StartTrackMode.notEncrypted);
	    }
	    set {
		    Galnovia.PersistentData.SetString(LAST_WEAPON_USED, value, false);
		    Galnovia.PersistentData.Save();
	    }
    }
    public static WeaponItem TrialWeapon { get; set; }
    public static WeaponSkin TrialWeaponSkin { get; set; }
    /// <summary>
    /// Keeps collection order and drops entries whose cast to WeaponItem fails Unity's bool check.
    /// That removes non-weapon gear and missing references. GetPrimaryWeaponIndex and
    /// GetSecondaryWeaponIndex return positions in this list, so they stay valid only while the
    /// cache is unchanged.
    /// </summary>
    List<WeaponItem> AllWeapons {
        get {
            if (_allWeapons == null) {
                _allWeapons = new List<WeaponItem>();
                List<GearItem> gears = allGearsCollection.items;
                foreach(GearItem item in gears) {
                    var wep = item as WeaponItem;
                    if (wep)
                        _allWeapons.Add(wep);
                }
            }
			return _allWeapons;
		}
	}

	List<GearItem> AllGears {
        get {
            if (_allGears == null) {
                _allGears = new List<GearItem>(allGearsCollection.items);
            }
            return _allGears;
        }
    }

    /// <summary>
    /// Each named-item property does a fresh linear search by item key through GetGearItemByKey and
    /// yields null when no gear has that key.
    /// </summary>
    public GearItem AdrenalineItem {
        get {
            return GetGearItemByKey("adrenaline");
        }
    }
    public GearItem GrenadeItem {
        get {
            return GetGearItemByKey("grenade");
        }
    }
    public GearItem MedkitItem {
        get {
            return GetGearItemByKey("medkit");
        }
    }
    public GearItem SpotterItem {
        get {
            return GetGearItemByKey("spotter");
        }
    }

    /// <summary>
    /// The first instance survives scene loads and registers itself. A later duplicate destroys its
    /// own GameObject and returns before any checks or price updates run.
    /// </summary>
    void Awake() {
        if (instance != null) {
            Destroy(gameObject);
            return;
        } else {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        // InternalChecks only logs, so a missing collection does not stop the weapon scan below.
        InternalChecks();

        var arr = GetAllAvailableWeapons();
        // Refreshes upgrade prices at startup, and only for weapons that report theirs as out of
        // date.
        foreach (var weapon in arr) {
            if (!weapon.AreUpgradesPricesUpdated())
                weapon.UpdateUpgradesPrices();
       }
    }

    /// <summary>
    /// Clears the static reference only when this object is the registered one, so destroying a
    /// duplicate in Awake leaves the live instance in place.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

	/// <summary>
	/// Logs an error but still returns null when read before Awake has run or after destruction;
	/// callers must handle null.
	/// </summary>
	public static EquipmentManager Instance {
		get 
		{
			if (instance == null) {
				DDebug.LogError("Instance was not created", LogTags.defaultTag );
			}
			return instance;
		}
	}

	void InternalChecks() {
		if (allGearsCollection == null) {
			DDebug.LogError("AllGears collection is missing in EquipmentManager", LogTags.defaultTag );
		} 
	}

	/// <summary>
	/// Linear search in collection order; the first weapon whose availableSkins contains the skin
	/// wins, else null.
	/// </summary>
	public WeaponItem GetWeaponForSkin(WeaponSkin skin) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		foreach(WeaponItem weapon in personalWeaponItems) {
			if (weapon.availableSkins.Contains(skin))
				return weapon;
		}

		return null;
	}

	/// <summary>
	/// Scans unbought, non-consumable weapons in list order. It returns at once the first
	/// non-pistol whose base power reaches totalPower. Any other candidate whose base power beats
	/// the running maximum is remembered, and that includes pistols at or above the threshold.
	/// Example with totalPower 50: a rifle of 40 sets the maximum to 40, then a pistol of 60
	/// replaces it, so the pistol is returned. Candidates with base power 0 are never remembered
	/// because of the strict comparison.
	/// </summary>
	public GearItem GetFirstNotUnlockedWeaponWithTotalPower(int totalPower) {
		List<WeaponItem> personalWeaponItems = AllWeapons;

		int maxPower = 0;
		WeaponItem weakestItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon)) {
				if (weapon.weaponBasePower >= totalPower && weapon.category != GearItem.GearItemCategory.PISTOL) 
					return weapon;
				else if (weapon.weaponBasePower > maxPower) {
					maxPower = weapon.weaponBasePower;
					weakestItem = weapon;
				}
			}
		}

		// With no remembered candidate, for example when every weapon is bought, falls back to the
		// first weapon in the list.
		if (weakestItem == null)
			return personalWeaponItems[0];

		return weakestItem;
	}

	/// <summary>
	/// A null category list picks uniformly from all weapons. Otherwise the matches for each
	/// category are appended in turn, so a category listed twice doubles its weapons' odds. The
	/// categories passed must match at least one weapon, because an empty result leaves nothing to
	/// index.
	/// </summary>
	public WeaponItem GetRandomWeapon(List<GearItem.GearItemCategory> allowedCategories = null) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		if (allowedCategories == null)
			return personalWeaponItems [UnityEngine.Random.Range(0, personalWeaponItems.Count)];

		List<WeaponItem> suitableWeapons = new List<WeaponItem> ();

		foreach (GearItem.GearItemCategory category in allowedCategories) {
			suitableWeapons.AddRange(personalWeaponItems.Where(x => x.category == category).ToList());
		}
		return suitableWeapons [UnityEngine.Random.Range (0, suitableWeapons.Count)];
	}

	/// <summary>
	/// Candidates are unbought, non-consumable weapons of exactly this tier, excluding pistols and
	/// sniper rifles; one is picked uniformly, or null when none qualify.
	/// </summary>
	public GearItem GetRandomWeaponWithTier(int tier) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		List<WeaponItem> curWeapons = new List<WeaponItem> ();
		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.tier == tier && weapon.category!=GearItem.GearItemCategory.PISTOL && weapon.category!=GearItem.GearItemCategory.SNIPER_RIFLE)
				curWeapons.Add(weapon);
		}

		if (curWeapons.Count > 0)
			return curWeapons [UnityEngine.Random.Range(0, curWeapons.Count)];
		else
			return null;
	}

	/// <summary>
	/// Same as the overload above but restricted to one category, with no pistol or sniper
	/// exclusion.
	/// </summary>
	public GearItem GetRandomWeaponWithTier(int tier, GearItem.GearItemCategory category) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		List<WeaponItem> curWeapons = new List<WeaponItem> ();
		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.tier == tier && weapon.category == category)
				curWeapons.Add(weapon);
		}

		if (curWeapons.Count > 0)
			return curWeapons [UnityEngine.Random.Range(0, curWeapons.Count)];
		else
			return null;
	}

	/// <summary>
	/// Finds the unbought, non-consumable weapon of the category with the smallest base power still
	/// at or above totalPower. On ties the strict less-than keeps the earlier list entry; returns
	/// null if none qualify.
	/// </summary>
	public GearItem GetWeakestWithTotalPower(int totalPower, GearItem.GearItemCategory category) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		WeaponItem weaponItem = null;
		int curPower = int.MaxValue;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.weaponBasePower >= totalPower && weapon.weaponBasePower < curPower && weapon.category == category) {
				weaponItem = weapon;
				curPower = weapon.weaponBasePower;
			}
		}

		return weaponItem;
	}

    /// <summary>
    /// Candidates are unbought, non-consumable weapons not in excluding whose base power reaches
    /// totalPower; the default 0 admits every such weapon. Returns null when none remain.
    /// </summary>
    public GearItem GetRandomWeaponForCrate(int totalPower = 0, List<WeaponItem> excluding = null) {

        List<WeaponItem> personalWeaponItems = AllWeapons;
        List<WeaponItem> curWeapons = new List<WeaponItem> ();
        foreach(WeaponItem weapon in personalWeaponItems) {
            if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon))
            {
                if (excluding != null && excluding.Contains(weapon)) 
                    continue;

                if(weapon.weaponBasePower >= totalPower)
                    curWeapons.Add(weapon);
            }
        }

        if (curWeapons.Count == 0)
            return null;

        // OrderBy is stable, so weapons with equal MaxWeaponPower keep their list order.
        curWeapons = curWeapons.OrderBy(x => x.MaxWeaponPower).ToList ();
        int[] chances = new int[curWeapons.Count];
        for (int i = 0; i < chances.Length; i++) {
            // Weight for sorted position i out of n is (8n - 8i) squared, so weaker weapons get
            // larger chances. Example with n = 3: 24² = 576, 16² = 256, 8² = 64. The value
            // returned by GetRandomReward is used as the index into the sorted list.
            chances [i] = (int)(chances.Length * 8 - i*8);
            chances [i] *= chances [i];
        }
        return curWeapons[RewardsController.GetRandomReward (chances)];
    }

	/// <summary>
	/// First pass looks at weapons that are bought or consumable, in this tier and not pistols, and
	/// keeps the highest WeaponPower. Ties keep the earlier weapon. If none match, the second pass
	/// returns the first unbought, non-consumable weapon of the tier, pistols included. The final
	/// fallback is the first weapon overall.
	/// </summary>
	public GearItem GetWeaponForSpecOpsWithTier(int tier) {
		int maxPower = 0;
		GearItem item = null;
		List<WeaponItem> personalWeaponItems = AllWeapons;
		foreach(WeaponItem weapon in personalWeaponItems) {
			if (weapon.consumable || PersistentDataAccessors.ItemIsBought(weapon)) {
				WeaponItem wItem = weapon as WeaponItem;
				// The comparison uses WeaponPower, and WeaponPower is also stored as the running
				// maximum, so upgrades are counted.
				if (wItem.tier == tier && wItem.WeaponPower > maxPower && wItem.category!=GearItem.GearItemCategory.PISTOL) {
					maxPower = wItem.WeaponPower;
					item = wItem;
				}
			}
		}
		if (item != null)
			return item;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon)) {
				WeaponItem wItem = weapon as WeaponItem;
				if (wItem.tier == tier) 
					return wItem;
			}
		}

		return personalWeaponItems [0];
	}

	/// <summary>
	/// GetEquippedWeapons always contains the secondary weapon, so Min never sees an empty list.
	/// </summary>
	public int GetLowestEquippedWeaponTier() {
		List<WeaponItem> personalWeaponItems = GetEquippedWeapons();
		return personalWeaponItems.Min(x => x.tier);
	}

	/// <summary>
	/// Reads the slot named "pistol". A null or empty key yields -1 without logging. A key not
	/// found runs the loop to Count, which logs and also yields -1. Example: a key matching the
	/// third weapon returns 2.
	/// </summary>
	public int GetPrimaryWeaponIndex() {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		string equippedKey = PersistentDataAccessors.GetEquippedItemInSlot("pistol");
		int index = 0;

		if (string.IsNullOrEmpty(equippedKey))
			index = -1;
		else {
			for(index = 0;index < personalWeaponItems.Count; index++) 
				if (personalWeaponItems[index].itemKey == equippedKey)
					break;
		}

		if (index >= personalWeaponItems.Count) {
			DDebug.LogError("Wrong weapon name", LogTags.defaultTag);
			return -1;
		}

		return index;
	}

	/// <summary>
	/// Null whenever the primary index is -1, that is, nothing valid is in the slot.
	/// </summary>
	public WeaponItem GetPrimaryWeapon() {
		int index = GetPrimaryWeaponIndex();
		if (index<0) 
			return null;
		return AllWeapons [index];
	}

	/// <summary>
	/// Zero when no primary weapon is equipped.
	/// </summary>
	public int GetPrimaryWeaponPower() {
        WeaponItem item = GetPrimaryWeapon();
        if (item != null)
			return item.WeaponPower;
		return 0;
    }

    /// <summary>
    /// Returns false for a null weapon or while this stat's upgrade awaits delivery. The stored
    /// upgrade level plus one is the index of the next tier; a stored 1, for example, checks the
    /// price at index 2. A next index past the array end, meaning fully upgraded, or an unknown
    /// stat name falls through to false. A balance exactly equal to the price counts as enough.
    /// </summary>
    public bool HasMoneyForWeaponUpgrade(WeaponItem weapon, string statName) {
		if (weapon == null || PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, statName))
			return false;
		
		int upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, statName) + 1;
		if (statName == "accuracy" && (upgradeIndex) <= (weapon.UpgradesAccuracy.Length - 1))
			return weapon.UpgradesAccuracy[upgradeIndex].Price <= UserPreferences.SoftCurrency;
		
		if (statName == "fireRate" && (upgradeIndex) <= (weapon.UpgradesFireRate.Length - 1))
			return weapon.UpgradesFireRate[upgradeIndex].Price <= UserPreferences.SoftCurrency;
		
		if (statName == "clipCapacity" && (upgradeIndex) <= (weapon.UpgradesClipCapacity.Length - 1))
			return weapon.UpgradesClipCapacity[upgradeIndex].Price <= UserPreferences.SoftCurrency;

		if (statName == "cooldown" && (upgradeIndex) <= (weapon.UpgradesCooldown.Length - 1))
			return weapon.UpgradesCooldown[upgradeIndex].Price <= UserPreferences.SoftCurrency;

		if (statName == "zoom" && (upgradeIndex) <= (weapon.UpgradesZoom.Length - 1))
			return weapon.UpgradesZoom[upgradeIndex].Price <= UserPreferences.SoftCurrency;
		
		return false;
	}

	/// <summary>
	/// Takes the cheapest next-tier price among accuracy, clip capacity, cooldown, and either zoom
	/// (when HasZoomUpgrades) or fire rate. Stats that are maxed or awaiting delivery are skipped.
	/// If every stat is skipped, minPrice stays int.MaxValue, so the result is true only at that
	/// exact balance.
	/// </summary>
	public bool HasMoneyForWeaponUpgrade(WeaponItem weapon) {
		if (weapon == null || !weapon.CouldBeUpgraded)
			return false;
		
		var minPrice = int.MaxValue;

		int upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, "accuracy") + 1;
		if (upgradeIndex <= (weapon.UpgradesAccuracy.Length - 1) && !PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "accuracy"))
			minPrice = weapon.UpgradesAccuracy[upgradeIndex].Price;

		upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, "clipCapacity") + 1;
		if (upgradeIndex <= (weapon.UpgradesClipCapacity.Length - 1) && !PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "clipCapacity"))
			minPrice = Mathf.Min(minPrice, weapon.UpgradesClipCapacity[upgradeIndex].Price);

		upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, "cooldown") + 1;
		if (upgradeIndex <= (weapon.UpgradesCooldown.Length - 1)  && !PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "cooldown"))
			minPrice = Mathf.Min(minPrice, weapon.UpgradesCooldown[upgradeIndex].Price);

		if (weapon.HasZoomUpgrades) {
			upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, "zoom") + 1;
			if (upgradeIndex <= (weapon.UpgradesZoom.Length - 1) && !PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "zoom"))
				minPrice = Mathf.Min(minPrice, weapon.UpgradesZoom[upgradeIndex].Price);
		} else {
			upgradeIndex = PersistentDataAccessors.IsItemUpgraded(weapon, "fireRate") + 1;
			if (upgradeIndex <= (weapon.UpgradesFireRate.Length - 1) && !PersistentDataAccessors.IsWaitingForUpgradeDelivery(weapon, "fireRate"))
				minPrice = Mathf.Min(minPrice, weapon.UpgradesFireRate[upgradeIndex].Price);
		}

		return minPrice <= UserPreferences.SoftCurrency;
	}

	/// <summary>
	/// Reads the slot named "weapon". Unlike the primary lookup, an empty key or an unknown key
	/// both fall back to index 0; an unknown key is also logged. The result is therefore always an
	/// index, never -1.
	/// </summary>
	public int GetSecondaryWeaponIndex() {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		string equippedKey = PersistentDataAccessors.GetEquippedItemInSlot("weapon");
		int index = 0;

		if (string.IsNullOrEmpty(equippedKey))
			index = 0;
		else {
			for(index = 0;index < personalWeaponItems.Count; index++) 
				if (personalWeaponItems[index].itemKey == equippedKey)
					break;
		}

		if (index >= personalWeaponItems.Count) {
			DDebug.LogError("Wrong weapon name", LogTags.defaultTag);
			return 0;
		}

		return index;
	}

	/// <summary>
	/// Because the index is never negative, this returns a list element, the first weapon when the
	/// slot is empty or unknown, and it needs a non-empty weapon list.
	/// </summary>
	public WeaponItem GetSecondaryWeapon() {
		int index = GetSecondaryWeaponIndex();
		var wep = AllWeapons [index];
		return wep;
	}

	/// <summary>
	/// Highest current WeaponPower among bought weapons, so upgrades count; 0 when nothing is
	/// bought.
	/// </summary>
	public int GetBestWeaponPower() {
        int bestPower = 0;
        List<GearItem> boughtWeapons = GetBoughtWeapons ();
		foreach (WeaponItem weapon in boughtWeapons) {
			if (weapon.WeaponPower > bestPower)
				bestPower = weapon.WeaponPower;
        }
        return bestPower;
    }

	/// <summary>
	/// Same as above but only weapons of the given tier are considered, so a tier with no bought
	/// weapon yields 0.
	/// </summary>
	public int GetBestWeaponPower(int tier) {
		int bestPower = 0;
		List<GearItem> boughtWeapons = GetBoughtWeapons ();
		foreach (WeaponItem weapon in boughtWeapons) {
			if (weapon.tier == tier && weapon.WeaponPower > bestPower)
				bestPower = weapon.WeaponPower;
		}
		return bestPower;
	}

    public bool IsUpgradingSecondaryWeaponPossible()
    {
        WeaponItem weapon = GetSecondaryWeapon();
        return weapon.CouldBeUpgraded;
    }

    public int GetSecondaryWeaponPower() {
        WeaponItem item = GetSecondaryWeapon();
        if  (item != null)
			return item.WeaponPower;
		return 0;
    }

    /// <summary>
    /// Ties return the primary value, which equals the secondary's in that case.
    /// </summary>
    public int GetBestEquippedWeaponPower() {
        int secondary = GetSecondaryWeaponPower();
        int primary = GetPrimaryWeaponPower();
        if (secondary > primary)
            return secondary;
        return primary;
    }

	public int GetBestEquippedWeaponPowerButNotSniper() {
		// These variants read GetPrimaryWeapon().category only when a primary weapon is equipped;
		// with none, the primary counts as zero power.
		int secondary = GetSecondaryWeaponPower();
		int primary = GetPrimaryWeaponPower();
		// A sniper secondary is zeroed so the primary decides; when both slots hold snipers the
		// result is 0.
		if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
			secondary = 0;
		if (GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
			primary = 0;

		return (secondary > primary) ? secondary : primary;
	}

	/// <summary>
	/// Only sniper-rifle slots count; a missing primary or non-sniper weapons contribute 0, so the
	/// result is 0 when neither slot holds a sniper.
	/// </summary>
	public int GetBestEquippedSniperWeaponPower() {
		int secondary = GetSecondaryWeaponPower();
		int primary = GetPrimaryWeaponPower();
		if (GetSecondaryWeapon().category != GearItem.GearItemCategory.SNIPER_RIFLE)
			secondary = 0;
		if (GetPrimaryWeapon() == null || GetPrimaryWeapon().category != GearItem.GearItemCategory.SNIPER_RIFLE)
			primary = 0;

		return (secondary > primary) ? secondary : primary;
	}

	/// <summary>
	/// Each slot contributes only when it is not a sniper rifle and its tier matches; otherwise it
	/// counts as 0.
	/// </summary>
	public int GetBestEquippedWeaponPowerButNotSniperForTier(int tier) {
		int secondary = GetSecondaryWeaponPower();
		int primary = GetPrimaryWeaponPower();
		if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE || GetSecondaryWeapon().tier != tier)
			secondary = 0;
		if (GetPrimaryWeapon() == null || GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE || GetPrimaryWeapon().tier != tier)
			primary = 0;

		return (secondary > primary) ? secondary : primary;
	}

	/// <summary>
	/// Unlike the non-sniper variants, two sniper slots give the larger power rather than 0. With
	/// exactly one sniper the other slot's power is returned. Example: a sniper secondary of 300
	/// with no primary returns the primary's 0.
	/// </summary>
	public int GetBestEquippedWeaponForSurvival() {
		int secondary = GetSecondaryWeaponPower();
		int primary = GetPrimaryWeaponPower();
		if (GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE) {
			if (GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
				return Mathf.Max(primary, secondary);
			return primary;
		} else if (GetPrimaryWeapon() != null && GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE) {
			return secondary;
		} else
			return Mathf.Max(primary, secondary);
	}

	/// <summary>
	/// Tier of the secondary slot's weapon, which resolves to the first weapon when that slot is
	/// empty.
	/// </summary>
	public int GetWeaponTier() {
		WeaponItem item = GetSecondaryWeapon();

		return (item != null) ? item.tier : 0;
	}
	public List<WeaponItem> GetAllAvailableWeapons() {
		return AllWeapons;
	}

	/// <summary>
	/// A null or empty key, or a key matching no weapon, is logged and answered with the secondary
	/// weapon instead of null.
	/// </summary>
	public WeaponItem GetWeaponByItemKey(string key)
	{
		if (!string.IsNullOrEmpty(key))
		{
			var weapon = GetAllAvailableWeapons().FirstOrDefault(x => x.itemKey == key);
			if (weapon != null)
			{
				return weapon;
			}
			Debug.LogError("Weapon with item key: " + key + " was not found in all available weapon, returned current secondary weapon");
			return GetSecondaryWeapon();
		}

		Debug.LogError("Last weapon used is null or em, returning secondary weapon");
		return GetSecondaryWeapon();
	}

	/// <summary>
	/// Sniper rifles in collection order, whether bought or not.
	/// </summary>
	public List<WeaponItem> GetAllSnipers() {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		return personalWeaponItems.Where(x => x.category == GearItem.GearItemCategory.SNIPER_RIFLE).ToList ();
	}

	public List<GearItem> GetAllAvailableGears() {
		return AllGears;
	}

	/// <summary>
	/// Bought weapons in collection order, returned typed as GearItem for callers that work with
	/// general gear.
	/// </summary>
	public List<GearItem> GetBoughtWeapons() {
		List<WeaponItem> allWeapons = AllWeapons;
		List<GearItem> boughtWeapons = new List<GearItem> ();
		foreach(var item in allWeapons) {
			if ((item is WeaponItem) && PersistentDataAccessors.ItemIsBought(item))
				boughtWeapons.Add(item);
		}
		return boughtWeapons;
	}

	/// <summary>
	/// Complement of GetBoughtWeapons within AllWeapons, in collection order; each weapon is
	/// checked against the bought list with a linear Contains.
	/// </summary>
	public List<GearItem> GetWeaponsNotBoughtYet() {
        List<WeaponItem> All = AllWeapons;
		List<GearItem> Bought = GetBoughtWeapons ();
		List<GearItem> notBought = new List<GearItem> ();
		int count = All.Count;
		for(int i = 0;i<count;i++) {
			GearItem item = All[i];
			if (item is WeaponItem && !Bought.Contains(item))
				notBought.Add(item);
        }
		return notBought;
    }

	/// <summary>
	/// Weapons the player owns or can buy in the arsenal; the shop's price list does not narrow it.
	/// </summary>
	public List<WeaponItem> GetWeaponsPurchasableAndAlreadyPurchasedFromSalePrices(ItemPrice[] prices) {
		// Weapons shown in the arsenal are included even if not owned, and owned weapons are kept
		// even when the arsenal does not show them.
		return AllWeapons.Where(x => x.AvailableInArsenal || PersistentDataAccessors.ItemIsBought(x)).ToList();
	}

	/// <summary>
	/// Returns an empty list when both currency flags are false. Otherwise candidates are unbought
	/// weapons whose base power is strictly above the best bought WeaponPower. Soft-currency items
	/// need forGold and the rest need forEagles. Example: best owned 120, unbought at 100, 150
	/// (soft) and 200 (not soft), forGold only, gives [150].
	/// </summary>
	public List<GearItem> GetWeaponsBetterThanUserOwns(bool forGold = true, bool forEagles = true) {
		if (!forGold && !forEagles)
			return new List<GearItem> ();

		List<GearItem> notBought = GetWeaponsNotBoughtYet ();

		int bestPower = GetBestWeaponPower ();
		bool allCurrencies = (forGold && forEagles);

        List<GearItem> better = new List<GearItem> ();

		int count = notBought.Count;
		for(int i = 0;i<count;i++) {
			GearItem item = notBought [i];
			if ((item as WeaponItem).weaponBasePower > bestPower) {
				if (allCurrencies || (item.CurrencyTypeIsSoft && forGold != false || !item.CurrencyTypeIsSoft && forEagles != false))
					better.Add(item);
			}
		}

		// Lists of one or two items keep collection order; longer lists are ordered by price,
		// cheapest first.
		if (better.Count > 2)
			better.Sort ((a, b) => (a.Price >= b.Price) ? 1 : -1);
		return better;
    }

	/// <summary>
	/// The secondary weapon always comes first; the primary is appended only when equipped, so the
	/// list holds one or two entries.
	/// </summary>
	public List<WeaponItem> GetEquippedWeapons() {
		WeaponItem secondaryWeapon = GetSecondaryWeapon();
		WeaponItem primaryWeapon = GetPrimaryWeapon();
		List<WeaponItem> equippedWeapons = new List<WeaponItem> {
			secondaryWeapon
		};
		if (primaryWeapon != null)
			equippedWeapons.Add (primaryWeapon);

		return equippedWeapons;
	}

	/// <summary>
	/// First gear in the cached list with this key, or null.
	/// </summary>
	public GearItem GetGearItemByKey(string key) {
		List<GearItem> personalItems = AllGears;
		return personalItems.FirstOrDefault (x => x.itemKey == key);
	}

	/// <summary>
	/// Stored count for the item, read straight from persistent data.
	/// </summary>
	public int GetInventoryItemCount(GearItem item) {
		return PersistentDataAccessors.AmountOfItem(item);
	}

	/// <summary>
	/// Dispatches on the item's runtime type in a fixed order; the first matching branch handles it
	/// and returns, and unmatched types do nothing. Each branch requires a stored count above zero.
	/// Most branches act on the Player-tagged object and consume the item only after the
	/// player-side call reports success, so a rejected use keeps the item.
	/// </summary>
	public void UseInventoryItem(GearItem item) {
		if (item == null) {
			DDebug.LogError("Null reference", LogTags.defaultTag );
			return;
		}
		ScoreManager sm = ScoreManager.Instance;
		MedikitItem medikitItem = item as MedikitItem;
		if (medikitItem != null) {
			DDebug.Log("Use Medikit", LogTags.defaultTag );
			int medikitCount = PersistentDataAccessors.AmountOfItem(medikitItem);
			if (medikitCount > 0) {
				GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
				PlayerHealth playerHealth = playerObject.GetComponent<PlayerHealth>();
				// The medkit is consumed, announced through two events, and only then applied, and
				// only while Health is below 1f; otherwise nothing happens.
				if (playerHealth.Health < 1f) {
					DDebug.Log("Small Medikit - CONSUMED", LogTags.defaultTag );
					PersistentDataAccessors.ConsumeItem(medikitItem);
                    Evt<GearItem>.Dispatch("activateBonus", medikitItem);
                    Evt.Dispatch("MedkitUsed");
                    playerHealth.RestoreHealth(medikitItem.restorePercent);
					if (sm != null)
                        sm.UsedPowerupMedikit();
                    UserPreferences.LifeTimeMedkits++;
				}
			}

			return;
		}

		GrenadeItem grenade = item as GrenadeItem;
		if (grenade != null) {
			DDebug.Log("Use Grenade", LogTags.defaultTag );
			if (PersistentDataAccessors.AmountOfItem(grenade) > 0) {
				GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
				PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
				// Grenades are consumed only when ThrowGrenade succeeds; unlike the other
				// branches, no ScoreManager call is made.
				if (playerWeapon.ThrowGrenade()) {
					PersistentDataAccessors.ConsumeItem(grenade);
                    UserPreferences.LifeTimeGrenade++;
                }
            }
			return;
		}

		AwesomeAmmoItem awesomeAmmo = item as AwesomeAmmoItem;
		if (awesomeAmmo != null) {
			DDebug.Log("Use Awesome Ammo", LogTags.defaultTag );
			int count = PersistentDataAccessors.AmountOfItem(awesomeAmmo);
			if (count > 0) {
				GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
				PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
				if (playerWeapon.ApplyAwesomeAmmo(awesomeAmmo)) {
					PersistentDataAccessors.ConsumeItem(awesomeAmmo);
					DDebug.Log("Awesome Ammo - CONSUMED", LogTags.defaultTag );
					if (sm != null)
                        sm.UsedPowerupAswsomeAmmo();
				}
			}
			return;
		}

		MegaClipItem megaClip = item as MegaClipItem;
		if (megaClip != null) {
			DDebug.Log("Use Mega Clip", LogTags.defaultTag );
			int count = PersistentDataAccessors.AmountOfItem(megaClip);
			if (count > 0) {
				GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
				PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
				if (playerWeapon.ApplyMegaClip(megaClip)) {
					PersistentDataAccessors.ConsumeItem(megaClip);
					DDebug.Log("Mega Clip - CONSUMED", LogTags.defaultTag );
					if (sm != null)
                        sm.UsedPowerupMegaClip();
				}
			}
			return;
		}

        DieHardItem dieHard = item as DieHardItem;
        if (dieHard != null) {
            DDebug.Log("Use Die Hard Powerup", LogTags.defaultTag);
            int count = PersistentDataAccessors.AmountOfItem(dieHard);
            if (count > 0) {
                GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
                PlayerHealth playerHealth = playerObject.GetComponent<PlayerHealth>();
                if (playerHealth.ApplyDieHard(dieHard)) {
                    PersistentDataAccessors.ConsumeItem(dieHard);
                    DDebug.Log("Die Hard - CONSUMED", LogTags.defaultTag);
                    if (sm != null)
                        sm.UsedPowerupDieHard();
                }
            }
            return;
        }

        BulletTimeItem bulletTime = item as BulletTimeItem;
        if (bulletTime != null) {
            DDebug.Log("Use Bullet Time Powerup", LogTags.defaultTag);
            int count = PersistentDataAccessors.AmountOfItem(bulletTime);
            if (count > 0) {
                GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
                PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
                if (playerWeapon.UseAdrenaline(bulletTime)) {
                    PersistentDataAccessors.ConsumeItem(bulletTime);
                    DDebug.Log("Bullet Time - CONSUMED", LogTags.defaultTag);
                    if (sm != null)
                        sm.UsedPowerupSlowMotion();
                    UserPreferences.LifeTimeAdrenaline++;
                }
            }
            return;
        }

        // The spotter needs no player object: it shows all enemy health bars, schedules a hide
        // call 10 seconds later, and consumes one item right away.
        SpotterItem spotter = item as SpotterItem;
        if (spotter != null) {
            DDebug.Log("Use Spotter", LogTags.defaultTag);
            int count = PersistentDataAccessors.AmountOfItem(spotter);
            if (count > 0) {
                Evt.Dispatch("EnemyHealthBar.ShowAllHealthbars");
                float delay = 10.0f;
                UnityHelpers.Delayed.Call(delay, delegate() {
                    Evt.Dispatch("EnemyHealthBar.HideAllHealthbars");
                }
                );
                PersistentDataAccessors.ConsumeItem(spotter);
                Evt<GearItem>.Dispatch("activateBonus", spotter);
                if (sm != null)
                    sm.UsedPowerupSpotter();
                UserPreferences.LifetimeSpotters++;
            }
            return;
        }
    }

	/// <summary>
	/// Applies the same item types without checking or consuming stored counts, except the spotter
	/// branch, which matches the inventory path and does both. Successful free uses fire
	/// "activate_" events, and grenades are not handled here. Bullet time goes through
	/// PlayerManager.instance rather than the player's weapon component.
	/// </summary>
	public void UseFreeItem(GearItem item) {
		if (item == null) {
			DDebug.LogError("Null reference", LogTags.defaultTag );
			return;
		}
		ScoreManager sm = ScoreManager.Instance;
		MedikitItem medikitItem = item as MedikitItem;
		if (medikitItem != null) {
            float restoreAmount = medikitItem.restorePercent;
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            PlayerHealth playerHealth = playerObject.GetComponent<PlayerHealth>();
            // Free medkits restore health only while it is below 100f.
            if (playerHealth.Health < 100f) {
				DDebug.Log("Small Medikit - CONSUMED FREE", LogTags.defaultTag );
                playerHealth.RestoreHealth(restoreAmount);
				if (sm != null)
                    sm.UsedPowerupMedikit();
                Evt.Dispatch("activate_medkit");
            }

			return;
		}

		AwesomeAmmoItem awesomeAmmo = item as AwesomeAmmoItem;
		if (awesomeAmmo != null) {
			GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
			PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
			if (playerWeapon.ApplyAwesomeAmmo(awesomeAmmo)) {
                DDebug.Log("Awesome Ammo - CONSUMED FREE", LogTags.defaultTag);
                if (sm != null)
                    sm.UsedPowerupAswsomeAmmo();
                Evt.Dispatch("activate_doubleDamage");
            }
			return;
		}

		MegaClipItem megaClip = item as MegaClipItem;
		if (megaClip != null) {
			GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
			PlayerWeapon playerWeapon = playerObject.GetComponent<PlayerWeapon>();
			if (playerWeapon.ApplyMegaClip(megaClip)) {
                DDebug.Log("Mega Clip - CONSUMED FREE", LogTags.defaultTag);
                if (sm != null)
                    sm.UsedPowerupMegaClip();
                Evt.Dispatch("activate_unlimitedAmmo");
            }
			return;
		}

        DieHardItem dieHard = item as DieHardItem;
        if (dieHard != null) {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            PlayerHealth playerHealth = playerObject.GetComponent<PlayerHealth>();
            if (playerHealth.ApplyDieHard(dieHard)) {
                DDebug.Log("Die Hard - CONSUMED FREE", LogTags.defaultTag);
                if (sm != null)
                    sm.UsedPowerupDieHard();
                Evt.Dispatch("activate_immortality");
            }
            return;
        }

        BulletTimeItem bulletTime = item as BulletTimeItem;
        if (bulletTime != null) {
            PlayerManager playerManager = PlayerManager.instance;
            if (playerManager.ApplyBulletTime(bulletTime)) {
                DDebug.Log("Bullet Time - CONSUMED FREE", LogTags.defaultTag);
                if (sm != null)
                    sm.UsedPowerupSlowMotion();
                Evt.Dispatch("activate_bulletTime");
            }
            return;
        }

        SpotterItem spotter = item as SpotterItem;
        if (spotter != null) {
            DDebug.Log("Use Spotter", LogTags.defaultTag);
            int count = PersistentDataAccessors.AmountOfItem(spotter);
            if (count > 0) {
                Evt.Dispatch("EnemyHealthBar.ShowAllHealthbars");
                float delay = 10.0f;
                UnityHelpers.Delayed.Call(delay, delegate() {
                    Evt.Dispatch("EnemyHealthBar.HideAllHealthbars");
                }
                );
                PersistentDataAccessors.ConsumeItem(spotter);
                Evt<GearItem>.Dispatch("activateBonus", spotter);
                if (sm != null)
                    sm.UsedPowerupSpotter();
                UserPreferences.LifetimeSpotters++;
            }
            return;
        }
    }

    /// <summary>
    /// The five stat names that the upgrade checks above compare against.
    /// </summary>
    public static readonly string[] ALL_UPGRADES = {"accuracy", "clipCapacity", "cooldown", "zoom", "fireRate"};

	/// <summary>
	/// Set by the first Awake and cleared in OnDestroy; read through Instance.
	/// </summary>
	static EquipmentManager instance = null;


	/// <summary>
	/// Smallest base power at or above totalPower among unbought, non-consumable, non-pistol
	/// weapons; null if none.
	/// </summary>
	public GearItem GetWeakestLockedWeaponWithTotalPower(int totalPower) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		int curPower = int.MaxValue;

		WeaponItem weaponItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.weaponBasePower >= totalPower && weapon.category!=GearItem.GearItemCategory.PISTOL && weapon.weaponBasePower < curPower) {
				curPower = weapon.weaponBasePower;
				weaponItem = weapon;
			}
		}

		return weaponItem;
	}

	/// <summary>
	/// Same search as above but limited to sniper rifles.
	/// </summary>
	public GearItem GetWeakestLockedSniperRifleWithTotalPower(int totalPower) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		int curPower = int.MaxValue;

		WeaponItem weaponItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.weaponBasePower >= totalPower && weapon.category==GearItem.GearItemCategory.SNIPER_RIFLE && weapon.weaponBasePower < curPower) {
				curPower = weapon.weaponBasePower;
				weaponItem = weapon;
			}
		}

		return weaponItem;
	}

	/// <summary>
	/// Uses MaxWeaponPower instead of base power for both the threshold and the ordering.
	/// </summary>
	public GearItem GetWeakestLockedSniperRifleWithMaxTotalPower(int totalPower) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		int curPower = int.MaxValue;

		WeaponItem weaponItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && !PersistentDataAccessors.ItemIsBought(weapon) && weapon.MaxWeaponPower >= totalPower && weapon.category==GearItem.GearItemCategory.SNIPER_RIFLE && weapon.MaxWeaponPower < curPower) {
				curPower = weapon.MaxWeaponPower;
				weaponItem = weapon;
			}
		}

		return weaponItem;
	}

	/// <summary>
	/// Among bought, non-consumable sniper rifles whose current WeaponPower reaches totalPower,
	/// returns the strongest. The strict comparison with a start of 0 means a weapon of power 0 is
	/// never chosen.
	/// </summary>
	public GearItem GetFirstUnlockedSniperRifleWithTotalPower(int totalPower) {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		int maxPower = 0;

		WeaponItem weaponItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && PersistentDataAccessors.ItemIsBought(weapon) && weapon.WeaponPower >= totalPower && weapon.category==GearItem.GearItemCategory.SNIPER_RIFLE && weapon.WeaponPower > maxPower) {
				maxPower = weapon.WeaponPower;
				weaponItem = weapon;
			}
		}

		return weaponItem;
	}

	/// <summary>
	/// Strongest bought sniper rifle by MaxWeaponPower, or null when none is owned.
	/// </summary>
	public WeaponItem BestUnlockedSniperRifle() {
		List<WeaponItem> personalWeaponItems = AllWeapons;
		int maxPower = 0;

		WeaponItem weaponItem = null;

		foreach(WeaponItem weapon in personalWeaponItems) {
			if (!weapon.consumable && PersistentDataAccessors.ItemIsBought(weapon) && weapon.category==GearItem.GearItemCategory.SNIPER_RIFLE && weapon.MaxWeaponPower > maxPower) {
				maxPower = weapon.MaxWeaponPower;
				weaponItem = weapon;
			}
		}

		return weaponItem;
	}

	/// <summary>
	/// Prefers the secondary slot, then the primary, then the best owned sniper rifle, so the
	/// result can be null when no sniper is equipped or owned.
	/// </summary>
	public WeaponItem CurrentSniperRifle() {
		WeaponItem weapon = GetSecondaryWeapon();
		if (weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE) {
			weapon = GetPrimaryWeapon();
			if (weapon == null || weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
				weapon = BestUnlockedSniperRifle();
		}
		return weapon;
	}

	/// <summary>
	/// Bought non-sniper weapons sorted by MaxWeaponPower, highest first. Indexing the first entry
	/// requires at least one owned non-sniper weapon.
	/// </summary>
	public WeaponItem GetBestOwnedWeaponWithoutSniperRifle() {
		List<GearItem> weapons = GetBoughtWeapons ();
		List<GearItem> sorted = weapons.Where(arg => (!(arg.category == GearItem.GearItemCategory.SNIPER_RIFLE))).OrderByDescending(weapon => (weapon as WeaponItem).MaxWeaponPower).ToList();
		return sorted [0] as WeaponItem;
	}
}
