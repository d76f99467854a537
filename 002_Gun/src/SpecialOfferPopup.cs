/*
 * Shows a one-screen special offer in one of three forms: a single gear item at a reduced
 * virtual-currency price, a store pack on its own, or a store pack priced against a base pack
 * holding the same goods. Each public Show overload checks that the offer is worth showing, resets
 * the widgets through DisplayPopup, records the mode and products in fields, optionally starts a
 * timed promotion with a countdown, and wires the confirm button. Store prices may not be known
 * yet, so the pack paths can request the product list and fill in prices later in
 * OnAvailableProductsReceived, guided by _currMode. Pack purchases go through the purchase
 * controller events, and gear purchases go through confirmation and top-up popups. Hide tears
 * everything down and resets the mode.
 */
using Galnovia.AnimEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;


public class SpecialOfferPopup : AbstractSingletonPopup<SpecialOfferPopup>
{
	/// <summary>
	/// Selects which prices and labels DisplayServerDependentData and OnAvailableProductsReceived
	/// fill in; none means no offer is active, so a late product-list callback changes nothing.
	/// </summary>
	private enum Mode
	{
		none,
		weaponPromo,
		packPromo,
		packOffer
	}

	public GameObject confirmButtonGO;

	public GameObject rejectButtonGO;

	public GameObject softCurrencyIcon;

	public GameObject hardCurrencyIcon;

	public UIText weaponLabel1;

	public UIText weaponLabel2;

	public UIText weaponLabel3;

	public UIText headerText;

	public UIText headerTextLittle;

	public UISprite itemImage;

	public GameObject gearPreviewContainer;

	public UIText previousPriceText;

	public UIText currentPriceText;

	public UIText currentPriceTextBig;

	public UIText currentPriceTextCenter;

	public GameObject currenciesGO;

	public UIText goldLabel;

	public UIText eaglesLabel;

	public AnimationClip animationClip;

	public PromoTimer promoTimer;

	/// <summary>
	/// Single-gear price after the discount, computed in the gear Show; it is written into the
	/// gear's Price only while the purchase flow is open.
	/// </summary>
	private int _singleGearPromoPrice;

	/// <summary>
	/// Gear price before the discount, written back whenever a gear purchase is rejected, fails or
	/// the popup is quit.
	/// </summary>
	private int _singleGearOriginalPrice;

	private GearItem _singlePromoGear;

	private WeaponSkin _singlePromoGearSkin;

	/// <summary>
	/// Gears of the shown pack; the first is the one displayed, and DisplayGearData counts all of
	/// them for non-weapon packs.
	/// </summary>
	private GearItem[] _promoGears;

	private PMProductInfo _productToBuy;

	private PMProductInfo _baseProduct;

	/// <summary>
	/// Kept so OnAvailableProductsReceived can recreate the timed promotion once store data
	/// arrives.
	/// </summary>
	private int _promoDuration;

	/// <summary>
	/// Timed promotion created by the pack Show overloads; it is cleared when a pack purchase
	/// succeeds and nulled on destroy.
	/// </summary>
	private TimePromotionData _iapTimePromotion;

	/// <summary>
	/// Set only when the sprite atlas cannot supply the item image; Hide clears it.
	/// </summary>
	private GearPreview _gearPreview;

	private Mode _currMode = Mode.none;

	/// <summary>
	/// Only the reject button is wired here, once; the confirm button handler is replaced by every
	/// Show because each mode buys differently.
	/// </summary>
	public override void Init()
	{
        base.Init();
        rejectButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = OnSpecialPromoQuit;
	}

    /// <summary>
    /// Drops the promotion reference and removes every event handler this popup may still have
    /// registered, so the static event hub keeps no callback to a destroyed object.
    /// </summary>
    public void OnDestroy()
    {
        _iapTimePromotion = null;
        UnregisterEvents();
    }

    /// <summary>
    /// The confirm flow of the gear offer may already have written the promo price into the gear,
    /// so quitting writes the original price back before reporting a cancelled result.
    /// </summary>
    private void OnSpecialPromoQuit()
    {
        Hide();
        if (_singlePromoGear != null)
        {
            _singlePromoGear.Price = _singleGearOriginalPrice;
        }
        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.canceled);
    }

    /// <summary>
    /// Runs after BuyItem succeeds: applies the chosen skin, adds the gear through AddItemFree and,
    /// for a weapon, equips it in the "weapon" slot before reporting success.
    /// </summary>
    private void OnPromoItemBought()
    {
        if (_singlePromoGear != null)
        {
            if (_singlePromoGearSkin != null)
            {
                PersistentDataAccessors.SetEquippedSkin(_singlePromoGear.itemKey, _singlePromoGearSkin.uniqueKey);
            }
            PersistentDataAccessors.AddItemFree(_singlePromoGear);
            if (_singlePromoGear is WeaponItem)
            {
                PersistentDataAccessors.EquipItemToSlot("weapon", _singlePromoGear.itemKey);
            }
        }
        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.success);
    }

    /// <summary>
    /// Pack-versus-base offer: both products must be present and hold the same goods. A null promo
    /// product falls back to the single-pack overload. Returns false without showing when the
    /// checks fail or when every gear is already owned and not consumable.
    /// </summary>
    public virtual bool Show(PMProductInfo baseProduct, PMProductInfo promoProduct, string header, int promoDuration = 0)
    {
        if (baseProduct == null && promoProduct == null)
        {
            return false;
        }
        if (baseProduct == null)
        {
            return false;
        }
        if (promoProduct == null)
        {
            return Show(baseProduct, header);
        }
        GearItem[] gears = promoProduct.TradableGoods.Goods.Gears;
        if (gears.Length < 1 || gears.Length < 1)
        {
            return false;
        }
        if (!promoProduct.TradableGoods.Goods.AreGoodsTheSame(baseProduct.TradableGoods.Goods))
        {
            return false;
        }
        // The offer is kept if at least one gear is not yet bought or is consumable; for example
        // two owned, non-consumable rifles make allOwned stay true and nothing is shown.
        bool allOwned = true;
        for (int i = 0; i < gears.Length; i++)
        {
            if ((!PersistentDataAccessors.ItemIsBought(gears[i]) ? true : gears[i].consumable))
            {
                allOwned = false;
            }
        }
        if (allOwned)
        {
            return false;
        }
        // The argument array matches the four-item shape that ShowDequeuedPopup unpacks for the
        // pack promo.
        if (!base.Show(true, new object[] { baseProduct, promoProduct, header, promoDuration }))
        {
            return false;
        }
        // If the popup cannot be displayed, OnOutroFinish is still called so the base popup flow
        // is finished off.
        if (!DisplayPopup())
        {
            base.OnOutroFinish();
            return false;
        }
        _currMode = Mode.packPromo;
        this._baseProduct = baseProduct;
        this._productToBuy = promoProduct;
        _promoDuration = promoDuration;
        _promoGears = gears;
        int firstIndex = 0;
        GearItem gearItem = _promoGears[firstIndex];
        // The small header shows this text only when no timed promotion is running; otherwise that
        // label carries the countdown.
        if (string.IsNullOrEmpty(header))
        {
            header = Localization.Get("promoSpecialActionPack", true);
        }
        headerTextLittle.gameObject.SetActive(true);
        _iapTimePromotion = null;
        // A timed promotion needs both store products available, because SetPromotion compares
        // them; otherwise OnAvailableProductsReceived creates it later.
        if (promoDuration > 0 && promoProduct.available && baseProduct.available)
        {
            _iapTimePromotion = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            if (_iapTimePromotion != null && promoTimer != null)
            {
                // When the countdown runs out the promotion is cleared and the popup closes.
                promoTimer.SetTimer(_iapTimePromotion.startTime, _iapTimePromotion.durationSecs, headerTextLittle.mainLabel, PromoTimer.DisplayMode.labeled, delegate
                {
                    PeriodicalPromotions.ClearPromo(_iapTimePromotion);
                    Hide();
                }, Localization.Get("timeLeft", true) + ": ");
            }
        }
        else
        {
            headerTextLittle.text = header;
        }
        // Currency amounts inside the pack are shown only when the pack grants any.
        if (_productToBuy.TradableGoods.Goods.SoftCurrency > 0f || _productToBuy.TradableGoods.Goods.HardCurrency > 0f)
        {
            currenciesGO.SetActive(true);
            goldLabel.text = _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
            eaglesLabel.text = _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
        }
        // With store prices known they are shown now; otherwise a placeholder "buy" label is shown
        // and the product list is requested, with the handler registered before the request so the
        // reply is caught.
        if (_productToBuy.available && _baseProduct.available)
        {
            DisplayServerDependentData();
        }
        else
        {
            headerText.text = Localization.Get("promoSpecialActionPack", true);
            previousPriceText.text = string.Empty;
            currentPriceTextCenter.text = string.Empty;
            currentPriceTextBig.gameObject.SetActive(true);
            currentPriceTextBig.text = Localization.Get("buy", true);
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.RequestAvailableProducts();
        }
        // Icon and skin come from the stored promotion's goods when one exists, else from the
        // promo product.
        WeaponSkin skinForPromotion;
        if (_iapTimePromotion != null)
        {
            skinForPromotion = PeriodicalPromotions.GetSkinForPromotion(_iapTimePromotion.promoTradableGoods.Goods);
        }
        else
        {
            skinForPromotion = PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods);
        }
        if (_iapTimePromotion != null)
        {
            DisplayGear(_iapTimePromotion.promoTradableGoods.Goods.CustomIconPath, gearItem, skinForPromotion);
        }
        else
        {
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(promoProduct), gearItem, skinForPromotion);
        }

        SetPackConfirmButtonActions();
        DisplayGearData(gearItem, skinForPromotion);
        return true;
    }

    /// <summary>
    /// Single store pack with no comparison price. A null product or an empty gear list returns
    /// false, as does a pack whose gears are all owned and not consumable.
    /// </summary>
    public virtual bool Show(PMProductInfo product, string header, int promoDuration = 0)
    {
        GearItem[] gears = product != null ? product.TradableGoods.Goods.Gears : null;
        if (product == null || gears.Length < 1)
        {
            return false;
        }
        bool allOwned = true;
        for (int i = 0; i < gears.Length; i++)
        {
            if ((!PersistentDataAccessors.ItemIsBought(gears[i]) ? true : gears[i].consumable))
            {
                allOwned = false;
            }
        }
        if (allOwned)
        {
            return false;
        }
        // Three-item array, the shape ShowDequeuedPopup unpacks for this overload.
        if (!base.Show(true, new object[] { product, header, promoDuration }))
        {
            return false;
        }
        if (!DisplayPopup())
        {
            base.OnOutroFinish();
            return false;
        }
        // No base product in this mode, so OnPurchaseSuccess has nothing to hide from the store.
        _baseProduct = null;
        _currMode = Mode.packOffer;
        _promoGears = gears;
        _productToBuy = product;
        _promoDuration = promoDuration;
        int firstIndex = 0;
        GearItem gearItem = _promoGears[firstIndex];
        if (string.IsNullOrEmpty(header))
        {
            header = Localization.Get("promoSpecialActionPack", true);
        }
        _iapTimePromotion = null;
        // Unlike the pack promo, a single product's promotion is created even before the store
        // confirms it is available.
        if (promoDuration > 0)
        {
            _iapTimePromotion = PeriodicalPromotions.SetPromotion(product, promoDuration, true);
            if (_iapTimePromotion != null)
            {
                headerTextLittle.gameObject.SetActive(true);
                if (promoTimer != null)
                {
                    promoTimer.SetTimer(_iapTimePromotion.startTime, _iapTimePromotion.durationSecs, headerTextLittle.mainLabel, PromoTimer.DisplayMode.labeled, delegate
                    {
                        PeriodicalPromotions.ClearPromo(_iapTimePromotion);
                        Hide();
                    }, Localization.Get("timeLeft", true) + ": ");
                }
            }
        }
        if (string.IsNullOrEmpty(header))
        {
            header = Localization.Get("promoSpecialActionPack", true);
        }
        headerText.text = header;
        if (_productToBuy.TradableGoods.Goods.SoftCurrency > 0f || _productToBuy.TradableGoods.Goods.HardCurrency > 0f)
        {
            currenciesGO.SetActive(true);
            goldLabel.text = _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
            eaglesLabel.text = _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
        }
        // The big price label starts as "buy" when the store has not answered, and
        // DisplayServerDependentData replaces it with the formatted price later.
        currentPriceTextBig.gameObject.SetActive(true);
        if (_productToBuy.available)
        {
            DisplayServerDependentData();
        }
        else
        {
            currentPriceTextBig.text = Localization.Get("buy", true);
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.RequestAvailableProducts();
        }

        WeaponSkin skinForPromotion;
        if (_iapTimePromotion != null)
        {
            skinForPromotion = PeriodicalPromotions.GetSkinForPromotion(_iapTimePromotion.promoTradableGoods.Goods);
        }
        else
        {
            skinForPromotion = PeriodicalPromotions.GetSkinForPromotion(product.TradableGoods.Goods);
        }
        if (_iapTimePromotion != null)
        {
            DisplayGear(_iapTimePromotion.promoTradableGoods.Goods.CustomIconPath, gearItem, skinForPromotion);
        }
        else
        {
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(product), gearItem, skinForPromotion);
        }

        SetPackConfirmButtonActions();
        DisplayGearData(gearItem, skinForPromotion);

        return true;
    }


	/// <summary>
	/// Single gear sold for virtual currency at promoPercent of its price. An owned non-consumable
	/// gear returns false. When no skin is passed, DrawSkin picks one.
	/// </summary>
	public virtual bool Show(GearItem gear, int promoPercent, string header, int promoDuration = 0, WeaponSkin skin = null)
	{
		if ((!PersistentDataAccessors.ItemIsBought(gear) ? false : !gear.consumable))
		{
			return false;
		}
		if (!base.Show(true, new object[] { gear, promoPercent, header, promoDuration }))
		{
			return false;
		}
		if (gear == null)
		{
			return false;
		}
		if (!DisplayPopup())
		{
			return false;
		}
		_baseProduct = null;
		_currMode = Mode.weaponPromo;
		if (string.IsNullOrEmpty(header))
		{
			header = Localization.Get("promotionOneTimeOffer", true);
		}
		_singleGearOriginalPrice = gear.Price;
		// promoPercent is the share of the price that is paid, truncated toward zero: price 999 at
		// 70 gives 699.3, stored as 699.
		_singleGearPromoPrice = (int)((float)gear.Price * ((float)promoPercent / 100f));
		_singlePromoGear = gear;
		if (skin == null)
		{
			_singlePromoGearSkin = DrawSkin(_singlePromoGear);
		}
		else
		{
			_singlePromoGearSkin = skin;
		}
		// Any value other than 100 is a discount; 70 shows "30% OFF", the old price and the header
		// in the small label.
		if (promoPercent != 100)
		{
			headerText.text = (100 - promoPercent) + "% OFF";
			headerTextLittle.gameObject.SetActive(true);
			headerTextLittle.text = header;
			previousPriceText.gameObject.SetActive(true);
			previousPriceText.text = _singlePromoGear.Price.ToString();
		}
		else
		{
			headerText.text = header;
		}
		// The skin's icon wins over the gear's own icon; an empty result makes DisplayGear hide
		// the image.
		string text = string.Empty;
		if (_singlePromoGearSkin != null)
		{
			text = _singlePromoGearSkin.iconTextureName;
		}
		else if (!string.IsNullOrEmpty(_singlePromoGear.iconPath))
		{
			text = _singlePromoGear.iconPath;
		}
		TimePromotionData promoData = null;
		// For a timed offer the gear and skin are wrapped in a one-item goods pack at the promo
		// price; when discounted, a clone at full price is registered as the comparison.
		if (promoDuration > 0)
		{
			VirtualGoodsPack virtualGoodsPack = new VirtualGoodsPack();
			virtualGoodsPack.Gears = new GearItem[] { gear };
			virtualGoodsPack.Skins = new WeaponSkin[] { _singlePromoGearSkin };
			virtualGoodsPack.CustomIconPath = text;
			Price price = new Price(gear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard, _singleGearPromoPrice);
			TradableGoods promoTradableGoods = new TradableGoods(virtualGoodsPack, price);
			if (promoPercent != 100)
			{
				// The full-price pack and price are clones, so setting Value here leaves the promo
				// price untouched.
				virtualGoodsPack = virtualGoodsPack.Clone();
				price = price.Clone();
				price.Value = gear.Price;
				TradableGoods pricedTradableGoods = new TradableGoods(virtualGoodsPack, price);
				promoData = PeriodicalPromotions.SetPromotion(promoTradableGoods, pricedTradableGoods, promoDuration, true);
			}
			else
			{
				promoData = PeriodicalPromotions.SetPromotion(promoTradableGoods, promoDuration, true);
			}
			if (promoData != null)
			{
				headerTextLittle.gameObject.SetActive(true);
				if (promoTimer != null)
				{
					promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, headerTextLittle.mainLabel, PromoTimer.DisplayMode.labeled, delegate
					{
						PeriodicalPromotions.ClearPromo(promoData);
						Hide();
					}, Localization.Get("timeLeft", true) + ": ");
				}
			}
		}
		currentPriceText.gameObject.SetActive(true);
		currentPriceText.text = _singleGearPromoPrice.ToString();

        // Weapon-only labels are blanked for other gear; max power uses the special yellow colour.
        SetLabel(weaponLabel1, _singlePromoGear is WeaponItem ? (_singlePromoGear.LocalizedName + " " + Localization.Get("arsenalTier") + " " + (_singlePromoGear as WeaponItem).tier) : string.Empty);
        SetLabel(weaponLabel2, _singlePromoGear is WeaponItem ? (Localization.Get("promomaxpower") + " " + (_singlePromoGear as WeaponItem).MaxWeaponPower) : string.Empty, PredefinedColor.GetColor(PredefinedColor.COLOR.SPECIAL_YELLOW));
        SetLabel(weaponLabel3, _singlePromoGearSkin != null ? _singlePromoGearSkin.displayName.ToUpper() + " EDITION" : String.Empty);
        if (_singlePromoGear.CurrencyTypeIsSoft)
        {
            softCurrencyIcon.SetActive(true);
        }
        else
        {
            hardCurrencyIcon.SetActive(true);
        }
        DisplayGear(text, gear, _singlePromoGearSkin);
		// The purchase starts after the button blink. The promo price is written into the gear so
		// the money check, popups and BuyItem all see it; every cancel or failed buy path writes
		// the original price back.
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
		{
			UISpriteBlink blink = confirmButtonGO.SafeComponent<UISpriteBlink>();
			blink.OnFinished = delegate
			{
				if (_singlePromoGear != null)
				{
					_singlePromoGear.Price = _singleGearPromoPrice;
					// With enough money the confirmation popup is shown directly; otherwise the
					// purchase popup offers a top-up and then the same confirmation.
					if (UserPreferences.HasMoneyForItem(_singlePromoGear))
					{
						PopupLoader.Instance.GetPopup<ConfirmationPopup>(delegate(ConfirmationPopup popup)
						{
							popup.Show(_singlePromoGear, delegate
							{
								if (PersistentDataAccessors.BuyItem(_singlePromoGear))
								{
									// promoData is the local captured above, so only this offer's
									// timed promotion is cleared; it is null when no duration was
									// given.
									PeriodicalPromotions.ClearPromo(promoData);
									OnPromoItemBought();
									Hide();
								}
								else
								{
									_singlePromoGear.Price = _singleGearOriginalPrice;
								}
							}, delegate
							{
								_singlePromoGear.Price = _singleGearOriginalPrice;
							});
						});
					}
					else
					{
						PopupLoader.Instance.GetPopup<PurchasePopup>(delegate(PurchasePopup purchasePopup)
						{
							EvtDelegate onCancel = (EvtDelegate)(() => _singlePromoGear.Price = _singleGearOriginalPrice);
							EvtDelegate onMoneyAdded = (EvtDelegate)delegate
							{
								PopupLoader.Instance.GetPopup<ConfirmationPopup>(delegate(ConfirmationPopup popup)
								{
									EvtDelegate onSuccess = delegate
									{
										if (PersistentDataAccessors.BuyItem(_singlePromoGear))
										{
											PeriodicalPromotions.ClearPromo(promoData);
											OnPromoItemBought();
											Hide();
										}
										else
										{
											_singlePromoGear.Price = _singleGearOriginalPrice;
										}
									};
									EvtDelegate onReject = delegate
									{
										_singlePromoGear.Price = _singleGearOriginalPrice;
									};
									popup.Show(_singlePromoGear, onSuccess, onReject);
								});
							};
							purchasePopup.Show(_singlePromoGear.Price, _singlePromoGear.CurrencyTypeIsSoft, "SPECIAL_OFFER", onMoneyAdded, onCancel);
						});
					}
				}
			};
			blink.SetAnimationParams(confirmButtonGO, 0f, 0, false);
			blink.Play();
		};
		return true;
	}

	/// <summary>
	/// Fills in store prices once both products report available. For the pack promo the header is
	/// base price over promo price times 100, so a base of 10 against a promo of 5 reads "200% "
	/// plus the more-value text.
	/// </summary>
	private void DisplayServerDependentData()
	{
		if (_currMode == Mode.packPromo)
		{
			headerText.text = (int)(_baseProduct.TradableGoods.Price.Value / _productToBuy.TradableGoods.Price.Value * 100f) + "% " + Localization.Get("promoMoreValue", true);
			currentPriceTextBig.gameObject.SetActive(false);
			previousPriceText.gameObject.SetActive(true);
			previousPriceText.text = _baseProduct.TradableGoods.Price.FormattedStringValue;
			currentPriceTextCenter.gameObject.SetActive(true);
			currentPriceTextCenter.text = _productToBuy.TradableGoods.Price.FormattedStringValue;
		}
		else if (_currMode == Mode.packOffer)
		{
			currentPriceTextBig.text = _productToBuy.TradableGoods.Price.FormattedStringValue;
		}
	}

	/// <summary>
	/// Shows a progress notice, then registers the success and failure handlers before starting the
	/// purchase so a reply raised straight away is still received.
	/// </summary>
	private void SetPackConfirmButtonActions()
	{
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
		{
			UISpriteBlink blink = confirmButtonGO.SafeComponent<UISpriteBlink>();
			blink.OnFinished = delegate
			{
				if (_productToBuy != null)
				{
                    PopupLoader.Instance.GetPopup<SimpleMonit>((simpleMonit) =>
                    {
                        simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
                    });
                    EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
					EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
					PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName(), string.Empty);
				}
			};
			blink.SetAnimationParams(confirmButtonGO, 0f, 0, false);
			blink.Play();
		};
	}

	/// <summary>
	/// Called from OnDestroy; the product-list handler is removed only here, while Hide removes the
	/// purchase handlers alone.
	/// </summary>
	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		UnregisterPurchaseEvents();
	}

	private void UnregisterPurchaseEvents()
	{
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
	}

	/// <summary>
	/// Recreates the timed promotion for the current mode now that availability is known, shows
	/// prices if the products are available, else logs them, then starts the countdown when a
	/// promotion came back.
	/// </summary>
	private void OnAvailableProductsReceived(List<PMProductInfo> products)
	{
		TimePromotionData promoData = null;
		if (_currMode == Mode.packPromo)
		{
			promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
			if ((bool)_baseProduct.available && (bool)_productToBuy.available)
			{
				DisplayServerDependentData();
			}
			else
			{
				DDebug.LogError("Some IAPs requested for promotion are not available in the store: " + _baseProduct.productID + " " + _productToBuy.productID);
			}
		}
		else if (_currMode == Mode.packOffer)
		{
			promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _promoDuration, true);
			if ((bool)_productToBuy.available)
			{
				DisplayServerDependentData();
			}
			else
			{
				DDebug.LogError("IAP requested for promotion is not available in the store: " + _productToBuy.productID);
			}
		}
		if (promoData != null && promoTimer != null)
		{
			headerTextLittle.gameObject.SetActive(true);
			promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, headerTextLittle.mainLabel, PromoTimer.DisplayMode.labeled, delegate
			{
				PeriodicalPromotions.ClearPromo(promoData);
				Hide();
			}, Localization.Get("timeLeft", true) + ": ");
		}
	}

	/// <summary>
	/// Handlers unregister inside the popup callback so one purchase is handled once. A
	/// non-consumable base product is hidden from the store after the promo pack is bought.
	/// </summary>
	private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		PopupLoader.Instance.GetPopup<ConfirmMonit>(delegate(ConfirmMonit confirmMonit)
		{
			UnregisterPurchaseEvents();
			PeriodicalPromotions.ClearPromo(_iapTimePromotion);
			PopupLoader.Instance.HidePopup<SimpleMonit>(null);
			if (_baseProduct != null && !_baseProduct.consumable)
			{
				_baseProduct.visibleInStore = false;
			}
			confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader", true), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription", true), false);
			Hide();
		});
	}

    /// <summary>
    /// Only closes the progress notice and shows the store message; the offer popup stays open for
    /// another try.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        PopupLoader.Instance.GetPopup<ConfirmMonit>(delegate (ConfirmMonit confirmMonit)
        {
            UnregisterPurchaseEvents();
            PopupLoader.Instance.HidePopup<SimpleMonit>(null);
            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message, false);
        });
    }

	/// <summary>
	/// Picks among skins that are not country based. With more than two, Random.Range(1, count)
	/// excludes its maximum, so with four skins index 1, 2 or 3 is chosen and index 0 never is; two
	/// skins give index 1, one gives index 0, none gives null.
	/// </summary>
	private WeaponSkin DrawSkin(GearItem gearItem)
	{
		WeaponSkin result = null;
		List<WeaponSkin> list = new List<WeaponSkin>();

		WeaponItem weaponItem = gearItem as WeaponItem;
		if (weaponItem == null)
		{
			return null;
		}
		foreach (WeaponSkin availableSkin in weaponItem.availableSkins)
		{
			if (!availableSkin.IsCountryBased())
			{
				list.Add(availableSkin);
			}
		}
		if (list.Count > 2)
		{
			int index = UnityEngine.Random.Range(1, list.Count);
			result = list[index];
		}
		else if (list.Count > 1)
		{
			result = list[1];
		}
		else if (list.Count > 0)
		{
			result = list[0];
		}
		return result;
	}

	/// <summary>
	/// Unity's overloaded equality reports a destroyed component as null, hence the self check.
	/// Optional widgets are hidden first so each Show enables only what its mode needs.
	/// </summary>
	private bool DisplayPopup()
	{
		if (this == null)
		{
			return false;
		}
		HideCommonAssets();
		if ((bool)animationClip)
		{
			UIClipAnimation clipAnimation = base.gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.SetAnimationParams(animationClip, null, 0f, 1.1f, true);
			clipAnimation.OnFinished = delegate
			{
				OnIntroFinish();
			};
			clipAnimation.Play();
		}
		SetThisVisible(true);
		AudioSource audioSource = GetComponent<AudioSource>();
		if (audioSource != null)
		{
			audioSource.Play();
		}
		return true;
	}

	/// <summary>
	/// A weapon gets name with tier, max power in green and the skin edition. Other packs count
	/// gears by localized name and list up to three distinct names; gears A, A, B give "A x 2" and
	/// "B x 1", and a fourth name ends the method.
	/// </summary>
	private void DisplayGearData(GearItem gearToDisplay, WeaponSkin skin)
	{
		int gearIndex = Array.IndexOf(_promoGears, gearToDisplay);
		if (gearToDisplay is WeaponItem)
		{
			SetLabel(weaponLabel1, gearToDisplay.LocalizedName + " " + Localization.Get("arsenalTier") + " " + (gearToDisplay as WeaponItem).tier);
			SetLabel(weaponLabel2, Localization.Get("promomaxpower", true) + " " + (gearToDisplay as WeaponItem).MaxWeaponPower, PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN_TEXT));
			SetLabel(weaponLabel3, skin != null ? skin.displayName.ToUpper() + " EDITION" : string.Empty);
		}
		else
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			string gearName = string.Empty;
			for (int i = 0; i < _promoGears.Length; i++)
			{
				gearName = _promoGears[i].LocalizedName;
				if (dictionary.ContainsKey(gearName))
				{
					dictionary[gearName]++;
				}
				else
				{
					dictionary[gearName] = 1;
				}
			}
			int labelIndex = 0;
			Color color = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);
			foreach (KeyValuePair<string, int> item in dictionary)
			{
				labelIndex++;
				switch (labelIndex)
				{
				case 1:
					SetLabel(weaponLabel1, item.Key + " [" + color.ToHexString() + "]x " + item.Value);
					break;
				case 2:
					SetLabel(weaponLabel2, item.Key + " [" + color.ToHexString() + "]x " + item.Value);
					break;
				case 3:
					SetLabel(weaponLabel3, item.Key + " [" + color.ToHexString() + "]x " + item.Value);
					break;
				default:
					return;
				}
			}
		}
	}

	/// <summary>
	/// Tries the 2D sprite first and sizes it to the screen: with an active height of 720 on a
	/// 1920x1080 screen, scale is 720/1080*0.7, about 0.467, so the limit is 896 by 504. If the
	/// atlas cannot refresh, a 3D gear preview is rendered into the container instead.
	/// </summary>
	private void DisplayGear(string gearName, GearItem gear = null, WeaponSkin skin = null)
	{
		if (!string.IsNullOrEmpty(gearName))
		{
			itemImage.gameObject.SetActive(true);
			itemImage.spriteName = gearName;
			ClearTexture();
			UIRoot root = NGUITools.FindInParents<UIRoot>(base.gameObject);
			float scale = (root != null) ? ((float)root.activeHeight / (float)Screen.height * 0.7f) : 1f;
			int maxWidth = (int)((float)Screen.width * scale);
			int maxHeight = (int)((float)Screen.height * scale);
			if (itemImage.GetComponent<AutoAtlas>().Refresh())
			{
				itemImage.enabled = true;
				// Pixel-perfect sizing is done with a free aspect ratio, then width drives height;
				// if the result is too tall, height drives width instead.
				itemImage.keepAspectRatio = UIWidget.AspectRatioSource.Free;
				itemImage.MakePixelPerfect();
				itemImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
				itemImage.width = maxWidth;
				if (itemImage.height > maxHeight)
				{
					itemImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
					itemImage.height = maxHeight;
				}
				Debug.Log("SpecjalOfferPopup trolololo");
				UITexture texture = GetComponent<UITexture>();
				if (texture != null)
				{
					texture.enabled = false;
				}
			}
			else
			{
				Debug.Log("SpecjalOfferPopup" + gear);
				Debug.Log(StackTraceUtility.ExtractStackTrace());
				_gearPreview = MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(gearPreviewContainer);
				_gearPreview.Display2DIcon(gear, skin, GearIconMode.BigResolution | GearIconMode.Glow, 5f, 13);
				StartCoroutine(AnimateGameObject(gearPreviewContainer));
				itemImage.enabled = false;
			}
		}
		else
		{
			itemImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Removes any texture left on the item image so it cannot show over the new sprite.
	/// </summary>
	private void ClearTexture()
	{
		UITexture texture = itemImage.gameObject.GetComponent<UITexture>();
		if (texture != null)
		{
			texture.mainTexture = null;
		}
	}

	/// <summary>
	/// Unpacks the arrays built in the Show overloads: four items starting with a gear mean the
	/// gear offer, other four-item arrays the pack promo, three items the single pack. The gear
	/// array carries no skin, so DrawSkin picks one again.
	/// </summary>
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		if (showParams == null)
		{
			return;
		}
		if (showParams.Length == 4 && showParams[0] is GearItem)
		{
			Show((GearItem)showParams[0], (int)showParams[1], (string)showParams[2], (int)showParams[3], null);
		}
		else if (showParams.Length == 4)
		{
			Show(showParams[0] as PMProductInfo, showParams[1] as PMProductInfo, (string)showParams[2], (int)showParams[3]);
		}
		else if (showParams.Length == 3)
		{
			Show(showParams[0] as PMProductInfo, (string)showParams[1], (int)showParams[2]);
		}
	}

	private void SetLabel(UIText label, string text)
	{
		SetLabel(label, text, Color.white);
	}

	/// <summary>
	/// The text is prefixed with a bracketed colour code and fades in from transparent.
	/// </summary>
	private void SetLabel(UIText label, string text, Color color)
	{
		label.text = "[" + color.ToHexString() + "]" + text;
		StartCoroutine(AnimateAlpha(label.GetComponent<UIWidget>()));
	}

	/// <summary>
	/// Shrinks the object to a quarter, then grows it by 4% per fixed update; 1.04 to the power 36
	/// first exceeds 4, so about 36 steps, after which the exact original scale is set.
	/// </summary>
	private IEnumerator AnimateGameObject(GameObject obj)
	{
        {
            var size = obj.transform.localScale;
            obj.transform.localScale /= 4f;

            while (obj.transform.localScale.magnitude < size.magnitude)
            {
                obj.transform.localScale *= 1.04f;
                yield return new WaitForFixedUpdate();
            }
            obj.transform.localScale = size;
        }
	}

	/// <summary>
	/// Raises alpha from 0 to 1 in 101 fixed-update steps.
	/// </summary>
	private IEnumerator AnimateAlpha(UIWidget label = null)
	{
        {
            label.alpha = 0;
            for (int i = 0; i <= 100; i++)
            {
                label.alpha = i / 100f;
                yield return new WaitForFixedUpdate();
            }
            label.alpha = 1;
        }
	}

	/// <summary>
	/// Toggles the children only, so this object stays active and its coroutines and handlers keep
	/// running.
	/// </summary>
	public virtual void SetThisVisible(bool value)
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			base.transform.GetChild(i).gameObject.SetActive(value);
		}
	}

	public void HideCommonAssets()
	{
		headerTextLittle.gameObject.SetActive(false);
		previousPriceText.gameObject.SetActive(false);
		currentPriceText.gameObject.SetActive(false);
		currentPriceTextBig.gameObject.SetActive(false);
		currentPriceTextCenter.gameObject.SetActive(false);
		currenciesGO.gameObject.SetActive(false);
		hardCurrencyIcon.SetActive(false);
		softCurrencyIcon.SetActive(false);
	}

	/// <summary>
	/// Always returns true; the callbacks are attached when the loader hands over the popup.
	/// </summary>
	private bool DisplayConfirmationPopup(string title, string message, Action<GameObject> onConfirm = null, Action<GameObject> onCancel = null)
	{
		PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(delegate(ConfirmRejectMonit confirmRejectMonit)
		{
			confirmRejectMonit.onConfirmClick = onConfirm;
			confirmRejectMonit.onCancelClick = onCancel;
			confirmRejectMonit.Show(title, message);
		});
		return true;
	}

	/// <summary>
	/// With a clip, the timer is killed, children are hidden and OnOutroFinish runs only after the
	/// outro animation; the rest below runs at once in both cases.
	/// </summary>
	public override void Hide()
	{
		if ((bool)animationClip)
		{
			UIClipAnimation clipAnimation = base.gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.OnFinished = delegate
			{
				if (promoTimer != null)
				{
					promoTimer.KillTimer();
				}
				SetThisVisible(false);
				base.OnOutroFinish();
			};
			clipAnimation.SetAnimationParams(animationClip, null, 0f, 1.1f, false);
			clipAnimation.Play();
		}
		else
		{
			if (promoTimer != null)
			{
				promoTimer.KillTimer();
			}
			SetThisVisible(false);
			base.OnOutroFinish();
		}
		itemImage.gameObject.SetActive(false);
		if (_gearPreview != null)
		{
			_gearPreview.ClearPreview();
		}
		// Resetting the mode makes a late product-list reply do nothing.
		_currMode = Mode.none;
		UnregisterPurchaseEvents();
		PopupLoader.Instance.HidePopup<SimpleMonit>(null);
	}
}
