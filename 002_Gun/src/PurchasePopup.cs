/*
 * Shows the shop popup that opens when the player lacks soft currency, hard currency or a boost,
 * and carries out the purchase chosen there. Show works out the shortfall and registers for the
 * purchase controller's events. It asks for product availability when none has arrived yet and
 * starts a 2-second timeout while it waits on an analytics engagement request. Whichever comes
 * first (the engagement answer, its error or the timeout) calls DisplayPopup, which picks
 * products, builds one button per product and fades the panel in. A button click buys with virtual
 * currency directly or goes through PMPurchaseController, whose result events close the popup.
 * Hide fades out, calls the fail callback unless a purchase succeeded, and Clean resets the
 * per-request state; PurchaseButtonSpecialPromo fills one promo button.
 */
#region

using System;
using System.Collections.Generic;
using Galnovia.IAPs;
using DeltaDNA;
using UnityEngine;

#endregion

/// <summary>
/// Promo variant of a purchase button that shows a title, soft and hard amounts, an icon, and
/// either one price label or an old/new price pair, with an optional countdown row.
/// </summary>
public class PurchaseButtonSpecialPromo : PurchaseButtonBase
{
    public UILabel productName;
    public UILabel soft;
    public UILabel hard;
    public UILabel oldPrice;
    public UILabel newPrice;
    public UILabel price;
    public UILabel timer;
    public UISprite product;


    /// <summary>
    /// Only the first gear is checked for the title: a WeaponItem there gives the localized
    /// max-power text plus its MaxWeaponPower, anything else gives the pack name. Amounts are
    /// floored, so 1499.7 soft currency shows as "1499". The label layout is reset to the
    /// single-price state, so SetTimeout or the three-argument overload must run after this call.
    /// </summary>
    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    {
        _buttonID = buttonID;

        if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem)
        {
            var text = Localization.Get("promoMaxPower") + " " + ((WeaponItem) tradableGoods.Goods.Gears[0]).MaxWeaponPower;
            productName.text = text;
            productName.text = text;
        }
        else
            productName.text = tradableGoods.Goods.PackName;
        soft.text = Mathf.FloorToInt(tradableGoods.Goods.SoftCurrency).ToString();
        hard.text = Mathf.FloorToInt(tradableGoods.Goods.HardCurrency).ToString();
        SwapSprite(product, tradableGoods.Goods.CustomIconPath, tradableGoods, true);

        // Resetting here means a button refreshed again (as OnAvailableProductsReceived does) goes
        // back to one plain price with no timer.
        timer.transform.parent.gameObject.SetActive(false);
        oldPrice.gameObject.SetActive(false);
        newPrice.gameObject.SetActive(false);
        price.gameObject.SetActive(true);
        // A formatted price equal to the literal "BUY" is shown as the localized buy text instead
        // of as a price.
        if (tradableGoods.Price.FormattedStringValue == "BUY")
            price.text = Localization.Get("buy");
        else
            price.text = tradableGoods.Price.FormattedStringValue;
    }

    /// <summary>
    /// Shows the timer's parent row, which SetTradableGoods hides, and hands the start time and
    /// duration to the base class's SetTimer.
    /// </summary>
    public override void SetTimeout(long startTime, int duration)
    {
        timer.transform.parent.gameObject.SetActive(true);
        SetTimer(startTime, duration, timer);
    }

    /// <summary>
    /// Applies the single-goods layout first, then, when the promo price is a real price and not
    /// "BUY", switches to the pair: for a promo price "$4.99" and a base price "$9.99" the new
    /// label reads $4.99 and the old one $9.99, and the plain price label is hidden.
    /// </summary>
    public override void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods)
    {
        SetTradableGoods(buttonID, promoGoods);
        bool a = promoGoods.Price.FormattedStringValue != "BUY";
        oldPrice.gameObject.SetActive(a);
        newPrice.gameObject.SetActive(a);
        price.gameObject.SetActive(!a);
        if (a)
        {
            newPrice.text = promoGoods.Price.FormattedStringValue;
            oldPrice.text = baseGoods.Price.FormattedStringValue;
        }
        else
            price.text = Localization.Get("buy");
    }

    /// <summary>
    /// Sets the sprite name and asks the AutoAtlas component to refresh. If the component exists
    /// and Refresh returns true, the atlas sprite is used; otherwise the sprite is hidden and a 2D
    /// gear preview is drawn on the same GameObject from the goods' first WeaponItem and first
    /// skin.
    /// </summary>
    private void SwapSprite(UISprite sprite, string name, TradableGoods tradableGoods, bool keepAspectRatio = true)
    {
        // The layout width is saved before MakePixelPerfect overwrites it.
        int width = sprite.width;
        sprite.spriteName = name;
        AutoAtlas component = sprite.GetComponent<AutoAtlas>();
        if (component != null && component.Refresh())
        {
            if (keepAspectRatio)
            {
                // Freeing the aspect lets MakePixelPerfect take the sprite's native proportions;
                // locking to width and restoring the old width then scales it. For example, a
                // 200-wide slot and a 100x50 sprite end at 200x100.
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                sprite.MakePixelPerfect();
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                sprite.width = width;
                sprite.enabled = true;
            }
        }
        else
        {
            sprite.enabled = false;
            WeaponSkin skin = null;


            // Stays null when no gear in the pack is a WeaponItem; skin stays null when the pack
            // has no skins.
            WeaponItem item = null;

            if (tradableGoods.Goods.Gears.Length > 0)
            {
                // Stops at the first WeaponItem, so any later weapons in the pack are not
                // previewed.
                for (int i = 0; i < tradableGoods.Goods.Gears.Length; i++)
                {
                    if (tradableGoods.Goods.Gears[i] is WeaponItem)
                    {
                        item = (WeaponItem) tradableGoods.Goods.Gears[i];
                        break;
                    }
                }
            }
            if (tradableGoods.Goods.Skins.Length > 0)
                skin = tradableGoods.Goods.Skins[0];
            Debug.Log("SPecjalPromo " + item);
            GearPreview orInstantiateGearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(sprite.gameObject);
            orInstantiateGearPreview.Display2DIcon(item, skin, GearIconMode.BigResolution | GearIconMode.Glow, 2f, 13);
        }
    }
}

/// <summary>
/// Popup with one scene instance, reached through Instance. Its per-request state lives in the
/// fields below and is reset by Clean at the end of each Hide.
/// </summary>
public class PurchasePopup : AbstractPopup
{
    private const float AVAILABLE_PRODUCTS_TIMEOUT = 10f;

    /// <summary>
    /// Set in Awake, cleared in OnDestroy, and found by name in Instance when it is still unset.
    /// </summary>
    private static PurchasePopup instance;

    /// <summary>
    /// Dispatched once the popup has been shown, after the fade-in starts.
    /// </summary>
    public static string PURCHASE_POPUP_SHOW_EVENT = "purchasePopupShowEvent";

    /// <summary>
    /// Dispatched when Hide starts closing a popup that is active in the hierarchy.
    /// </summary>
    public static string PURCHASE_POPUP_HIDE_EVENT = "purchasePopupHideEvent";

    /// <summary>
    /// Reason strings callers pass as requestReason. REASON_BUY_BOOST also keeps the item key,
    /// sorts hard-currency offers by gear count and is sent to PurchaseProduct.
    /// REASON_SPECIAL_OFFER sets the isSpecialOffer engagement flag.
    /// </summary>
    public const string REASON_POWERUP_UPGRADE = "POWERUP_UPGRADE";

    public const string REASON_NOT_ENOUGH_ENERGY = "NOT_ENOUGH_ENERGY";

    public const string REASON_BUY_BOOST = "BUY_BOOST";

    public const string REASON_BUY_CRATE = "BUY_CRATE";

    public const string REASON_BUY_GEAR = "BUY_GEAR";

    public const string REASON_GEAR_UPGRADE = "GEAR_UPGRADE";

    public const string REASON_BUY_SKIN = "BUY_SKIN";

    public const string REASON_SKIP_UPGRADE_DELAY = "SKIP_UPGRADE_DELAY";

    public const string REASON_BUY_MORE_SHOOTING_RANGE_TRIES = "BUY_MORE_SHOOTING_RANGE_TRIES";

    public const string REASON_SPECIAL_OFFER = "SPECIAL_OFFER";

    public const string REASON_CHANGE_DAILY_TASK = "CHANGE_DAILY_TASK";

    public GameObject exitButton;

    public GameObject titleNotEnoughCoins;

    public GameObject titleNotEnoughtEagles;

    public GameObject titleNoBoost;

    public GameObject survivalTip;

    public GameObject buttonPrefab;

    public GameObject content;

    [SerializeField] private UIScrollView scrollView;

    /// <summary>
    /// Set only for boost requests. When not empty it switches the title to the lacking-boost text
    /// and filters products by pack name. PickAppropriateProducts empties it after use.
    /// </summary>
    private string _curInGameItemKey = string.Empty;

    private bool _currencyIsSoft = true;

    /// <summary>
    /// Set before Hide on every success path, so Hide does not also call _onFail.
    /// </summary>
    private bool _purchaseSucceded;

    private EvtDelegate _onSuccess;

    private EvtDelegate _onFail;

    private UIPanel _panel;

    /// <summary>
    /// Shortfall shown in the title and sent to analytics; a negative difference is replaced by 1.
    /// </summary>
    private int _neededResources;

    /// <summary>
    /// Handle of the 2-second delayed DisplayPopupTimeout call, aborted once the popup shows or
    /// hides.
    /// </summary>
    private UnityHelpers.Sequence _displayPopupTimeout;

    private UnityHelpers.Sequence _availableProductsRequestTimeout;

    /// <summary>
    /// While true, new Show calls are ignored; DisplayPopup and Clean clear it.
    /// </summary>
    private bool _requestInProgress;

    /// <summary>
    /// Makes DisplayPopup run once per Show, even though the engagement answer, its error and the
    /// timeout can each call it.
    /// </summary>
    private bool _popupDisplayed;

    private bool _eventsRegistered;

    private bool _specialOfferBtnClicked;

    private PMProductInfo _specialOfferItem;

    /// <summary>
    /// Parallel to _displayedProducts: index i holds the button whose click id and product are both
    /// i.
    /// </summary>
    private List<PurchaseButtonBase> _purchaseButtonComponents;

    private List<PMProductInfo> _displayedProducts;

    private string _requestReason = string.Empty;

    /// <summary>
    /// Registers the instance and starts the popup inactive. It enables every child except the four
    /// title and tip objects, which DisplayPopup turns on to suit each request. The UIPanel is
    /// cached for the fades.
    /// </summary>
    private void Awake()
    {
        instance = this;
        base.gameObject.SetActive(false);
        foreach (UnityEngine.Transform transform in base.gameObject.transform)
        {
            if (transform.gameObject != titleNotEnoughCoins && transform.gameObject != titleNotEnoughtEagles &&
                transform.gameObject != survivalTip && transform.gameObject != titleNoBoost)
            {
                transform.gameObject.SetActive(true);
            }
        }
        _panel = base.GetComponent<UIPanel>();
    }

    public void OnDestroy()
    {
        UnregisterEvents();
        instance = null;
    }

    /// <summary>
    /// Each opening starts the product list scrolled back to its start.
    /// </summary>
    protected void OnEnable()
    {
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Falls back to a scene object named "Popup - InsufficientBalance" and caches its
    /// PurchasePopup; logs an error and returns null when that object is absent.
    /// </summary>
    public static PurchasePopup Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            GameObject gameObject = GameObject.Find("Popup - InsufficientBalance");
            if (gameObject != null)
            {
                instance = gameObject.GetComponent<PurchasePopup>();
                return instance;
            }
            DDebug.LogError("No insufficient balance popup on the scene!", LogTags.inAppPurchases);
            return null;
        }
    }

    /// <summary>
    /// Unregisters events first, so late store callbacks cannot reach a closed popup. It then
    /// disables the buttons, closes the helper panels, stops the timeout, hides the titles and
    /// unlocks the camera. _onFail runs before Clean because Clean nulls the callbacks.
    /// </summary>
    public override void Hide()
    {
        UnregisterEvents();
        DisablePurchaseButtons();
        HideSimplePanel();
        KillDisplayPopupTimeout();
        titleNoBoost.SetActive(false);
        titleNotEnoughCoins.SetActive(false);
        titleNotEnoughtEagles.SetActive(false);
        survivalTip.SetActive(false);
        // Undoes the camera lock that Show takes only when the camera was unlocked.
        if (UnityHelpers.MonoSingleton<PlayerManager>.exists &&
            UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.locked != 0)
        {
            UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.UnlockUserControlls();
        }
        // With a panel it fades to 0 over 0.25 s and deactivates in the sequence's last step;
        // without one it deactivates at once. OnOutroFinish follows either way.
        if (base.gameObject.activeInHierarchy)
        {
            if (_panel)
            {
                _panel.alpha = 1f;
                UnityHelpers.Sequence sequence = new UnityHelpers.Sequence(new UnityHelpers.FiniteTimeAction[]
                {
                    new UnityHelpers.FadeUIPanelTo(0f, 0.25f),
                    new UnityHelpers.Call(new UnityHelpers.Call.Delegate(() =>
                    {
                        base.gameObject.SetActive(false);
                        OnOutroFinish();
                    }))
                });
                sequence.Start(base.gameObject);
            }
            else
            {
                base.gameObject.SetActive(false);
                OnOutroFinish();
            }
            Evt.Dispatch(PURCHASE_POPUP_HIDE_EVENT);
        }
        // Closing without a purchase (exit button, not enough currency, failed trade) counts as
        // failure for the caller.
        if (_onFail != null && !_purchaseSucceded)
        {
            _onFail();
        }
        Clean();
    }

    /// <summary>
    /// Takes the price and currency type from the gear item; there is no fail callback and no item
    /// key.
    /// </summary>
    public void Show(GearItem item, string requestReason, EvtDelegate onSuccess)
    {
        int price = item.Price;
        bool currencyTypeIsSoft = item.CurrencyTypeIsSoft;
        Show(price, currencyTypeIsSoft, requestReason, onSuccess, null, string.Empty);
    }

    /// <summary>
    /// Same as the gear overload, with the price and currency type read from the upgrade.
    /// </summary>
    public void Show(GearItemUpgrade upgrade, string requestReason, EvtDelegate onSuccess)
    {
        int price = upgrade.Price;
        bool currencyTypeIsSoft = upgrade.currencyTypeIsSoft;
        Show(price, currencyTypeIsSoft, requestReason, onSuccess, null, string.Empty);
    }

    /// <summary>
    /// Entry point for a shortfall. It ignores calls while a request is pending and stops when
    /// base.Show returns false. The five values passed to base.Show are the ones ShowDequeuedPopup
    /// unpacks, so the item key is not among them.
    /// </summary>
    public void Show(int price, bool currencyIsSoft, string requestReason, EvtDelegate onSuccess,
        EvtDelegate onFail = null, string itemKey = "")
    {
        if (_requestInProgress)
        {
            return;
        }
        if (!base.Show(false, new object[]
        {
            price,
            currencyIsSoft,
            requestReason,
            onSuccess,
            onFail
        }))
        {
            return;
        }
        if (requestReason == REASON_BUY_BOOST)
        {
            _curInGameItemKey = itemKey;
        }
        _requestInProgress = true;
        _popupDisplayed = false;
        _purchaseSucceded = false;
        // Price minus the balance of the chosen currency: a price of 500 with 320 soft currency
        // gives 180. A balance of 600 gives -100, which becomes 1; an exact balance leaves 0.
        _neededResources = price -
                           (!currencyIsSoft
                               ? ((int) UserPreferences.HardCurrency)
                               : ((int) UserPreferences.SoftCurrency));
        if (_neededResources < 0)
        {
            _neededResources = 1;
        }
        _currencyIsSoft = currencyIsSoft;
        _requestReason = requestReason;
        _onSuccess = onSuccess;
        _onFail = onFail;
        // Reports the shortfall, its currency type and the reason to analytics before anything is
        // shown.
        Evt<bool, int, string>.Dispatch("GameAnalytics.ShortOnCurrency", currencyIsSoft, _neededResources,
            requestReason);
        // Registration must come before RequestAvailableProducts so that the
        // AVAILABLE_PRODUCTS_RECEIVED answer reaches OnAvailableProductsReceived.
        RegisterEvents();
        ShowOperationInProgressNotification();
        if (!PMPurchaseController.AvailableProductsReceived)
        {
            PMPurchaseController.Instance.RequestAvailableProducts();
        }
        else
        {
            HideSimplePanel();
        }
        // Any earlier timer is aborted before a new 2-second one starts, so only one timeout can
        // fire per request.
        KillDisplayPopupTimeout();
        _displayPopupTimeout = UnityHelpers.Delayed.Call(2f,
            new UnityHelpers.Call.Delegate(DisplayPopupTimeout), null);
        Engagement engagement = new Engagement("shortOnCurrencyDP")
            .AddParam("currencyRequestReason", _requestReason)
            .AddParam("isSpecialOffer", _requestReason == REASON_SPECIAL_OFFER)
            .AddParam("virtualCurrencyName", UnityHelpers.MonoSingleton<GameAnalytics>.instance.GetCurrencyName(_currencyIsSoft))
            .AddParam("virtualCurrencyType", UnityHelpers.MonoSingleton<GameAnalytics>.instance.GetCurrencyType(_currencyIsSoft))
            .AddParam("virtualCurrencyAmount", _neededResources);
        // The lock is taken only when the camera is not already locked, and Hide releases it on
        // the same condition.
        if (UnityHelpers.MonoSingleton<PlayerManager>.exists &&
            UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.locked == 0)
        {
            UnityHelpers.MonoSingleton<PlayerManager>.instance.cameraController.LockUserControlls();
        }
        // On success the engagement parameters go to DisplayPopup; on error the timer is aborted
        // and the timeout path runs at once, so the popup still opens.
        UnityHelpers.MonoSingleton<GameAnalytics>.instance.RequestEngagement(engagement,
            new Action<DeltaEngageParams, Engagement>(DisplayPopup), delegate(Exception e)
            {
                KillDisplayPopupTimeout();
                DisplayPopupTimeout();
            });
    }

    /// <summary>
    /// Shows the popup without engagement parameters, so the promotion percentage stays at its
    /// default of 100.
    /// </summary>
    private void DisplayPopupTimeout()
    {
        Evt.Dispatch("GameAnalytics.CurrencyPromoTerminated");
        DisplayPopup(null, null);
    }

    private void KillDisplayPopupTimeout()
    {
        if (_displayPopupTimeout != null)
        {
            _displayPopupTimeout.Abort();
            _displayPopupTimeout = null;
        }
    }

    /// <summary>
    /// Builds and shows the popup once per request. Clearing _requestInProgress here lets a later
    /// Show run even before Hide.
    /// </summary>
    private void DisplayPopup(DeltaEngageParams engageParams, Engagement engagement)
    {
        if (_popupDisplayed)
        {
            return;
        }
        _popupDisplayed = true;
        _requestInProgress = false;
        KillDisplayPopupTimeout();
        HideSimplePanel();
        foreach (UnityEngine.Transform transform in base.gameObject.transform)
        {
            if ((bool) transform.gameObject != (bool) titleNotEnoughCoins &&
                (bool) transform.gameObject != (bool) titleNotEnoughtEagles &&
                (bool) transform.gameObject != (bool) survivalTip && (bool) transform.gameObject != (bool) titleNoBoost)
            {
                transform.gameObject.SetActive(true);
            }
        }
        base.gameObject.SetActive(true);
        // Without an item key the title shows the shortfall, e.g. a shortfall of 180 soft currency
        // gives notEnoughResource + "180" + shortOfCoins. With key "shield" the lacking-boost text
        // uses the localization key "lackingshields", since Insert at Length appends the "s".
        if (string.IsNullOrEmpty(_curInGameItemKey))
        {
            // Soft shortfalls show the coins title and survival tip; hard ones show the eagles
            // title. Both texts are written whichever title is visible.
            titleNotEnoughCoins.SetActive(_currencyIsSoft);
            titleNotEnoughCoins.GetComponent<UIText>().text = Localization.Get("notEnoughResource") + _neededResources +
                                                              Localization.Get("shortOfCoins");
            if ((bool) survivalTip)
            {
                survivalTip.SetActive(_currencyIsSoft);
            }

            titleNotEnoughtEagles.SetActive(!_currencyIsSoft);
            titleNotEnoughtEagles.GetComponent<UIText>().text =
                Localization.Get("notEnoughResource") + _neededResources + Localization.Get("shortOfEagles");
        }
        else
        {
            titleNoBoost.SetActive(true);
            titleNoBoost.GetComponent<UIText>().text = Localization.Get("lacking" + _curInGameItemKey.Insert(_curInGameItemKey.Length, "s"));
        }
        // The exit button is given Hide as its handler on each display.
        UnityHelpers.GameObjectExtensions.SafeComponent<UIButtonDelegate>(this.exitButton).onClickHandler = (UIButtonDelegate.UIDelegate) (() => this.Hide());
        // The percentage changes from 100 only for an active, uncached campaign whose action is
        // "CURRENCY_PROMO" and whose percentage is not negative.
        int promotionPct = 100;
        if (engageParams != null && engageParams.IsCampaignActive && engageParams.engageAction == "CURRENCY_PROMO" &&
            !engageParams.areCached && engageParams.promoPercentage >= 0)
        {
            promotionPct = engageParams.promoPercentage;
        }
        // Copied into a new list so filtering and sorting leave the controller's collection
        // untouched.
        var products = new List<PMProductInfo>(PMPurchaseController.Instance.GetAllDefinedProducts());
        DisplayProducts(PickAppropriateProducts(products), promotionPct);
        // A missing panel is fetched again and logged, and then the fade-in is skipped; otherwise
        // alpha goes from 0 to 1 over 0.25 s.
        if (_panel == null)
        {
            _panel = base.GetComponent<UIPanel>();
            DDebug.LogWarning("Panel on purchase popup was null, weird", LogTags.inAppPurchases);
        }
        else
        {
            _panel.alpha = 0f;
            new UnityHelpers.FadeUIPanelTo(1f, 0.25f).Start(base.gameObject);
        }
        Evt.Dispatch(PURCHASE_POPUP_SHOW_EVENT);
        OnIntroFinish();
    }

    /// <summary>
    /// Without a boost key it keeps popup-visible products with no gears and not on the All tab.
    /// These must also hold none of the other currency (no hard currency when soft is short, and
    /// the reverse). With a key it keeps products whose pack name contains the key in upper case.
    /// Either branch keeps a product only if it is available or availability has not arrived yet.
    /// </summary>
    private List<PMProductInfo> PickAppropriateProducts(List<PMProductInfo> allProducts)
    {
        var list = new List<PMProductInfo>();
        foreach (PMProductInfo current in allProducts)
        {
            if (_curInGameItemKey == string.Empty)
            {
                if (current.VisibleInPromotionPopup && current.TradableGoods.Goods.Gears.Length == 0 &&
                    current.tabType != PMPurchaseController.TabType.All &&
                    ((current.TradableGoods.Goods.HardCurrency <= 0f && _currencyIsSoft) ||
                     (current.TradableGoods.Goods.SoftCurrency <= 0f && !_currencyIsSoft)) &&
                    (current.available || !PMPurchaseController.AvailableProductsReceived))
                {
                    list.Add(current);
                }
            }
            else if (current.VisibleInPromotionPopup &&
                     current.TradableGoods.Goods.PackName.Contains(_curInGameItemKey.ToUpper()) &&
                     current.tabType != PMPurchaseController.TabType.All &&
                     (current.available || !PMPurchaseController.AvailableProductsReceived))
            {
                list.Add(current);
            }
        }
        // Clearing the key here means the next non-boost Show filters by currency again.
        _curInGameItemKey = string.Empty;
        bool flag = false;
        // When nothing matches, all products are sorted and only the last one is kept, i.e. the
        // one with the largest sort value.
        if (list.Count == 0)
        {
            list.AddRange(allProducts);
            flag = true;
        }
        // Ascending order: soft packs of 1000, 5000 and 2500 coins become 1000, 2500, 5000. Hard
        // requests for boosts sort by gear count, other hard requests by hard currency amount.
        if (_currencyIsSoft)
        {
            list.Sort((PMProductInfo a, PMProductInfo b) => (a.TradableGoods.Goods.SoftCurrency >= b.TradableGoods.Goods.SoftCurrency) ? 1 : -1);
        }
        else if (_requestReason == REASON_BUY_BOOST)
        {
            list.Sort((PMProductInfo a, PMProductInfo b) => (a.TradableGoods.Goods.Gears.Length >= b.TradableGoods.Goods.Gears.Length) ? 1 : -1);
        }
        else
        {
            list.Sort((PMProductInfo a, PMProductInfo b) => (a.TradableGoods.Goods.HardCurrency >= b.TradableGoods.Goods.HardCurrency) ? 1 : -1);
        }
        if (flag)
        {
            list = new List<PMProductInfo>
            {
                list[list.Count - 1]
            };
        }

        // When the piggy bank is visible, the first All-tab product is placed in front of the
        // chosen list.
        if (UserPreferences.PiggyBankVisible)
        {
            var list2 = new List<PMProductInfo>();
            list2.Add(allProducts.Find((PMProductInfo x) => x.tabType == PMPurchaseController.TabType.All));
            list2.AddRange(list);
            return list2;
        }
        return list;
    }

    /// <summary>
    /// Clears the grid and creates one button per product, in list order with its index as the id.
    /// It returns early on a missing prefab instance or component, which leaves the buttons built
    /// so far. The promotionPct argument is not read here.
    /// </summary>
    private void DisplayProducts(List<PMProductInfo> products, int promotionPct)
    {
        UIGridVariableSize component = content.GetComponent<UIGridVariableSize>();
        component.sorting = UIGrid.Sorting.None;
        foreach (UnityEngine.Transform transform in content.transform)
        {
            UnityEngine.Object.Destroy(transform.gameObject);
        }
        // The product list and button list are kept at matching indices for click handling and
        // availability updates.
        _displayedProducts = products;
        _purchaseButtonComponents = new List<PurchaseButtonBase>();
        for (int i2 = 0; i2 < products.Count; i2++)
        {
            PMProductInfo pmProductInfo = products[i2];
            GameObject gameObject = NGUITools.AddChild(content.gameObject, pmProductInfo.buttonPrefab);
            if (gameObject == null)
            {
                DDebug.LogError("Can't instationate products list button.", LogTags.inAppPurchases);
                return;
            }
            var component2 = gameObject.GetComponent<PurchaseButtonBase>();
            if (component2 == null)
            {
                DDebug.LogError("Invalid products list button prefab - missing PurchaseButton component.",
                    LogTags.inAppPurchases);
                return;
            }
            _purchaseButtonComponents.Add(component2);
            component2.SetTradableGoods(i2, pmProductInfo.TradableGoods);
            component2.AddClickHandler(new Action<int>(OnCurrButtonClick));
            // Coin-tab products get an orange tint on their button.
            if (pmProductInfo.tabType == PMPurchaseController.TabType.Coins)
            {
                component2.SetBackgroundTint(255, 64, 0);
            }
        }
        // Object.Destroy removes the old children only at the end of the frame, so repositionNow
        // asks the grid to lay out again on a later update as well.
        component.Reposition();
        component.repositionNow = true;
    }

    /// <summary>
    /// The flag keeps repeated Show calls from registering the handlers twice.
    /// </summary>
    private void RegisterEvents()
    {
        if (_eventsRegistered)
        {
            return;
        }
        Evt<List<PMProductInfo>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",
            new EvtDelegate<List<PMProductInfo>>(OnAvailableProductsReceived));
        Evt<string>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED",
            new EvtDelegate<string>(OnAvailableProductsFailed));
        Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS",
            new EvtDelegate<PMProductInfo, IAPTransactionData>(OnPurchaseSuccess));
        Evt<string, string, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_FAILED",
            new EvtDelegate<string, string, IAPTransactionData>(OnPurchaseFailed));
        _eventsRegistered = true;
    }

    /// <summary>
    /// Runs without checking the flag. The new delegates bind the same instance methods and compare
    /// equal to the registered ones, so they remove them.
    /// </summary>
    private void UnregisterEvents()
    {
        Evt<List<PMProductInfo>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",
            new EvtDelegate<List<PMProductInfo>>(OnAvailableProductsReceived));
        Evt<string>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED",
            new EvtDelegate<string>(OnAvailableProductsFailed));
        Evt<PMProductInfo, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_SUCCESS",
            new EvtDelegate<PMProductInfo, IAPTransactionData>(OnPurchaseSuccess));
        Evt<string, string, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_FAILED",
            new EvtDelegate<string, string, IAPTransactionData>(OnPurchaseFailed));
        _eventsRegistered = false;
    }

    /// <summary>
    /// Called from Hide so buttons cannot be clicked during the fade-out.
    /// </summary>
    private void DisablePurchaseButtons()
    {
        if (_purchaseButtonComponents != null)
        {
            foreach (PurchaseButtonBase current in _purchaseButtonComponents)
            {
                current.Enabled = false;
            }
        }
    }

    private void ShowOperationInProgressNotification()
    {
    }

    private void HideSimplePanel()
    {
        PopupLoader.Instance.HidePopup<SimpleMonit>(null);
    }

    /// <summary>
    /// The ConfirmMonit popup is obtained through a callback; the message is shown and the simple
    /// panel hidden only once it is delivered.
    /// </summary>
    private void DisplayConfirmPanel(string title, string message)
    {
        PopupLoader.Instance.GetPopup<ConfirmMonit>(delegate(ConfirmMonit confirmMonit)
        {
            confirmMonit.Show(title, message, false);
            HideSimplePanel();
        }, null);
    }

    private void HideConfirmPanel()
    {
        PopupLoader.Instance.HidePopup<ConfirmMonit>(null);
    }

    /// <summary>
    /// Refreshes the shown buttons once availability arrives. A product not yet available is marked
    /// available when its productID appears in the received list, and is filled from a StoreItemVO
    /// built from its own Price fields. Every button is then refilled, which also resets promo
    /// layouts to a single price.
    /// </summary>
    private void OnAvailableProductsReceived(List<PMProductInfo> availableProducts)
    {
        if (_purchaseButtonComponents != null)
        {
            for (int i = 0; i < _purchaseButtonComponents.Count; i++)
            {
                PurchaseButtonBase purchaseButtonBase = _purchaseButtonComponents[i];

                var pMProductInfo = this._displayedProducts[i];
                if (!pMProductInfo.available)
                {
                    foreach (PMProductInfo current in availableProducts)
                    {
                        if (pMProductInfo.productID == current.productID)
                        {
                            Price tradableGoods = pMProductInfo.TradableGoods.Price;
                            StoreItemVO storeItemVO = new StoreItemVO();
                            storeItemVO.price = tradableGoods.StringValue;
                            storeItemVO.currencySymbol = tradableGoods.CurrencySymbol;
                            storeItemVO.formattedPrice = tradableGoods.FormattedStringValue;
                            storeItemVO.currencyCode = tradableGoods.CurrencyCode;
                            pMProductInfo.FillWithProduct(storeItemVO);
                            pMProductInfo.available = true;
                            break;
                        }
                    }
                }
                purchaseButtonBase.SetTradableGoods(i, pMProductInfo.TradableGoods);
            }
        }
    }

    /// <summary>
    /// Only the helper panel is closed; the popup and any buttons stay as they are.
    /// </summary>
    private void OnAvailableProductsFailed(string message)
    {
        HideSimplePanel();
    }

    /// <summary>
    /// The id is the index given in DisplayProducts. Virtual-currency products are bought in place
    /// when the balance covers the price (a hard price of 50 with 40 hard currency does not), and
    /// close the popup either way. Other products are handed to PMPurchaseController, whose result
    /// arrives through the registered events.
    /// </summary>
    private void OnCurrButtonClick(int id)
    {
        PMProductInfo pMProductInfo = _displayedProducts[id];
        if (pMProductInfo.IsVirtualCurrencyProduct)
        {
            Price tradableGoods = pMProductInfo.TradableGoods.Price;
            VirtualGoodsPack goods = pMProductInfo.TradableGoods.Goods;
            bool flag = false;
            string key = string.Empty;
            // The analytics key is set only when the pack holds nothing but virtual currencies;
            // otherwise it stays empty.
            if (goods.ContainsOnlyVirtualCurrencies())
            {
                key = "VIRTUAL_CURRENCY_BOUGHT";
            }
            if (tradableGoods.CurrencyType == Currency.hard && UserPreferences.HardCurrency >= tradableGoods.Value)
            {
                flag = true;
            }
            else if (tradableGoods.CurrencyType == Currency.soft && UserPreferences.SoftCurrency >= tradableGoods.Value)
            {
                flag = true;
            }
            if (flag)
            {
                TradeSupport.BuyGoodsForVirtualCurrencyWithWarnings(pMProductInfo.TradableGoods, key, delegate
                {
                    if (_onSuccess != null)
                    {
                        _onSuccess();
                    }
                    _purchaseSucceded = true;
                    Hide();
                }, null, delegate
                {
                    DisplayConfirmPanel("Problem occured", "You can't buy this item");
                    if (_onFail != null)
                    {
                        _onFail();
                    }
                    Hide();
                });
                return;
            }
            DisplayConfirmPanel("SORRY", "YOU NEED TO VISIT STORE");
            if (_onFail != null)
            {
                _onFail();
            }
            Hide();
        }
        else
        {
            // Marks the click so the purchase result handlers report a promo result to analytics.
            if (_specialOfferItem != null && pMProductInfo == _specialOfferItem)
            {
                _specialOfferBtnClicked = true;
            }
            ShowOperationInProgressNotification();
            PMPurchaseController.Instance.PurchaseProduct(pMProductInfo, AppData.GetGameViewName(), _requestReason);
        }
    }

    /// <summary>
    /// The caller's callback runs before the flag is set and Hide closes the popup.
    /// </summary>
    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        DDebug.Log("Purchase success: '" + productInfo.productID + "'", LogTags.inAppPurchases);
        if (_specialOfferBtnClicked)
        {
            Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.success);
            _specialOfferBtnClicked = false;
        }
        if (_onSuccess != null)
        {
            _onSuccess();
        }
        _purchaseSucceded = true;
        Hide();
    }

    /// <summary>
    /// Shows the store's message but leaves the popup open for another attempt. For a marked promo
    /// click, the exact cancel message counts as canceled and any other message as failed.
    /// </summary>
    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        DisplayConfirmPanel("Problem occured", message);
        if (_specialOfferBtnClicked)
        {
            if (message == "Purchase has been canceled by the user.")
            {
                Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.canceled);
            }
            else
            {
                Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.CurrencyPromoResult", GameAnalytics.ActionResult.failed);
            }
            _specialOfferBtnClicked = false;
        }
    }

    /// <summary>
    /// Accepts only the five values in the order Show stored them; anything else is ignored. The
    /// item key is not among them, so it stays empty.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 5)
        {
            Show((int)showParams[0], (bool)showParams[1], (string)showParams[2], (EvtDelegate)showParams[3], (EvtDelegate)showParams[4]);
        }
    }

    /// <summary>
    /// Resets the request state after every Hide. _popupDisplayed is left as is, and the next Show
    /// resets it.
    /// </summary>
    private void Clean()
    {
        _onSuccess = null;
        _onFail = null;
        _neededResources = 0;
        _currencyIsSoft = true;
        _requestReason = string.Empty;
        _requestInProgress = false;
        _specialOfferItem = null;
        _specialOfferBtnClicked = false;
    }
}
