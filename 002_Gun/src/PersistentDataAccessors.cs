/*
 * Reads and writes the player's items, equipment, upgrades and skins through PersistentData, using
 * string keys built from item keys. Item counts live under itemKey, and a "_free" suffix flags a
 * one-time free consumable grant. Upgrade levels use itemKey + "_" + statName, and that same
 * composite key is passed to DailyChallengeController for delivery timers. Equipped items are
 * stored under slot names such as "pistol" and "weapon". Skins use "skin_" + weaponKey and a
 * separate lock flag. Most writers call Save straight away, and purchases and equips dispatch
 * events for listeners.
 */
using System.Collections.Generic;
using System.Linq;
using Galnovia;
using AssetBundles;

public class PersistentDataAccessors {
	public struct Events {
		public const string ITEM_EQUIPPED_TO_SLOT = "PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT";
	};

	/// <summary>
	/// Reading ownership can also grant items and save them. An item with Price 0 gets a count of
	/// 1. A consumable with freeConsumable &gt; 0 gets that count once, and the "_free" flag stops
	/// a second grant. For example, freeConsumable 3 with stored 0 and no flag stores 3 and returns
	/// true; after all 3 are consumed, it returns false. If both cases apply, the consumable grant
	/// overwrites the count of 1.
	/// </summary>
	public static bool ItemIsBought(GearItem item) {
		bool result = PersistentData.GetInt(item.itemKey) > 0;

		if (!result) {
			if (item.Price == 0) {
				result = true;
				PersistentData.SetInt(item.itemKey, 1);
				PersistentData.Save();
			}

			bool freeConsResolved = PersistentData.GetInt(item.itemKey + "_free") > 0;
			if (item.consumable && item.freeConsumable > 0 && !freeConsResolved) {
				PersistentData.SetInt(item.itemKey + "_free", 1);
				result = true;
				PersistentData.SetInt(item.itemKey, item.freeConsumable);
				PersistentData.Save();
			}
		}

		return result;
	}

	/// <summary>
	/// Raw count lookup without the free-grant logic of AmountOfItem. It returns 0 and logs for a
	/// null or empty key.
	/// </summary>
	public static int AmounfOfItem(string itemKey) {
		if(string.IsNullOrEmpty(itemKey)) {
			DDebug.LogError("item is null", LogTags.defaultTag);
			return 0;
		}
		
		return PersistentData.GetInt(itemKey);
	}

	/// <summary>
	/// Same grant rules as ItemIsBought, but returns the count: a free non-consumable yields 1, and
	/// a first-time free consumable yields freeConsumable.
	/// </summary>
	public static int AmountOfItem(GearItem item) {
		if (item == null) {
			DDebug.LogError("item is null", LogTags.defaultTag);
			return 0;
		}

		int result = PersistentData.GetInt(item.itemKey);

		if (result == 0) {
			if (item.Price == 0) {
				result = 1;
				PersistentData.SetInt(item.itemKey, 1);
				PersistentData.Save();
			}

			bool freeConsResolved = PersistentData.GetInt(item.itemKey + "_free") > 0;
			if (item.consumable && item.freeConsumable > 0 && !freeConsResolved) {
				PersistentData.SetInt(item.itemKey + "_free", 1);
				result = item.freeConsumable;
				PersistentData.SetInt(item.itemKey, item.freeConsumable);
				PersistentData.Save();
			}
		}

		return result;
	}

	/// <summary>
	/// A product tied to a timed promotion clears that promotion. For a non-consumable, the base
	/// product it discounted is also hidden from the store. Non-consumables are recorded as owned
	/// by a bool under their product ID, and goods are delivered after saving.
	/// </summary>
	public static void AbsorbBoughtProduct(PMProductInfo product) {
		TimePromotionData timedPromo = PeriodicalPromotions.GetIAPPromoByID(product.productID);
		if (timedPromo != null) {
			PeriodicalPromotions.ClearPromo(timedPromo);
			if (!string.IsNullOrEmpty(timedPromo.baseIAP_ID) && !product.consumable && PMPurchaseController.Instance) {
				PMPurchaseController.Instance.GetProductInfoForID(timedPromo.baseIAP_ID).visibleInStore = false;
			}
		}

		if (!product.consumable) {
			product.visibleInStore = false;
			PersistentData.SetBool(product.productID, true);
		}

		PersistentData.Save();

		TradeSupport.AbsorbGoods(product.TradableGoods.Goods);
	}

	/// <summary>
	/// Payment is delegated to UserPreferences.PurchaseItem; nothing changes if it fails.
	/// Promotions are walked from the end, which keeps indices valid if clearing one removes it
	/// from the list. Each purchase adds 1 to the stored count.
	/// </summary>
	public static bool BuyItem(GearItem item) {
		if (UserPreferences.PurchaseItem(item)) {
			if (item is WeaponItem) {
				item.AvailableInArsenal = true;

				List<TimePromotionData> promos = PeriodicalPromotions.GetCurrPromos();
				for (int i = promos.Count - 1; i > -1; i--) {
					TimePromotionData promo = promos[i];
					if (promo.Contains(item)) PeriodicalPromotions.ClearPromo(promo);
				}
			}

			int currValue = PersistentData.GetInt(item.itemKey);

			PersistentData.SetInt(item.itemKey, currValue + 1);
			PersistentData.Save();

			if (item is WeaponItem) {
				AssetBundleManager.PreLoadAssetBundle("weapon_" + item.itemKey);
			}
			Evt<GearItem, string>.Dispatch("UserBuyItem", item, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	public static bool BuyItem(WeaponSkin item) {
		if (UserPreferences.PurchaseItem(item)) {
			int currValue = PersistentData.GetInt(item.uniqueKey);

			PersistentData.SetInt(item.uniqueKey, currValue + 1);
			PersistentData.Save();

			Evt<WeaponSkin, string>.Dispatch("UserBuyItem", item, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	/// <summary>
	/// Unlike BuyItem, this checks and deducts hard currency itself. A price of 0 always succeeds.
	/// </summary>
	public static bool BuyPowerup(PowerupItem powerup) {
		if (UserPreferences.HardCurrency >= powerup.Price) {
			UserPreferences.HardCurrency -= powerup.Price;
			Evt<GearItem>.Dispatch("itemHasBeenPurchased", powerup);

			int currValue = PersistentData.GetInt(powerup.itemKey);

			powerup.AvailableInArsenal = true;

			PersistentData.SetInt(powerup.itemKey, currValue + 1);
			PersistentData.Save();

			Evt<GearItem, string>.Dispatch("UserBuyItem", powerup, AppData.GetGameViewName());
			return true;
		}

		return false;
	}

	public static void AddItemFree(GearItem item, int amount=1) {
		item.AvailableInArsenal = true;

		int currValue = PersistentData.GetInt(item.itemKey);

		PersistentData.SetInt(item.itemKey, currValue + amount);
		PersistentData.Save();
	}

	/// <summary>
	/// Only acts on a weapon not yet owned. Because ItemIsBought grants free weapons first, a Price
	/// 0 weapon counts as owned and is not equipped here. A new weapon goes into the primary
	/// "pistol" slot.
	/// </summary>
	public static void UnlockAndWearGear(GearItem pGearItem) {
		WeaponItem newWeapon = pGearItem as WeaponItem;
		if (newWeapon && !ItemIsBought(newWeapon)) {
			AddItemFree(newWeapon, 1);
			EquipItemToSlot("pistol", newWeapon.itemKey);
		}
	}

	public static void SetItemAmount(string itemKey, int amount) {
		PersistentData.SetInt(itemKey, amount);
		PersistentData.Save();
	}

	/// <summary>
	/// Fails without an event when the count is 0, so the count never goes negative.
	/// </summary>
	public static bool ConsumeItem(GearItem item) {
		int currValue = PersistentData.GetInt(item.itemKey);

		if (currValue > 0) {
			PersistentData.SetInt(item.itemKey, currValue - 1);
			PersistentData.Save();
			Evt<GearItem>.Dispatch("consumeItem", item);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Deleting the count lets ItemIsBought grant a Price 0 item again. A free consumable is not
	/// regranted, because its "_free" flag stays set.
	/// </summary>
	public static void SetItemAsNotBought(GearItem item) {
		PersistentData.DeleteKey(item.itemKey);
		PersistentData.Save();
	}

	/// <summary>
	/// Slots are stored unencrypted, and an empty string means nothing is equipped.
	/// </summary>
	public static string GetEquippedItemInSlot(string slot) {
		return PersistentData.GetString(slot, string.Empty, PersistentData.StartTrackMode.notEncrypted);
	}

	public static bool ItemIsEquippedInSlot(string slot, string key) {
		return key.Equals(PersistentData.GetString(slot, string.Empty, PersistentData.StartTrackMode.notEncrypted));
	}

	public static void EquipItemToSlot(string slot, string key) {
		PersistentData.SetString(slot, key, false);
		PersistentData.Save();
		Evt<string, string>.Dispatch(Events.ITEM_EQUIPPED_TO_SLOT, key, slot);
	}

	public static void EquipItemToPrimarySlot(string key) {
		EquipItemToSlot("pistol", key);
	}

	public static void EquipItemToSecondarySlot(string key) {
		EquipItemToSlot("weapon", key);
	}

	/// <summary>
	/// Deletes the whole slot entry. Unlike EquipItemToSlot, no event is dispatched.
	/// </summary>
	public static void RemoveItemFromSlot(string slot, string key) {
		PersistentData.DeleteKey(slot);
		PersistentData.Save();
	}

	/// <summary>
	/// Returns the stored upgrade level for the stat, or 0 if it was never upgraded.
	/// </summary>
	public static int IsItemUpgraded(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;
		return PersistentData.GetInt(persistentKey);
	}

	public static void AcceptUpgradeDelivery(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;
		DailyChallengeController.RemoveOngoingUpgrade(persistentKey);
	}

	public static bool IsWaitingForUpgradeDelivery(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;
		return DailyChallengeController.IsUpgrading(persistentKey);
	}

	public static long TimeUntilUpgradeDelivery(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;
		return DailyChallengeController.GetTimeUntilUpgradeDelivery(persistentKey);
	}

	/// <summary>
	/// Hands the stat's current upgrade level to SetNewTimeUntilUpgradeDelivery under the same
	/// composite key.
	/// </summary>
	public static void DivideCurrentTimeUntilUpgradeDelivery(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;
		int newProgress = IsItemUpgraded(item, statName);

		DailyChallengeController.SetNewTimeUntilUpgradeDelivery(persistentKey, newProgress);
	}

	public static void StartUpgradeDelivery(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel) {
		string persistentKey = item.itemKey + "_" + statName;
		int deliveryTime = DailyChallengeController.GetUpgradeDeliveryTimeFor (item, upgradeLevel);

		DailyChallengeController.StartUpgradeDelivery(persistentKey, deliveryTime);
	}

	public static void BuyInstantUpgradeDelivery(GearItem item, string statName) {
		string persistentKey = item.itemKey + "_" + statName;

		DailyChallengeController.BuyInstantUpgradeDelivery(persistentKey);
	}

	/// <summary>
	/// The level rises only after a successful purchase, and the event carries the new level. For
	/// example, stored 2 becomes 3 and 3 is dispatched.
	/// </summary>
	public static bool UpgradeItem(GearItem item, string statName, GearItemUpgrade upgrade) {
		if (UserPreferences.PurchaseUpgrade(upgrade)) {
			string persistentKey = item.itemKey + "_" + statName;
			int currValue = PersistentData.GetInt(persistentKey) + 1;

			PersistentData.SetInt(persistentKey, currValue);
			PersistentData.Save();

			Evt<GearItem, string, GearItemUpgrade, int>.Dispatch("UserUpgradeItem", item, statName, upgrade, currValue);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Zeroes every stat in ALL_UPGRADES with a single Save at the end.
	/// </summary>
	public static void ResetAllUpgrades(GearItem item) {
		foreach (string allUpgrade in EquipmentManager.ALL_UPGRADES) {
			string persistentKey = item.itemKey + "_" + allUpgrade;
			PersistentData.SetInt(persistentKey, 0);
		}
		PersistentData.Save();
	}

	public static int UserMilitaryRank {
		get { return PersistentData.GetInt("militaryRank"); }
		set {
			PersistentData.SetInt("militaryRank", value);
			PersistentData.Save();
		}
	}

	public static void SetScoreMultiplier(float value) {
		PersistentData.SetFloat("scoreMult", value);
		PersistentData.Save();
	}

	/// <summary>
	/// Defaults to 1 when no multiplier was ever set.
	/// </summary>
	public static float ScoreMultiplier() {
		return PersistentData.GetFloat("scoreMult", 1);
	}

	public static string GetEquippedSkin(string weaponKey) {
		return PersistentData.GetString("skin_" + weaponKey, string.Empty, PersistentData.StartTrackMode.encrypted);
	}

	/// <summary>
	/// With no stored skin, returns the first available skin, or null if the weapon has none. A
	/// stored key that matches no available skin also gives null.
	/// </summary>
	public static WeaponSkin GetEquippedSkinItem(WeaponItem weapon) {
		string skinKey = GetEquippedSkin(weapon.itemKey);

		if (string.IsNullOrEmpty(skinKey)) {
			return weapon.availableSkins.FirstOrDefault();
		}
		if (!string.IsNullOrEmpty(skinKey)) {
			foreach (WeaponSkin skin in weapon.availableSkins) {
				if (skin.uniqueKey == skinKey) {
					return skin;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Equipping a skin also unlocks it.
	/// </summary>
	public static void SetEquippedSkin(string weaponKey, string skinKey) {
		PersistentData.SetString("skin_" + weaponKey, skinKey, true);
		UnlockSkin(skinKey);
		PersistentData.Save();
	}

	/// <summary>
	/// Skins count as locked by default (value 1) until UnlockSkin writes 0.
	/// </summary>
	public static bool IsSkinLocked(string skinKey) {
		return PersistentData.GetInt("skin_is_locked" + skinKey, 1)>0;
	}

	public static void UnlockSkin(string skinKey) {
		PersistentData.SetInt("skin_is_locked" + skinKey, 0);
		PersistentData.Save();
	}
}
