/*
 * Pairs a VirtualGoodsPack with a Price and persists both under one shared key through their
 * static Save, LoadSaved and RemoveSave helpers. PeriodicalPromotions stores promo and base goods
 * this way.
 */
using System;
using UnityEngine;

[Serializable]
public class TradableGoods
{
	public TradableGoods(VirtualGoodsPack goods, Price price)
	{
		// Null parts are logged but still assigned, so Goods or Price may be null afterwards.
		if (goods == null || price == null)
		{
			DDebug.LogError("TradableGoods object created with null data. VirtualGoodsPack = " + goods + " and Price = " + price, LogTags.defaultTag);
		}
		this._goods = goods;
		this._price = price;
	}

	public VirtualGoodsPack Goods
	{
		get
		{
			return this._goods;
		}
	}

	public Price Price
	{
		get
		{
			return this._price;
		}
		set
		{
			this._price = value;
		}
	}

	public string GoodsName
	{
		get
		{
			if (this._goods != null)
			{
				return this._goods.PackName;
			}
			return string.Empty;
		}
	}

	public static void RemoveSave(string key)
	{
		VirtualGoodsPack.RemoveSave(key);
		global::Price.RemoveSave(key);
	}

	public static void Save(TradableGoods tradableGoods, string key)
	{
		if (tradableGoods == null)
		{
			DDebug.LogError("Attempt to save null Tradable goods", LogTags.defaultTag);
			return;
		}
		// The goods and the price are saved under the same key, which LoadSaved and RemoveSave
		// expect.
		VirtualGoodsPack.Save(tradableGoods.Goods, key);
		global::Price.Save(tradableGoods.Price, key);
	}

	public static TradableGoods LoadSaved(string key)
	{
		VirtualGoodsPack virtualGoodsPack = VirtualGoodsPack.LoadSaved(key);
		Price price = global::Price.LoadSaved(key);
		// When nothing is saved under the key, this returns null without logging; a pair saved
		// only in part is logged as damaged and also returns null.
		if (virtualGoodsPack == null && price == null)
		{
			return null;
		}
		if (virtualGoodsPack == null || price == null)
		{
			DDebug.LogError(string.Concat(new object[]
			{
				"Attampt to load damaged Tradable Goods with key: ",
				key,
				". Price = \"",
				price,
				"\" VirtualGoodsPack = \"",
				virtualGoodsPack,
				"\""
			}), LogTags.defaultTag);
			return null;
		}
		return new TradableGoods(virtualGoodsPack, price);
	}

	public bool Contain(GearItem gear)
	{
		return this._goods.Contains(gear);
	}

	[SerializeField]
	private VirtualGoodsPack _goods;

	[SerializeField]
	private Price _price;
}
