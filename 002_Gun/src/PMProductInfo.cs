/*
 * Holds one purchasable store entry: its serialized IDs, tab, prefab and TradableGoods, plus
 * per-product values persisted through ObscuredPrefs and PersistentData under keys built from
 * productID. Soft and hard currency amounts of the goods can be overridden in prefs, and
 * UpdateProductData reads those overrides back with the serialized amounts as defaults. Price data
 * arrives through FillWithProduct for real-money items or FillWithVirtualCurrencyProduct. The
 * first of these calls snapshots the original price, and UpdateProductData needs that snapshot
 * before it can switch a real-money pack to hard currency.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

[Serializable]
public class PMProductInfo
{
	public bool IsVirtualCurrencyProduct
	{
		get
		{
			// After UpdateProductData switches a real-money price to hard currency, this becomes
			// true.
			return this._TradableGoods.Price.CurrencyType == Currency.soft || this._TradableGoods.Price.CurrencyType == Currency.hard;
		}
	}

	public string productID
	{
		get
		{
			// Always the Android ID; the iOS ID field is read only by Clone.
			return this.productIDForAndroid;
		}
	}

	public void SaveGoodsHardCurrency(float value)
	{
		// The saved override and the in-memory amount are updated together, so they agree until
		// the next UpdateProductData.
		ObscuredPrefs.SetFloat("PMProductInfo.HardValue." + this.productID, value);
		this._TradableGoods.Goods.HardCurrency = value;
	}

	public void SaveGoodsSoftCurrency(float value)
	{
		ObscuredPrefs.SetFloat("PMProductInfo.SoftValue." + this.productID, value);
		this._TradableGoods.Goods.SoftCurrency = value;
	}

	public void ResetGoodsSoftCurrency()
	{
		// Writes the current in-memory amount over any saved override, so a later
		// UpdateProductData keeps that amount.
		ObscuredPrefs.SetFloat("PMProductInfo.SoftValue." + this.productID, this._TradableGoods.Goods.SoftCurrency);
	}

	public void ResetGoodsHardCurrency()
	{
		ObscuredPrefs.SetFloat("PMProductInfo.HardValue." + this.productID, this._TradableGoods.Goods.HardCurrency);
	}

	public void UpdateProductData()
	{
		// The current amounts are the defaults, so with no saved key the serialized values stay as
		// they are.
		this._TradableGoods.Goods.HardCurrency = ObscuredPrefs.GetFloat("PMProductInfo.HardValue." + this.productID, this._TradableGoods.Goods.HardCurrency);
		this._TradableGoods.Goods.SoftCurrency = ObscuredPrefs.GetFloat("PMProductInfo.SoftValue." + this.productID, this._TradableGoods.Goods.SoftCurrency);
		// The original price exists only after FillWithProduct or FillWithVirtualCurrencyProduct
		// has run. This branch also needs that price to be real money and not float.MaxValue, and
		// needs the pack to grant soft currency.
		if (this._originalProductPrice != null && this._originalProductPrice.Value != 3.40282347E+38f && this._originalProductPrice.CurrencyType == Currency.real && this._TradableGoods.Goods.SoftCurrency > 0f)
		{
			if (UserPreferences.CanGoldBeBoughtForEagles)
			{
				// FillWithVirtualCurrencyProduct then rewrites the display strings from Value; the
				// original-price snapshot is already set, so it is kept.
				this._TradableGoods.Price.CurrencyType = Currency.hard;
				this.FillWithVirtualCurrencyProduct();
			}
			else
			{
				this._TradableGoods.Price.CurrencyType = Currency.real;
				// Otherwise the currency stays real and Value is set to -1.
				this._TradableGoods.Price.Value = -1f;
			}
		}
	}

	public bool visibleInStore
	{
		get
		{
			// Until a value is stored, this falls back to the serialized visible flag; promotions
			// write this key.
			return Galnovia.PersistentData.GetBool("PMProductInfo.VisibleInStore." + this.productID, this.visible, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set
		{
			Galnovia.PersistentData.SetBool("PMProductInfo.VisibleInStore." + this.productID, value, true);
		}
	}

	public bool VisibleInPromotionPopup
	{
		get
		{
			// Products on the Boosts tab appear in the promotion popup even when hidden from the
			// store.
			return this.visibleInStore || this.tabType == PMPurchaseController.TabType.Boosts;
		}
	}

	public string name
	{
		get
		{
			return this._name;
		}
	}

	public TradableGoods TradableGoods
	{
		get
		{
			return this._TradableGoods;
		}
	}

	public bool available { get; set; }

	public void FillWithVirtualCurrencyProduct()
	{
		this.SetOriginalPrice(this._TradableGoods.Price);
		// Both strings become Value.ToString(), e.g. 50 becomes "50", with no currency symbol.
		this._TradableGoods.Price.StringValue = this._TradableGoods.Price.Value.ToString();
		this._TradableGoods.Price.FormattedStringValue = this._TradableGoods.Price.Value.ToString();
	}

	public void FillWithProduct(Galnovia.IAPs.StoreItemVO product)
	{
		// Prices that are not real money are left untouched; for real ones only the store's text
		// fields are copied, and Value is not changed.
		if (this._TradableGoods.Price.CurrencyType == Currency.real)
		{
			this.SetOriginalPrice(this._TradableGoods.Price);
			this._TradableGoods.Price.CurrencyType = Currency.real;
			this._TradableGoods.Price.StringValue = product.price;
			this._TradableGoods.Price.CurrencySymbol = product.currencySymbol;
			this._TradableGoods.Price.FormattedStringValue = product.formattedPrice;
			this._TradableGoods.Price.CurrencyCode = product.currencyCode;
		}
	}

	public PMProductInfo Clone()
	{
		// Goods and price are rebuilt from their Clone results. The original-price snapshot is not
		// carried over, so the clone records its own on its first fill. Store visibility is keyed
		// by productID, so the clone and the source share it.
		return new PMProductInfo
		{
			productIDForIOS = this.productIDForIOS,
			productIDForAndroid = this.productIDForAndroid,
			_name = this._name,
			tabType = this.tabType,
			buttonPrefab = this.buttonPrefab,
			visible = this.visible,
			consumable = this.consumable,
			available = this.available,
			_TradableGoods = new TradableGoods(this._TradableGoods.Goods.Clone(), this._TradableGoods.Price.Clone())
		};
	}

	private void SetOriginalPrice(Price originalPrice)
	{
		// Only the first call records a price; later calls leave the snapshot unchanged.
		if (this._originalProductPriceSet)
		{
			return;
		}
		this._originalProductPrice = originalPrice.Clone();
		this._originalProductPriceSet = true;
	}

	private const string VISIBLE_IN_STORE_KEY = "PMProductInfo.VisibleInStore.";

	private const string SOFT_VALUE_KEY = "PMProductInfo.SoftValue.";

	private const string HARD_VALUE_KEY = "PMProductInfo.HardValue.";

	[SerializeField]
	public PMPurchaseController.TabType tabType;

	[SerializeField]
	public GameObject buttonPrefab;

	[SerializeField]
	private string productIDForIOS = string.Empty;

	[SerializeField]
	private string productIDForAndroid = string.Empty;

	[SerializeField]
	private string _name = "item pack";

	[SerializeField]
	private bool visible = true;

	[SerializeField]
	public bool consumable = true;

	[SerializeField]
	private TradableGoods _TradableGoods;

	private Price _originalProductPrice;

	private bool _originalProductPriceSet;
}
