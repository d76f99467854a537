/*
 * Keeps timed promotions in encrypted PersistentData and in a lazily loaded static list. Each
 * promotion gets an ID of "PeriodicalPromo_" plus a persisted counter, a marker key holding that
 * ID, sub-keys for duration, start, goods and IAP IDs, and an entry in a comma-joined list of all
 * IDs. Each query either loads from prefs on first use or prunes promotions whose start plus
 * duration has reached DailyChallengeController.localTime, and the list is kept sorted by end
 * time. The SetPromotion overloads build on the TradableGoods one and toggle store visibility,
 * which ClearPromo reverses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galnovia;

public static class PeriodicalPromotions
{
	private static int Counter
	{
		get
		{
			// Defaults to 1, so the first promotion ID is "PeriodicalPromo_1".
			return PersistentData.GetInt(PeriodicalPromotions.PROMOS_COUNTER_KEY, 1, PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			PersistentData.SetInt(PeriodicalPromotions.PROMOS_COUNTER_KEY, value, true);
		}
	}

	public static TimePromotionData SetPromotion(TradableGoods promoTradableGoods, int durationSecs, bool sendEvent = true)
	{
		// Null goods or a non-positive duration return null and store nothing.
		if (promoTradableGoods == null || durationSecs <= 0)
		{
			return null;
		}
		// This call also loads or prunes the cache, so _currentPromotions is non-null for the Add
		// below. An active promotion with the same goods checksum and currency type is returned
		// instead of a duplicate.
		TimePromotionData promotionFor = PeriodicalPromotions.GetPromotionFor(promoTradableGoods);
		if (promotionFor != null)
		{
			return promotionFor;
		}
		string idPrefix = "PeriodicalPromo_";
		int counter = PeriodicalPromotions.Counter;
		// The counter is saved incremented before anything else is written, so later promotions
		// get higher numbers even after this one is cleared.
		PeriodicalPromotions.Counter = counter + 1;
		string promoID = idPrefix + counter;
		long localTime = DailyChallengeController.localTime;
		promotionFor = new TimePromotionData(durationSecs, localTime, promoID, promoTradableGoods, null);
		// LoadCurrPromosFromPrefs and ClearPromoFromPrefs check this marker key, which holds the
		// ID itself.
		PersistentData.SetString(promoID, promoID, true);
		PersistentData.SetInt(promoID + "_duration", durationSecs, true);
		PersistentData.SetLong(promoID + "_start", localTime, true);
		TradableGoods.Save(promoTradableGoods, promoID + "_promo");
		string allPromoIDs = PersistentData.GetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", string.Empty, PersistentData.StartTrackMode.encrypted);
		// Appends to the ID list, e.g. "PeriodicalPromo_1" plus counter 2 becomes
		// "PeriodicalPromo_1,PeriodicalPromo_2"; an empty list just takes the new ID.
		PersistentData.SetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", (!(allPromoIDs != string.Empty)) ? promoID : (allPromoIDs + "," + promoID), true);
		PeriodicalPromotions._currentPromotions.Add(promotionFor);
		// Keeps the cache ordered by end time after the insertion.
		PeriodicalPromotions._currentPromotions.Sort(PeriodicalPromotions.SortByStartTimeAscending);
		// The other overloads pass false here, so they can dispatch once after filling in their
		// extra fields.
		if (sendEvent)
		{
			Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", promotionFor);
		}
		return promotionFor;
	}

	public static TimePromotionData SetPromotion(TradableGoods promoTradableGoods, TradableGoods baseTradableGoods, int durationSecs, bool sendEvent = true)
	{
		if (promoTradableGoods == null || baseTradableGoods == null || durationSecs <= 0)
		{
			return null;
		}
		// An existing promotion for these goods is returned unchanged, and this base is not
		// attached to it.
		TimePromotionData promotionFor = PeriodicalPromotions.GetPromotionFor(promoTradableGoods);
		if (promotionFor != null)
		{
			return promotionFor;
		}
		promotionFor = PeriodicalPromotions.SetPromotion(promoTradableGoods, durationSecs, false);
		if (promotionFor == null)
		{
			return null;
		}
		promotionFor.baseTradableGoods = baseTradableGoods;
		// The base goods are saved beside the promo goods under "_base", and loading reads them
		// back, so IsDiscount still holds after a reload.
		TradableGoods.Save(baseTradableGoods, promotionFor.ID + "_base");
		if (sendEvent)
		{
			Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", promotionFor);
		}
		return promotionFor;
	}

	public static TimePromotionData SetPromotion(PMProductInfo promoProductInfo, int durationSecs, bool sendEvent = true)
	{
		if (promoProductInfo == null || durationSecs <= 0)
		{
			return null;
		}
		TradableGoods tradableGoods = promoProductInfo.TradableGoods;
		TimePromotionData promotionFor = PeriodicalPromotions.GetPromotionFor(tradableGoods);
		if (promotionFor != null)
		{
			return promotionFor;
		}
		promotionFor = PeriodicalPromotions.SetPromotion(tradableGoods, durationSecs, false);
		if (promotionFor == null)
		{
			return null;
		}
		// The IAP ID is set on the object and also in prefs, so reloaded promotions still match in
		// GetIAPPromoByID.
		promotionFor.promoIAP_ID = promoProductInfo.productID;
		PersistentData.SetString(promotionFor.ID + "_promoIAP", promoProductInfo.productID, true);
		// ClearPromo hides this product again only when a base IAP ID is also set, which this
		// overload does not do.
		promoProductInfo.visibleInStore = true;
		if (sendEvent)
		{
			Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", promotionFor);
		}
		return promotionFor;
	}

	public static TimePromotionData SetPromotion(PMProductInfo promoProductInfo, PMProductInfo baseProductInfo, int durationSecs, bool sendEvent = true)
	{
		if (promoProductInfo == null || baseProductInfo == null || durationSecs <= 0)
		{
			return null;
		}
		TradableGoods tradableGoods = promoProductInfo.TradableGoods;
		TimePromotionData promotionFor = PeriodicalPromotions.GetPromotionFor(tradableGoods);
		if (promotionFor != null)
		{
			return promotionFor;
		}
		TradableGoods tradableGoods2 = baseProductInfo.TradableGoods;
		promotionFor = PeriodicalPromotions.SetPromotion(tradableGoods, tradableGoods2, durationSecs, false);
		if (promotionFor == null)
		{
			return null;
		}
		promotionFor.promoIAP_ID = promoProductInfo.productID;
		promotionFor.baseIAP_ID = baseProductInfo.productID;
		PersistentData.SetString(promotionFor.ID + "_baseIAP", baseProductInfo.productID, true);
		PersistentData.SetString(promotionFor.ID + "_promoIAP", promoProductInfo.productID, true);
		// Replaces the base product with the promo product in the store while the promotion runs;
		// ClearPromo reverses the swap.
		baseProductInfo.visibleInStore = false;
		promoProductInfo.visibleInStore = true;
		if (sendEvent)
		{
			Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", promotionFor);
		}
		return promotionFor;
	}

	public static TimePromotionData GetIAPPromoByID(string productID)
	{
		// LoadCurrPromosFromPrefs prunes as well, so both branches leave only active promotions.
		if (PeriodicalPromotions._currentPromotions == null)
		{
			PeriodicalPromotions.LoadCurrPromosFromPrefs();
		}
		else
		{
			PeriodicalPromotions.ClearAllFinishedPromos();
		}
		int count = PeriodicalPromotions._currentPromotions.Count;
		for (int i = 0; i < count; i++)
		{
			// The first match wins. An empty productID matches any non-IAP promotion, because
			// those keep promoIAP_ID empty.
			if (PeriodicalPromotions._currentPromotions[i].promoIAP_ID == productID)
			{
				return PeriodicalPromotions._currentPromotions[i];
			}
		}
		return null;
	}

	private static TimePromotionData GetPromotionFor(TradableGoods tradableGoods)
	{
		if (PeriodicalPromotions._currentPromotions == null)
		{
			PeriodicalPromotions.LoadCurrPromosFromPrefs();
		}
		else
		{
			PeriodicalPromotions.ClearAllFinishedPromos();
		}
		int count = PeriodicalPromotions._currentPromotions.Count;
		for (int i = 0; i < count; i++)
		{
			// Matching uses the goods checksum and the price currency type, not the reference or
			// the ID.
			if (PeriodicalPromotions._currentPromotions[i].promoTradableGoods.Goods.Checksum == tradableGoods.Goods.Checksum && PeriodicalPromotions._currentPromotions[i].promoTradableGoods.Price.CurrencyType == tradableGoods.Price.CurrencyType)
			{
				return PeriodicalPromotions._currentPromotions[i];
			}
		}
		return null;
	}

	public static List<TimePromotionData> GetCurrPromos()
	{
		if (PeriodicalPromotions._currentPromotions == null)
		{
			PeriodicalPromotions.LoadCurrPromosFromPrefs();
		}
		else
		{
			PeriodicalPromotions.ClearAllFinishedPromos();
		}
		// Callers get a new list, so adding or removing entries does not touch the cache; the
		// elements themselves are shared.
		return new List<TimePromotionData>(PeriodicalPromotions._currentPromotions);
	}

	private static void LoadCurrPromosFromPrefs()
	{
		PeriodicalPromotions._currentPromotions = new List<TimePromotionData>();
		if (PersistentData.HasKey("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY"))
		{
			string @string = PersistentData.GetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", string.Empty, PersistentData.StartTrackMode.encrypted);
			// Empty entries are dropped, so "PeriodicalPromo_1," gives a single ID.
			List<string> list = (!(@string != string.Empty)) ? new List<string>() : new List<string>(@string.Split(new string[]
			{
				","
			}, StringSplitOptions.RemoveEmptyEntries));
			if (list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					string text = list[i];
					// An ID whose marker key is missing is logged and skipped, but it stays in the
					// stored list string.
					if (PersistentData.HasKey(text))
					{
						// A missing duration or start defaults to 0, so the promotion ends at time
						// 0 and the prune below removes it.
						int @int = PersistentData.GetInt(text + "_duration", 0, PersistentData.StartTrackMode.encrypted);
						long @long = PersistentData.GetLong(text + "_start", 0L, PersistentData.StartTrackMode.encrypted);
						// Base goods may load as null, which makes IsDiscount false; missing IAP
						// IDs become empty strings.
						TimePromotionData item = new TimePromotionData(@int, @long, text, TradableGoods.LoadSaved(text + "_promo"), TradableGoods.LoadSaved(text + "_base"))
						{
							baseIAP_ID = PersistentData.GetString(text + "_baseIAP", string.Empty, PersistentData.StartTrackMode.encrypted),
							promoIAP_ID = PersistentData.GetString(text + "_promoIAP", string.Empty, PersistentData.StartTrackMode.encrypted)
						};
						PeriodicalPromotions._currentPromotions.Add(item);
					}
					else
					{
						DDebug.LogError("There should be a promo of id \"" + text + "\" but such key doesnt exist in PlayerPrefs", LogTags.defaultTag);
					}
				}
			}
		}
		PeriodicalPromotions.ClearAllFinishedPromos();
		PeriodicalPromotions._currentPromotions.Sort(PeriodicalPromotions.SortByStartTimeAscending);
	}

	public static void ConvertDeprecatedPromotions()
	{
		// Lookups need product infos, so nothing is converted without a PMPurchaseController
		// instance.
		if (PMPurchaseController.Instance == null)
		{
			return;
		}
		// The loop runs over the copy from GetCurrPromos, so setting the cache to null inside it
		// does not affect the iteration.
		foreach (TimePromotionData timePromotionData in PeriodicalPromotions.GetCurrPromos())
		{
			if (timePromotionData.IsIAPPromo() && timePromotionData.IsDiscount())
			{
				// Discount promotions whose saved base price text is "BUY" get their base goods
				// replaced by the product's current goods, which are then saved again under
				// "_base".
				if (timePromotionData.baseTradableGoods.Price.FormattedStringValue == "BUY")
				{
					PMProductInfo productInfoForID = PMPurchaseController.Instance.GetProductInfoForID(timePromotionData.baseIAP_ID);
					PMProductInfo productInfoForID2 = PMPurchaseController.Instance.GetProductInfoForID(timePromotionData.promoIAP_ID);
					if (productInfoForID != null)
					{
						TradableGoods tradableGoods = productInfoForID.TradableGoods;
						timePromotionData.baseTradableGoods = tradableGoods;
						productInfoForID.visibleInStore = false;
						if (productInfoForID2 != null)
						{
							productInfoForID2.visibleInStore = true;
						}
						TradableGoods.Save(tradableGoods, timePromotionData.ID + "_base");
						// Setting the cache to null makes the next query reload from prefs.
						PeriodicalPromotions._currentPromotions = null;
						Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", timePromotionData);
					}
				}
			}
		}
		foreach (PMProductInfo pmproductInfo in PMPurchaseController.Instance.GetAllDefinedProducts())
		{
			if (PersistentData.HasKey("PeriodicalPromotions.iapPromotionStart_" + pmproductInfo.productID))
			{
				int int2 = PersistentData.GetInt("PeriodicalPromotions.iapPromotionDuration_" + pmproductInfo.productID, 0, PersistentData.StartTrackMode.encrypted);
				long long2 = PersistentData.GetLong("PeriodicalPromotions.iapPromotionStart_" + pmproductInfo.productID, 0L, PersistentData.StartTrackMode.encrypted);
				// Only promotions still running are migrated, e.g. start 1000 and duration 3600 at
				// localTime 4000 give 4600 > 4000; expired ones are only deleted below.
				if (long2 + int2 > DailyChallengeController.localTime)
				{
					string @string = PersistentData.GetString("PeriodicalPromotions.iapBaseProductID_" + pmproductInfo.productID, string.Empty, PersistentData.StartTrackMode.encrypted);
					PMProductInfo productInfoForID3 = PMPurchaseController.Instance.GetProductInfoForID(@string);
					TradableGoods tradableGoods2 = pmproductInfo.TradableGoods;
					TradableGoods tradableGoods3 = productInfoForID3.TradableGoods;
					// Rebuilds the promotion in the current key layout with its original start and
					// duration, writing the same keys as the two-product SetPromotion without
					// calling it.
					string str = "PeriodicalPromo_";
					int counter = PeriodicalPromotions.Counter;
					PeriodicalPromotions.Counter = counter + 1;
					string text = str + counter;
					PersistentData.SetString(text, text, true);
					PersistentData.SetInt(text + "_duration", int2, true);
					PersistentData.SetLong(text + "_start", long2, true);
					TradableGoods.Save(tradableGoods2, text + "_promo");
					TradableGoods.Save(tradableGoods3, text + "_base");
					PersistentData.SetString(text + "_baseIAP", productInfoForID3.productID, true);
					PersistentData.SetString(text + "_promoIAP", pmproductInfo.productID, true);
					productInfoForID3.visibleInStore = false;
					pmproductInfo.visibleInStore = true;
					string string2 = PersistentData.GetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", string.Empty, PersistentData.StartTrackMode.encrypted);
					PersistentData.SetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", (!(string2 != string.Empty)) ? text : (string2 + "," + text), true);
					PeriodicalPromotions._currentPromotions = null;
					// The dispatched object has no IAP IDs set; they are present only after the
					// cache reloads from prefs.
					Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.NEW_PROMO_ADDED", new TimePromotionData(int2, long2, text, tradableGoods2, tradableGoods3));
				}
				// The old keys are deleted whether or not the promotion was migrated.
				PersistentData.DeleteKey("PeriodicalPromotions.iapPromotionDuration_" + pmproductInfo.productID);
				PersistentData.DeleteKey("PeriodicalPromotions.iapPromotionStart_" + pmproductInfo.productID);
				PersistentData.DeleteKey("PeriodicalPromotions.iapBaseProductID_" + pmproductInfo.productID);
			}
		}
	}

	private static void ClearAllFinishedPromos()
	{
		if (PeriodicalPromotions._currentPromotions == null)
		{
			// GetCurrPromos loads from prefs, and that load calls back into this method with a
			// non-null list.
			PeriodicalPromotions.GetCurrPromos();
			if (PeriodicalPromotions._currentPromotions == null)
			{
				DDebug.LogError("Attempt to clear finished promotions but current promotions are not available", LogTags.defaultTag);
				return;
			}
		}
		int count = PeriodicalPromotions._currentPromotions.Count;
		// The loop walks backward because ClearPromo removes entries from this list. A promotion
		// is finished once start + duration <= localTime, e.g. start 1000 and duration 60 at
		// localTime 1060.
		for (int i = count - 1; i > -1; i--)
		{
			TimePromotionData timePromotionData = PeriodicalPromotions._currentPromotions[i];
			if (timePromotionData.startTime + (long)timePromotionData.durationSecs <= DailyChallengeController.localTime)
			{
				PeriodicalPromotions.ClearPromo(timePromotionData);
			}
		}
	}

	public static void ClearPromo(TimePromotionData promo)
	{
		if (promo == null)
		{
			return;
		}
		// Stored data is cleared even when the promotion is not in the cache.
		PeriodicalPromotions.ClearPromoFromPrefs(promo.ID);
		bool flag = false;
		if (PeriodicalPromotions._currentPromotions != null && PeriodicalPromotions._currentPromotions.Contains(promo))
		{
			PeriodicalPromotions._currentPromotions.Remove(promo);
			flag = true;
		}
		// Visibility is restored only for two-product IAP promotions: the base product is shown
		// again and the promo product is hidden.
		if (promo.promoIAP_ID != string.Empty)
		{
			if (PMPurchaseController.Instance != null)
			{
				if (promo.baseIAP_ID != string.Empty)
				{
					PMProductInfo productInfoForID = PMPurchaseController.Instance.GetProductInfoForID(promo.promoIAP_ID);
					PMProductInfo productInfoForID2 = PMPurchaseController.Instance.GetProductInfoForID(promo.baseIAP_ID);
					if (productInfoForID2 != null)
					{
						productInfoForID2.visibleInStore = true;
					}
					if (productInfoForID != null)
					{
						productInfoForID.visibleInStore = false;
					}
				}
			}
			else
			{
				DDebug.LogError("Couldnt remove promo as ProductInfos are not available.", LogTags.defaultTag);
			}
		}
		// The cleared event fires only when the promotion was removed from the cache, so clearing
		// an uncached object sends nothing.
		if (flag)
		{
			Evt<TimePromotionData>.Dispatch("PeriodicalPromotions.IAP_PROMO_CLEARED", promo);
		}
	}

	private static void ClearPromoFromPrefs(string key)
	{
		// Sub-keys are deleted only when the marker key exists; the ID is removed from the list
		// either way.
		if (PersistentData.HasKey(key))
		{
			PersistentData.DeleteKey(key + "_duration");
			PersistentData.DeleteKey(key + "_start");
			TradableGoods.RemoveSave(key + "_promo");
			TradableGoods.RemoveSave(key + "_base");
			PersistentData.DeleteKey(key + "_baseIAP");
			PersistentData.DeleteKey(key + "_promoIAP");
			PersistentData.DeleteKey(key);
		}
		string @string = PersistentData.GetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", string.Empty, PersistentData.StartTrackMode.encrypted);
		if (@string != string.Empty)
		{
			List<string> list = new List<string>(@string.Split(new string[]
			{
				","
			}, StringSplitOptions.RemoveEmptyEntries));
			if (list.Contains(key))
			{
				list.Remove(key);
				// E.g. removing the first ID from "PeriodicalPromo_1,PeriodicalPromo_2" leaves
				// "PeriodicalPromo_2".
				PersistentData.SetString("PeriodicalPromotions.ALL_PROMOS_KEYS_KEY", string.Join(",", list.ToArray()), true);
			}
		}
	}

	private static int SortByStartTimeAscending(TimePromotionData a, TimePromotionData b)
	{
		// Sorts by end time (start + duration), not by start time. The method never returns 0, so
		// equal end times compare as 1.
		return (a.startTime + a.durationSecs >= b.startTime + b.durationSecs) ? 1 : -1;
	}

	public static WeaponSkin GetSkinForPromotion(VirtualGoodsPack goods)
	{
		if (goods == null)
		{
			return null;
		}
		// Uses the pack's first skin if it has one, otherwise the first available skin of the
		// first WeaponItem among its gears, otherwise null.
		if (goods.Skins.Length > 0)
		{
			return goods.Skins[0];
		}
		if (goods.Gears.Length > 0)
		{
			for (int i = 0; i < goods.Gears.Length; i++)
			{
				if (goods.Gears[i] is WeaponItem)
				{
					return ((WeaponItem)goods.Gears[i]).availableSkins[0];
				}
			}
		}
		return null;
	}

	public static string GetPromoIconPath(VirtualGoodsPack goods)
	{
		if (goods == null)
		{
			return string.Empty;
		}
		WeaponSkin skinForPromotion = PeriodicalPromotions.GetSkinForPromotion(goods);
		if (skinForPromotion != null)
		{
			return skinForPromotion.iconTextureName;
		}
		return string.Empty;
	}

	public static string GetPromoIconPath(PMProductInfo product)
	{
		if (product == null)
		{
			return string.Empty;
		}
		TradableGoods tradableGoods = product.TradableGoods;
		// Tries in order: the promotion skin's icon, the pack's custom icon path, the first gear
		// with a non-empty icon path, then empty.
		string promoIconPath = PeriodicalPromotions.GetPromoIconPath(tradableGoods.Goods);
		if (promoIconPath != string.Empty)
		{
			return promoIconPath;
		}
		if (!string.IsNullOrEmpty(product.TradableGoods.Goods.CustomIconPath))
		{
			return product.TradableGoods.Goods.CustomIconPath;
		}
		for (int i = 0; i < tradableGoods.Goods.Gears.Length; i++)
		{
			if (!string.IsNullOrEmpty(tradableGoods.Goods.Gears[i].iconPath))
			{
				return tradableGoods.Goods.Gears[i].iconPath;
			}
		}
		return string.Empty;
	}

	private const string ALL_PROMOS_KEYS_KEY = "PeriodicalPromotions.ALL_PROMOS_KEYS_KEY";

	private const string BASE_PROMO_KEY = "PeriodicalPromo_";

	private const string PROMO_START_KEY = "_start";

	private const string PROMO_DURATION_KEY = "_duration";

	private const string BASE_GOODS_KEY = "_base";

	private const string PROMO_GOODS_KEY = "_promo";

	private const string PROMO_IAP_KEY = "_promoIAP";

	private const string BASE_IAP_KEY = "_baseIAP";

	private const string PROMOS_COUNTER_KEY = "PeriodPromoCounter";

	private static List<TimePromotionData> _currentPromotions;

	private const string KEYS_SEPARATOR = ",";

	/// <summary>
	/// Key prefixes of the older per-product format, which only ConvertDeprecatedPromotions reads
	/// and deletes.
	/// </summary>
	private const string PROMO_START_KEY_deprecated = "PeriodicalPromotions.iapPromotionStart_";

	private const string PROMO_DURATION_KEY_deprecated = "PeriodicalPromotions.iapPromotionDuration_";

	private const string BASE_IAP_PRODUCT_ID_deprecated = "PeriodicalPromotions.iapBaseProductID_";

	/// <summary>
	/// Both events carry the affected TimePromotionData. SetPromotion and the conversion dispatch
	/// NEW_PROMO_ADDED, and ClearPromo dispatches PROMO_CLEARED.
	/// </summary>
	public struct Events
	{
		public const string PROMO_CLEARED = "PeriodicalPromotions.IAP_PROMO_CLEARED";

		public const string NEW_PROMO_ADDED = "PeriodicalPromotions.NEW_PROMO_ADDED";
	}
}
