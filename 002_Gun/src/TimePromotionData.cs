/*
 * Holds one timed promotion: its ID, its start time and duration in the same units as
 * DailyChallengeController.localTime, the promo goods, optional base goods and optional IAP
 * product IDs.
 */
using UnityEngine;

public class TimePromotionData
{
	public TimePromotionData(int durationSecs, long startTime, string id, TradableGoods promoTradableGoods, TradableGoods baseTradableGoods = null)
	{
		this.durationSecs = durationSecs;
		this.startTime = startTime;
		this.promoTradableGoods = promoTradableGoods;
		this.baseTradableGoods = baseTradableGoods;
		this._id = id;
	}

	public string ID
	{
		get
		{
			return this._id;
		}
	}

	public bool IsIAPPromo()
	{
		// An empty ID means the promotion is not tied to a store product.
		return this.promoIAP_ID != string.Empty;
	}

	public bool IsDiscount()
	{
		// Only promotions that have base goods count as discounts.
		return this.baseTradableGoods != null;
	}

	public bool Contains(GearItem gear)
	{
		return this.promoTradableGoods.Contain(gear);
	}

	[HideInInspector]
	public string promoIAP_ID = string.Empty;

	[HideInInspector]
	public string baseIAP_ID = string.Empty;

	[HideInInspector]
	public int durationSecs;

	[HideInInspector]
	public long startTime;

	[HideInInspector]
	public TradableGoods promoTradableGoods;

	[HideInInspector]
	public TradableGoods baseTradableGoods;

	private string _id;
}
