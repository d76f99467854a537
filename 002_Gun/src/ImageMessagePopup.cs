/*
 * Shows a remotely fetched image message as a popup, either on its own or tied to a purchase: a
 * store product bought with real money, a promo product paired with its regular base product, or
 * one gear item sold for in-game currency at a reduced price. Each Show overload first clears the
 * previous state with ResetData, then moves the message under this popup and attaches the handler
 * for its confirm action. It may also register a timed promotion. DisplayPopup then fetches the
 * message's resources and sets up the confirm button once they arrive. Purchase event listeners
 * are active only while a purchase is running. The gear's Price is set to the promo price during
 * buying and put back on every exit path.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;

public class ImageMessagePopup : AbstractSingletonPopup<ImageMessagePopup>
{
    [SerializeField]
    private UILabel _LabelWithFont;

    /// <summary>
    /// Message currently on screen. Hide destroys its GameObject and sets this back to null.
    /// </summary>
    private ImageMessage _imageMessage;
    private DeltaEngageParams _engageParams;
    private System.Action _onFinish;

    /// <summary>
    /// Store product bought when the confirm action fires. It stays null for plain and gear popups,
    /// and DisplayPopup uses that to choose the button layout.
    /// </summary>
    private PMProductInfo _productToBuy;
    /// <summary>
    /// Regular product shown as the comparison price next to _productToBuy. Only the base/promo
    /// overload sets it.
    /// </summary>
    private PMProductInfo _baseProduct;

    private GearItem _singlePromoGear;
    /// <summary>
    /// Gear price from before the promotion, kept so every exit path can restore the gear's Price.
    /// </summary>
    private int _singleGearOriginalPrice;
    /// <summary>
    /// -1 until the gear overload computes the promo price.
    /// </summary>
    private int _singleGearPromoPrice = -1;
    /// <summary>
    /// Promotion record from PeriodicalPromotions. It is cleared once the promo item is bought.
    /// </summary>
    private TimePromotionData _timePromotionData;
    /// <summary>
    /// Kept only while waiting for the store's product list, so the deferred handlers can register
    /// the promotion with the same duration.
    /// </summary>
    private int _promoDuration;

    public void OnDestroy()
    {
        // Drops the purchase listeners so the controller's events do not call into a destroyed
        // popup.
        UnregisterEvents();
    }

    private void UnregisterEvents()
    {
        UnregisterPurchaseEvents();
    }

    private void UnregisterPurchaseEvents()
    {
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
    }

    /// <summary>
    /// Maps a queued argument array to an overload by its length and, for four elements, by the
    /// type of the second element. The arrays match the argument lists the overloads pass to
    /// base.Show. A null array or any other length shows nothing.
    /// </summary>
    override protected void ShowDequeuedPopup(params object[] showParams)
    {
        if(showParams != null)
        {
            if(showParams.Length == 1)
            {
                Show(showParams[0] as ImageMessage);
            }
            else
            if(showParams.Length == 3)
            {
                Show(showParams[0] as ImageMessage, showParams[1] as PMProductInfo, (int)showParams[2]);
            }
            // promoPack or item
            else
            if(showParams.Length == 4)
            {
                if(showParams[1] is PMProductInfo)
                {
                    Show(showParams[0] as ImageMessage, showParams[1] as PMProductInfo, showParams[2] as PMProductInfo, (int)showParams[3]);
                }
                else
                {
                    Show(showParams[0] as ImageMessage, showParams[1] as GearItem, (int)showParams[2], (int)showParams[3]);
                }
            }
        }
    }

    /// <summary>
    /// Plain message with no purchase. Returns false when base.Show rejects it; otherwise a "link"
    /// action closes the popup.
    /// </summary>
    public virtual bool Show(ImageMessage imgMessage)
    {
        if(!base.Show(true, imgMessage))
        {
            return false;
        }

        ResetData();
        _imageMessage = imgMessage;
        _imageMessage.GameObject.transform.parent = transform;
        _imageMessage.OnAction += 
            (ImageMessage.EventArgs obj) => 
            {
                if(obj.ActionType == "link")
                {
                    Hide();
                }
            };

        DisplayPopup();

        return true;
    }

    /// <summary>
    /// dontRegister lets the base/promo overload skip a second base.Show. dontSetPeriodicalPromo
    /// stops this overload from registering a promotion that the caller registers itself.
    /// </summary>
    public virtual bool Show(ImageMessage imgMessage, PMProductInfo product, int promoDuration, bool dontRegister = false, bool dontSetPeriodicalPromo = false)
    {
        // The null check comes first, so products.Length is never read when product is null.
        var products = product != null ? product.TradableGoods.Goods.Gears : null;
        if(product == null || products.Length < 1)
        {
            return false;
        }

        // productWasBought stays true only when every gear is already owned and not consumable.
        // For example, one owned non-consumable gear plus one unowned gear still shows the offer.
        var productWasBought = true;
        for(int i = 0; i < products.Length; ++i)
        {
            if(!PersistentDataAccessors.ItemIsBought(products[i])
                || products[i].consumable)
            {
                productWasBought = false;
            }
        }
        if(productWasBought)
        {
            return false;
        }

        if(!dontRegister && !base.Show(true, imgMessage, product, promoDuration))
        {
            return false;
        }

        ResetData();

        _imageMessage = imgMessage;
        _productToBuy = product;
        _imageMessage.GameObject.transform.parent = transform;
        _imageMessage.OnAction += HandleBuyIAPAction;

        // Store prices may not be loaded yet. In that case the duration is stored, the product
        // list is requested, and the promotion is set in OnAvailableProductsReceivedForSuggestion.
        if(!dontSetPeriodicalPromo && promoDuration > 0)
        {
            if(!PMPurchaseController.AvailableProductsReceived)
            {
                _promoDuration = promoDuration;
                EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceivedForSuggestion);
                PMPurchaseController.Instance.RequestAvailableProducts();
            }
            else
            {
                PeriodicalPromotions.SetPromotion(product, promoDuration, true);
            }
        }

        DisplayPopup();

        return true;
    }

    /// <summary>
    /// Registers with base first, then uses the single-product overload to set up the message and
    /// the buy handler without a second registration or promotion. If that call fails,
    /// UnregisterThisPopupDisplayed undoes the registration made here.
    /// </summary>
    public virtual bool Show(ImageMessage imgMessage, PMProductInfo baseProduct, PMProductInfo promoProduct, int promoDuration = 0)
    {
        if(!base.Show(true, imgMessage, baseProduct, promoProduct, promoDuration))
        {
            return false;
        }

        if(!Show(imgMessage, promoProduct, 0, true, true))
        {
            UnregisterThisPopupDisplayed();
            return false;
        }

        // Assigned after the inner Show because that call runs ResetData, which would clear this
        // field.
        _baseProduct = baseProduct;

        if(promoDuration > 0)
        {
            if(!PMPurchaseController.AvailableProductsReceived)
            {
                _promoDuration = promoDuration;
                EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceivedForPromo);
                PMPurchaseController.Instance.RequestAvailableProducts();
            }
            else
            {
                // Registers promo and base together, unlike the single-product promotion.
                PeriodicalPromotions.SetPromotion(promoProduct, baseProduct, promoDuration, true);
            }
        }

        return true;
    }

    /// <summary>
    /// promoPercent is the share of the original price that is paid, not the discount. A gear
    /// priced 200 with promoPercent 75 costs 150. A value of 100 keeps the price and shows it as a
    /// single label.
    /// </summary>
    public virtual bool Show(ImageMessage imgMessage, GearItem gear, int promoPercent, int promoDuration)
    {
        if(gear == null)
        {
            return false;
        }

        if(!base.Show(true, imgMessage, gear, promoPercent))
        {
            return false;
        }

        ResetData();

        _imageMessage = imgMessage;
        if(_imageMessage.GameObject != null)
        {
            _imageMessage.GameObject.transform.parent = transform;
        }

        _singleGearOriginalPrice = gear.Price;
        if(promoPercent == 100)
        {
            _singleGearPromoPrice = _singleGearOriginalPrice;
        }
        else
        {
            // The float product is truncated. Price 199 at 75 gives 149.25, which becomes 149.
            _singleGearPromoPrice = (int)(gear.Price * (promoPercent / 100f));
        }
        _singlePromoGear = gear;

        _imageMessage.OnAction += HandleBuyInGameCurrencyAction;

        // Builds a one-gear pack to register a timed promotion. When the price is reduced, a
        // second product built from Clone() results, with Value set back to the original price, is
        // registered as the default to compare against.
        if(promoDuration > 0)
        {
            var goodsPack = new VirtualGoodsPack();
            goodsPack.Gears = new GearItem[]{ gear };
            if(gear is WeaponItem)
            {
                // Weapons use their default skin sprite as the pack icon.
                goodsPack.CustomIconPath = (gear as WeaponItem).defaultSkinSpriteName;
            }
            var price = new Price(gear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard, _singleGearPromoPrice);
            var productPromo = new TradableGoods(goodsPack, price);

            if(promoPercent != 100)
            {
                goodsPack = goodsPack.Clone();
                price = price.Clone();
                price.Value = gear.Price;

                var productDefault = new TradableGoods(goodsPack, price);
                _timePromotionData = PeriodicalPromotions.SetPromotion(productPromo, productDefault, promoDuration, true);
            }
            else
            {
                _timePromotionData = PeriodicalPromotions.SetPromotion(productPromo, promoDuration, true);
            }
        }

        DisplayPopup();
        return true;
    }

    /// <summary>
    /// Runs when the store list arrives after the single-product overload asked for it. It
    /// registers the promotion and, if the message is already showing, fills in the localized price
    /// that DisplayPopup had to leave out.
    /// </summary>
    private void OnAvailableProductsReceivedForSuggestion(List<PMProductInfo> products)
    {
        if(_productToBuy != null)
        {
            PeriodicalPromotions.SetPromotion(_productToBuy, _promoDuration, true);
            if(_imageMessage.IsShowing())
            {
                _imageMessage.SetConfirmButtonLabel(_productToBuy.TradableGoods.Price.FormattedStringValue, Currency.none);
            }
        }
    }

    /// <summary>
    /// Same as the handler above, but for the promo/base pair. Both prices go on the button in real
    /// currency.
    /// </summary>
    private void OnAvailableProductsReceivedForPromo(List<PMProductInfo> products)
    {
        if(_productToBuy != null && _baseProduct != null)
        {
            PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
            if(_imageMessage.IsShowing())
            {
                _imageMessage.SetConfirmButtonPrices(_baseProduct.TradableGoods.Price.FormattedStringValue, _productToBuy.TradableGoods.Price.FormattedStringValue, Currency.real);
            }
        }
    }

    /// <summary>
    /// Unity's overloaded == makes this check false-safe for a popup whose object has been
    /// destroyed. The three handlers attached here run only after FetchResources reports back.
    /// </summary>
    private bool DisplayPopup()
    {
        if(this == null)
        {
            return false;
        }

        gameObject.SetActive(true);

        _imageMessage.OnDidReceiveResources += 
            () =>
            {
                OnIntroFinish();

                _imageMessage.Show();

                if(_LabelWithFont != null)
                {
                    _imageMessage.SetConfirmButtonFont(_LabelWithFont.trueTypeFont);
                }

                // Store prices appear only once the product list is received. Otherwise one of the
                // OnAvailableProductsReceived handlers sets them later.
                if(_productToBuy != null)
                {
                    if(PMPurchaseController.AvailableProductsReceived)
                    {
                        if(_baseProduct == null)
                        {
                            _imageMessage.SetConfirmButtonLabel(_productToBuy.TradableGoods.Price.FormattedStringValue, Currency.none);
                        }
                        else
                        {
                            _imageMessage.SetConfirmButtonPrices(_baseProduct.TradableGoods.Price.FormattedStringValue, _productToBuy.TradableGoods.Price.FormattedStringValue, Currency.real);
                        }
                    }
                }
                else
                if(_singlePromoGear != null)
                {
                    var currencyType = _singlePromoGear.CurrencyTypeIsSoft ? Currency.soft : Currency.hard;
                    // Equal prices mean promoPercent was 100, so one price is shown instead of an
                    // old/new pair.
                    if(_singleGearPromoPrice == _singleGearOriginalPrice)
                    {
                        _imageMessage.SetConfirmButtonLabel(_singleGearPromoPrice.ToString(), currencyType);
                    }
                    else
                    {
                        _imageMessage.SetConfirmButtonPrices(_singleGearOriginalPrice.ToString(), _singleGearPromoPrice.ToString(), currencyType);
                    }
                }
                else
                {
                    // A plain message has nothing to buy, so its confirm button is hidden.
                    _imageMessage.SetConfirmButtonVisible(false);
                }
            };

        // If the resources cannot be loaded, the outro runs before Hide closes the popup.
        _imageMessage.OnDidFailToReceiveResources += 
            (string obj) =>
            {
                OnOutroFinish();
                Hide();
            };

        _imageMessage.OnDismiss += 
            (ImageMessage.EventArgs obj) =>
            {
                // Dismissing counts as a cancelled special promo and restores the gear price.
                OnSpecialPromoQuit();
                Hide();
            };

        _imageMessage.FetchResources();

        return true;
    }

    override protected void OnIntroFinish()
    {
        base.OnIntroFinish();
    }

    override protected void OnOutroFinish()
    {
        base.OnOutroFinish();
    }

    /// <summary>
    /// Listeners are registered only when a purchase actually starts. OnPurchaseSuccess,
    /// OnPurchaseFailed and Hide remove them again.
    /// </summary>
    private void HandleBuyIAPAction(ImageMessage.EventArgs imageMessageArgs)
    {
        if(_productToBuy != null)
        {
            EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
            EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

            PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName(), string.Empty);
        }
    }

    /// <summary>
    /// The gear's Price is set to the promo price first, so HasMoneyForItem, the confirmation popup
    /// and BuyItem all use the reduced amount. Every reject or failed-buy branch below writes the
    /// original price back.
    /// </summary>
    private void HandleBuyInGameCurrencyAction(ImageMessage.EventArgs imageMessageArgs)
    {
        if(_singlePromoGear != null)
        {
            _singlePromoGear.Price = _singleGearPromoPrice;
            if(UserPreferences.HasMoneyForItem(_singlePromoGear))
            {
                // Enough money: this popup closes and a confirmation popup takes over, and the
                // purchase happens only on accept.
                PopupLoader.PopupDelegate<ConfirmationPopup> showConfirmationPopup = (ConfirmationPopup popup) =>
                    {
                        Hide();
                        popup.Show(_singlePromoGear, ()=>
                            {
                                if(PersistentDataAccessors.BuyItem(_singlePromoGear))
                                {
                                    OnPromoItemBought();
                                }
                                else
                                {
                                    _singlePromoGear.Price = _singleGearOriginalPrice;
                                }
                            }, () =>
                            {
                                _singlePromoGear.Price = _singleGearOriginalPrice;
                            });
                    };

                PopupLoader.Instance.GetPopup(showConfirmationPopup);
            }
            else
            {
                // Not enough money: a PurchasePopup for the missing currency opens first. After it
                // succeeds, the same confirmation step as above follows.
                PopupLoader.PopupDelegate<PurchasePopup> showPurchasePopup = (PurchasePopup purchasePopup) =>
                    {
                        Hide();

                        EvtDelegate onRejectPurchase = () =>
                            {
                                _singlePromoGear.Price = _singleGearOriginalPrice;
                            };
                        EvtDelegate onSuccessPurchase = () =>
                            {
                                PopupLoader.PopupDelegate<ConfirmationPopup> confirmationPopupDelegate = (ConfirmationPopup confirmationPopup) =>
                                    {
                                        confirmationPopup.Show(
                                            _singlePromoGear, 
                                            () => // OnAcceptPurchase
                                            {
                                                if(PersistentDataAccessors.BuyItem(_singlePromoGear))
                                                {
                                                    OnPromoItemBought();
                                                }
                                                else
                                                {
                                                    _singlePromoGear.Price = _singleGearOriginalPrice;
                                                }
                                            }, 
                                            () => // OnRejectPurchase
                                            {
                                                _singlePromoGear.Price = _singleGearOriginalPrice;
                                            });
                                    };

                                PopupLoader.Instance.GetPopup(confirmationPopupDelegate);
                            };

                        purchasePopup.Show(_singlePromoGear.Price, _singlePromoGear.CurrencyTypeIsSoft, "SPECIAL_OFFER", onSuccessPurchase, onRejectPurchase, string.Empty);
                    };

                PopupLoader.Instance.GetPopup(showPurchasePopup);
            }
        }
    }

    /// <summary>
    /// Grants the gear and equips weapons into the "weapon" slot. It then restores the price,
    /// clears the timed promotion and reports success to analytics.
    /// </summary>
    private void OnPromoItemBought()
    {
        if(_singlePromoGear != null)
        {
            PersistentDataAccessors.AddItemFree(_singlePromoGear, 1);
            if(_singlePromoGear is WeaponItem)
            {
                PersistentDataAccessors.EquipItemToSlot("weapon", _singlePromoGear.itemKey);
            }
            _singlePromoGear.Price = _singleGearOriginalPrice;
        }

        PeriodicalPromotions.ClearPromo(_timePromotionData);

        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.success);
    }

    private void OnSpecialPromoQuit()
    {
        if(_singlePromoGear != null)
        {
            _singlePromoGear.Price = _singleGearOriginalPrice;
        }

        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.canceled);
    }

    /// <summary>
    /// Waits until the ConfirmMonit popup is loaded, then unregisters the listeners, closes the
    /// progress monit and shows the success message. A non-consumable base product is also marked
    /// as not visible in the store.
    /// </summary>
    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> confirmMonit = 
            (ConfirmMonit popup) =>
            {
                UnregisterPurchaseEvents();
                PopupLoader.Instance.HidePopup<SimpleMonit>();

                if(_baseProduct != null && !_baseProduct.consumable)
                {
                    _baseProduct.visibleInStore = false;
                }

                popup.Show(Localization.Get("PopupPurchaseSucceedHeader"), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"), false);
                Hide();
            };
        PopupLoader.Instance.GetPopup(confirmMonit);
    }

    /// <summary>
    /// The failure message from the purchase controller is shown as the popup body.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        PopupLoader.PopupDelegate<ConfirmMonit> confirmMonit = 
            (ConfirmMonit popup) =>
            {
                UnregisterPurchaseEvents();
                PopupLoader.Instance.HidePopup<SimpleMonit>();

                popup.Show(Localization.Get("PopupPurchaseSucceedFailed"), message, false);
                Hide();
            };
        PopupLoader.Instance.GetPopup(confirmMonit);
    }

    private void SetImageMessageGOActive(bool value)
    {
        if(_imageMessage.GameObject != null)
        {
            _imageMessage.GameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Clears all per-show state so a reused popup does not carry over a product or gear from the
    /// last offer. The gear overload overwrites both price fields.
    /// </summary>
    private void ResetData()
    {
        _timePromotionData = null;

        _productToBuy = null;
        _baseProduct = null;

        _singlePromoGear = null;

        _singleGearPromoPrice = -1;
        _singleGearOriginalPrice = 100;
        _promoDuration = 0;
    }

    /// <summary>
    /// The message is closed and destroyed only while it is showing. Unregistering, deactivating
    /// and the outro happen on every call.
    /// </summary>
    override public void Hide()
    {
        if((_imageMessage != null) && _imageMessage.IsShowing())
        {
            _imageMessage.Close();

            if(_imageMessage.GameObject != null)
            {
                Destroy(_imageMessage.GameObject);
            }

            _imageMessage = null;
        }

        UnregisterPurchaseEvents();
        gameObject.SetActive(false);
        OnOutroFinish();
    }

    private void ShowOperationInProgress(SimpleMonit simpleMonit)
    {
        // Hides the message's object so the in-progress monit is not shown on top of it.
        SetImageMessageGOActive(false);
        simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
    }
}
