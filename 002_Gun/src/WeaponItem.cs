/*
 * Describes a weapon's stats through per-stat upgrade tables, where each entry is one level and
 * the player's level for each stat comes from PersistentDataAccessors.IsItemUpgraded. Current
 * values clamp that level into the table, GetParameter turns the tables into min, max and current
 * figures, and the power and upgradeability properties sum or scan the same entries. The public
 * Upgrades getters apply price coefficients once, on first access. Skin helpers pick default,
 * keyed or random skins from availableSkins.
 */
using UnityEngine;
using System;

public class WeaponItem : GearItem
{
	[SerializeField]
	private GearItemUpgrade[] upgradesAccuracy;

	[SerializeField]
	private GearItemUpgrade[] upgradesFireRate;

	[SerializeField]
	private GearItemUpgrade[] upgradesClipCapacity;

	[SerializeField]
	private GearItemUpgrade[] upgradesCooldown;

	[SerializeField]
	private GearItemUpgrade[] upgradesZoom;

	/// <summary>
	/// Set by UpdateUpgradesPrices; the Upgrades getters check it so coefficients are applied
	/// before any price is read through them.
	/// </summary>
	private bool upgradesPricesUpdated;

	public float damage = 1f;

	public int bulletsPerShot = 1;

	public int weaponBasePower = 100;

	public int tier = 1;

	public WeaponSkin[] availableSkins;

	public bool aimModeAvailable = true;

	public bool alwaysShowSign;

	public string animationWeaponName;

	public bool noColimator;

	public bool crateOnly;

	/// <summary>
	/// Fallback field of view that ZoomFovMax returns when the weapon has no zoom table.
	/// </summary>
	public float zoomFovMin = 26f;

	public RecoilParameters recoilParameters;

	/// <summary>
	/// Reads the raw tables, not the Upgrades getters, so it never applies price coefficients. Min
	/// is entry 0, max is the last entry, and current is the player's level; accuracy goes through
	/// AccuracyProcent, zoom through FovToZoomRounded, and the rest stay raw. Sentinels are -10 for
	/// a null table, -100 for another getter type and -200 for an unknown stat name.
	/// </summary>
	public float GetParameter(string paramType, WeaponParametersGetterTypes getterType)
	{
		if (paramType == "accuracy")
		{
			if (upgradesAccuracy != null)
			{
				if (getterType == WeaponParametersGetterTypes.min)
				{
					return AccuracyProcent(upgradesAccuracy[0].theValue);
				}
				if (getterType == WeaponParametersGetterTypes.max)
				{
					return AccuracyProcent(upgradesAccuracy[upgradesAccuracy.Length - 1].theValue);
				}
				if (getterType != WeaponParametersGetterTypes.current)
				{
					return -100f;
				}
				return AccuracyProcent(Accuracy);
			}
			return -10f;
		}
		if (paramType == "fireRate")
		{
			if (upgradesFireRate != null)
			{
				if (getterType == WeaponParametersGetterTypes.min)
				{
					return upgradesFireRate[0].theValue;
				}
				if (getterType == WeaponParametersGetterTypes.max)
				{
					return upgradesFireRate[upgradesFireRate.Length - 1].theValue;
				}
				if (getterType != WeaponParametersGetterTypes.current)
				{
					return -100f;
				}
				return RateOfFire;
			}
			return -10f;
		}
		if (paramType == "clipCapacity")
		{
			if (upgradesClipCapacity != null)
			{
				if (getterType == WeaponParametersGetterTypes.min)
				{
					return upgradesClipCapacity[0].theValue;
				}
				if (getterType == WeaponParametersGetterTypes.max)
				{
					return upgradesClipCapacity[upgradesClipCapacity.Length - 1].theValue;
				}
				if (getterType != WeaponParametersGetterTypes.current)
				{
					return -100f;
				}
				return ClipCapacity;
			}
			return -10f;
		}
		if (paramType == "cooldown")
		{
			if (upgradesCooldown != null)
			{
				if (getterType == WeaponParametersGetterTypes.min)
				{
					return upgradesCooldown[0].theValue;
				}
				if (getterType == WeaponParametersGetterTypes.max)
				{
					return upgradesCooldown[upgradesCooldown.Length - 1].theValue;
				}
				if (getterType != WeaponParametersGetterTypes.current)
				{
					return -100f;
				}
				return Cooldown;
			}
			return -10f;
		}
		if (paramType == "zoom")
		{
			if (upgradesZoom != null)
			{
				if (getterType == WeaponParametersGetterTypes.min)
				{
					return FovToZoomRounded(upgradesZoom[0].theValue);
				}
				if (getterType == WeaponParametersGetterTypes.max)
				{
					return FovToZoomRounded(upgradesZoom[upgradesZoom.Length - 1].theValue);
				}
				if (getterType != WeaponParametersGetterTypes.current)
				{
					return -100f;
				}
				// Zoom reports the current level's field of view converted to a rounded zoom
				// factor.
				return FovToZoomRounded(ZoomFovMax);
			}
			return -10f;
		}
		return -200f;
	}

	/// <summary>
	/// Goes through the Upgrades getters, so the returned table has its prices set. A null or
	/// unrecognised name logs an error and returns null.
	/// </summary>
	public GearItemUpgrade[] GetSpecificUpgrade(string whatUpgrade)
	{
		if (whatUpgrade != null)
		{
			if (!(whatUpgrade == "clipCapacity"))
			{
				if (!(whatUpgrade == "accuracy"))
				{
					if (!(whatUpgrade == "fireRate"))
					{
						if (!(whatUpgrade == "zoom"))
						{
							if (whatUpgrade == "cooldown")
							{
								return UpgradesCooldown;
							}
						}
						else
						{
							return UpgradesZoom;
						}
					}
					else
					{
						return UpgradesFireRate;
					}
				}
				else
				{
					return UpgradesAccuracy;
				}
			}
			else
			{
				return UpgradesClipCapacity;
			}
		}
		Debug.LogError("Incorrect string: " + whatUpgrade);
		return null;
	}

	public GearItemUpgrade[] UpgradesAccuracy
	{
		get
		{
			if (!upgradesPricesUpdated)
			{
				UpdateUpgradesPrices();
			}
			return upgradesAccuracy;
		}
	}

	public GearItemUpgrade[] UpgradesFireRate
	{
		get
		{
			if (!upgradesPricesUpdated)
			{
				UpdateUpgradesPrices();
			}
			return upgradesFireRate;
		}
	}

	public GearItemUpgrade[] UpgradesClipCapacity
	{
		get
		{
			if (!upgradesPricesUpdated)
			{
				UpdateUpgradesPrices();
			}
			return upgradesClipCapacity;
		}
	}

	public GearItemUpgrade[] UpgradesCooldown
	{
		get
		{
			if (!upgradesPricesUpdated)
			{
				UpdateUpgradesPrices();
			}
			return upgradesCooldown;
		}
	}

	public GearItemUpgrade[] UpgradesZoom
	{
		get
		{
			if (!upgradesPricesUpdated)
			{
				UpdateUpgradesPrices();
			}
			return upgradesZoom;
		}
	}

	/// <summary>
	/// Only the zoom table may be null here; the other four are read for Length and must exist.
	/// Calling it again reapplies the coefficients.
	/// </summary>
	public void UpdateUpgradesPrices()
	{
		SetUpgradesPrices(upgradesAccuracy);
		SetUpgradesPrices(upgradesFireRate);
		SetUpgradesPrices(upgradesClipCapacity);
		SetUpgradesPrices(upgradesCooldown);
		if (upgradesZoom != null)
		{
			SetUpgradesPrices(upgradesZoom);
		}
		upgradesPricesUpdated = true;
	}

	/// <summary>
	/// Returns the price of the entry one past the current level; e.g. level 0 reads entry 1. It
	/// returns int.MaxValue for an unknown stat, a null table or a stat already at its last entry,
	/// such as level 3 in a 4-entry table.
	/// </summary>
	public int GetNextUpgradePrice(string statName)
	{
		GearItemUpgrade[] array = null;
		int num2 = PersistentDataAccessors.IsItemUpgraded(this, statName) + 1;
		if (statName == "accuracy")
		{
			array = UpgradesAccuracy;
		}
		else if (statName == "clipCapacity")
		{
			array = UpgradesClipCapacity;
		}
		else if (statName == "fireRate")
		{
			array = UpgradesFireRate;
		}
		else if (statName == "cooldown")
		{
			array = UpgradesCooldown;
		}
		else if (statName == "zoom")
		{
			array = UpgradesZoom;
		}

		if (array != null && num2 >= 0 && num2 < array.Length)
		{
			return array[num2].Price;
		}
		return int.MaxValue;
	}

	public bool AreUpgradesPricesUpdated()
	{
		return upgradesPricesUpdated;
	}

	/// <summary>
	/// Entry 0 is the starting level and keeps its coefficient; each later entry i takes the
	/// coefficient UserPreferences gives for i.
	/// </summary>
	private void SetUpgradesPrices(GearItemUpgrade[] upgrades)
	{
		for (int i = 1; i < upgrades.Length; i++)
		{
			upgrades[i].PriceCoefficient = UserPreferences.GetWeaponUpgradePriceCoefficient(i);
		}
	}

	/// <summary>
	/// Rounds 45/fov to the nearest half, with halves rounded away from zero; e.g. fov 20 gives
	/// 2.25, doubled to 4.5, rounded to 5, halved to 2.5.
	/// </summary>
	public static float FovToZoomRounded(float fov)
	{
		return (float)Math.Round((double)(45f / fov * 2f), MidpointRounding.AwayFromZero) / 2f;
	}

	/// <summary>
	/// Unrounded variant; e.g. fov 30 gives 1.5.
	/// </summary>
	public static float FovToZoom(float fov)
	{
		return 45f / fov;
	}

	/// <summary>
	/// One entry leaves no level to buy, so zoom counts only with two or more entries.
	/// </summary>
	public bool HasZoomUpgrades
	{
		get
		{
			return upgradesZoom != null && upgradesZoom.Length > 1;
		}
	}

	public string defaultSkinMaterialName
	{
		get
		{
			// Returns from the first skin that tests true; with none it gives string.Empty, and
			// defaultSkin gives null.
			foreach (WeaponSkin weaponSkin in availableSkins)
			{
				if (weaponSkin)
				{
					return weaponSkin.inGameMaterialName;
				}
			}
			return string.Empty;
		}
	}

	public WeaponSkin defaultSkin
	{
		get
		{
			foreach (WeaponSkin weaponSkin in availableSkins)
			{
				if (weaponSkin)
				{
					return weaponSkin;
				}
			}
			return null;
		}
	}

	public string defaultSkinSpriteName
	{
		get
		{
			foreach (WeaponSkin weaponSkin in availableSkins)
			{
				if (weaponSkin)
				{
					return weaponSkin.iconTextureName;
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// The level is clamped into the table, so a stored level past the end reads the last entry;
	/// e.g. level 7 with 5 entries reads entry 4. An empty table gives 80.
	/// </summary>
	public float Accuracy
	{
		get
		{
			int level = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			if (upgradesAccuracy.Length <= 0)
			{
				return 80f;
			}
			return upgradesAccuracy[Mathf.Clamp(level, 0, upgradesAccuracy.Length - 1)].theValue;
		}
	}

	/// <summary>
	/// Lower acc gives a higher percentage in both branches. For non-snipers, sightMinSize 20,
	/// accuracyMin 50 and acc 1 give 80 × 0.5 × 1 + 26 = 66. Snipers map 0.75 to 100 and 1.0 to 85.
	/// The result is clamped to 0–100.
	/// </summary>
	public float AccuracyProcent(float acc)
	{
		if (category != GearItemCategory.SNIPER_RIFLE)
		{
			return Mathf.Clamp((100f - recoilParameters.sightMinSize) * (recoilParameters.accuracyMin / 100f) * (2f - acc) + 26f, 0f, 100f);
		}
		return Mathf.Clamp(100f - 15f * ((acc - 0.75f) / 0.25f), 0f, 100f);
	}

	/// <summary>
	/// Same clamp rule as Accuracy; an empty table gives 10, and the entry value is truncated to
	/// int.
	/// </summary>
	public int ClipCapacity
	{
		get
		{
			int level = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			if (upgradesClipCapacity.Length <= 0)
			{
				return 10;
			}
			return (int)upgradesClipCapacity[Mathf.Clamp(level, 0, upgradesClipCapacity.Length - 1)].theValue;
		}
	}

	/// <summary>
	/// Same clamp rule; an empty table gives 5.
	/// </summary>
	public float RateOfFire
	{
		get
		{
			int level = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			if (upgradesFireRate.Length <= 0)
			{
				return 5f;
			}
			return upgradesFireRate[Mathf.Clamp(level, 0, upgradesFireRate.Length - 1)].theValue;
		}
	}

	/// <summary>
	/// Same clamp rule; an empty table gives 10.
	/// </summary>
	public float Cooldown
	{
		get
		{
			int level = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			if (upgradesCooldown.Length <= 0)
			{
				return 10f;
			}
			return upgradesCooldown[Mathf.Clamp(level, 0, upgradesCooldown.Length - 1)].theValue;
		}
	}

	public float ZoomFovMax
	{
		get
		{
			// Without a zoom table the weapon stays at zoomFovMin; otherwise it returns the field
			// of view of the current zoom level.
			if (upgradesZoom == null || upgradesZoom.Length == 0)
			{
				return zoomFovMin;
			}
			int level = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
			if (upgradesZoom.Length <= 0)
			{
				return zoomFovMin;
			}
			return upgradesZoom[Mathf.Clamp(level, 0, upgradesZoom.Length - 1)].theValue;
		}
	}

	/// <summary>
	/// Adds the current entry's powerIncrease for each stat to weaponBasePower, taking that one
	/// entry rather than summing the ones below it; e.g. base 100 with accuracy at an entry worth
	/// 15 and nothing else gives 115. Zoom counts only when HasZoomUpgrades is true.
	/// </summary>
	public int WeaponPower
	{
		get
		{
			int accuracyLevel = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			int fireRateLevel = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			int clipCapacityLevel = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			int cooldownLevel = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			int accuracyPower = (upgradesAccuracy.Length <= 0) ? 0 : upgradesAccuracy[Mathf.Clamp(accuracyLevel, 0, upgradesAccuracy.Length - 1)].powerIncrease;
			int fireRatePower = (upgradesFireRate.Length <= 0) ? 0 : upgradesFireRate[Mathf.Clamp(fireRateLevel, 0, upgradesFireRate.Length - 1)].powerIncrease;
			int clipCapacityPower = (upgradesClipCapacity.Length <= 0) ? 0 : upgradesClipCapacity[Mathf.Clamp(clipCapacityLevel, 0, upgradesClipCapacity.Length - 1)].powerIncrease;
			int cooldownPower = (upgradesCooldown.Length <= 0) ? 0 : upgradesCooldown[Mathf.Clamp(cooldownLevel, 0, upgradesCooldown.Length - 1)].powerIncrease;
			int zoomPower = 0;
			if (HasZoomUpgrades)
			{
				int zoomLevel = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
				zoomPower = upgradesZoom[Mathf.Clamp(zoomLevel, 0, upgradesZoom.Length - 1)].powerIncrease;
			}
			return weaponBasePower + accuracyPower + fireRatePower + clipCapacityPower + cooldownPower + zoomPower;
		}
	}

	/// <summary>
	/// Same sum, using each table's last entry.
	/// </summary>
	public int MaxWeaponPower
	{
		get
		{
			int accuracyPower = (upgradesAccuracy.Length <= 0) ? 0 : upgradesAccuracy[upgradesAccuracy.Length - 1].powerIncrease;
			int fireRatePower = (upgradesFireRate.Length <= 0) ? 0 : upgradesFireRate[upgradesFireRate.Length - 1].powerIncrease;
			int clipCapacityPower = (upgradesClipCapacity.Length <= 0) ? 0 : upgradesClipCapacity[upgradesClipCapacity.Length - 1].powerIncrease;
			int cooldownPower = (upgradesCooldown.Length <= 0) ? 0 : upgradesCooldown[upgradesCooldown.Length - 1].powerIncrease;
			int zoomPower = 0;
			if (HasZoomUpgrades)
			{
				zoomPower = upgradesZoom[upgradesZoom.Length - 1].powerIncrease;
			}
			return weaponBasePower + accuracyPower + fireRatePower + clipCapacityPower + cooldownPower + zoomPower;
		}
	}

	/// <summary>
	/// True once any stat sits below its last entry; e.g. a 5-entry table at level 4 is full, and
	/// at level 3 it can still be upgraded.
	/// </summary>
	public bool CouldBeUpgraded
	{
		get
		{
			int accuracyLevel = PersistentDataAccessors.IsItemUpgraded(this, "accuracy");
			if (upgradesAccuracy.Length > 0 && upgradesAccuracy.Length - 1 > accuracyLevel)
			{
				return true;
			}
			int fireRateLevel = PersistentDataAccessors.IsItemUpgraded(this, "fireRate");
			if (upgradesFireRate.Length > 0 && upgradesFireRate.Length - 1 > fireRateLevel)
			{
				return true;
			}
			int clipCapacityLevel = PersistentDataAccessors.IsItemUpgraded(this, "clipCapacity");
			if (upgradesClipCapacity.Length > 0 && upgradesClipCapacity.Length - 1 > clipCapacityLevel)
			{
				return true;
			}
			int cooldownLevel = PersistentDataAccessors.IsItemUpgraded(this, "cooldown");
			if (upgradesCooldown.Length > 0 && upgradesCooldown.Length - 1 > cooldownLevel)
			{
				return true;
			}
			if (HasZoomUpgrades)
			{
				int zoomLevel = PersistentDataAccessors.IsItemUpgraded(this, "zoom");
				if (upgradesZoom.Length > 0 && upgradesZoom.Length - 1 > zoomLevel)
				{
					return true;
				}
			}
			return false;
		}
	}

	public string WeaponBundleName
	{
		get
		{
			// For example, an itemKey of Rifle01 gives weapon_rifle01.
			return "weapon_" + itemKey.ToLower();
		}
	}

	/// <summary>
	/// Returns the first skin whose uniqueKey matches, or null when none does.
	/// </summary>
	public WeaponSkin GetSkinWithId(string key)
	{
		foreach (WeaponSkin weaponSkin in availableSkins)
		{
			if (weaponSkin.uniqueKey == key)
			{
				return weaponSkin;
			}
		}
		return null;
	}

	public WeaponSkin GetRandomSkin(string countryIsoCode = "")
	{
		// An empty code picks uniformly from every skin; Random.Range excludes the upper bound, so
		// every index is reachable.
		if (countryIsoCode == string.Empty)
		{
			return availableSkins[UnityEngine.Random.Range(0, availableSkins.Length)];
		}
		{
			System.Collections.Generic.List<WeaponSkin> availableSkinsWithIso = new System.Collections.Generic.List<WeaponSkin>();
			for (int i = 0; i < availableSkins.Length; i++)
			{
				// Keeps skins that are not country based, plus country-based skins whose code
				// equals the given one.
				if (!availableSkins[i].IsCountryBased() || !(availableSkins[i].countryISOCode != countryIsoCode))
				{
					availableSkinsWithIso.Add(availableSkins[i]);
				}
			}
			return availableSkinsWithIso[UnityEngine.Random.Range(0, availableSkinsWithIso.Count)];
		}
	}
}
