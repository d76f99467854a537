/*
 * Shows a time-limited promotional pack by comparing a promo product with its base product, and
 * closes it on reject, timer expiry or purchase. Show checks its arguments and returns false
 * without showing if the gear list is empty, the goods differ, or every gear is already bought and
 * non-consumable. It then opens the popup, stores both products, starts a countdown through
 * PeriodicalPromotions, and fills the labels from the first gear. Prices are shown at once if both
 * products are available; otherwise it waits for the store's available-products event. Hide runs
 * the teardown either directly or after the clip plays, clears the preview and drops purchase
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityHelpers;

using UnityEngine;

using Galnovia.AnimEngine;
using static GameAnalytics;

/// <summary>
/// Promotion popup.
/// Presents the current purchase promotion to the user
/// </summary>
public partial class PromotionPopup : AbstractSingletonPopup<PromotionPopup>
{
    /// <summary>
    /// Inserted into label text as "[" + hex + "]" so the amounts that follow it take this color,
    /// with a white tag switching back afterwards.
    /// </summary>
    private static readonly Color HIGHLIGHT_COLOR = new Color32(243, 210, 32, 255);

    public GameObject confirmButtonGO;
    public GameObject rejectButtonGO;
    public GameObject softCurrencyGO;
    public GameObject hardCurrencyGO;
    public UIText     confirmButtonText;
    public UIText     goldLabel;
    public UIText     eaglesLabel;
    public UIText     weaponLabel1;
    public UIText     weaponLabel2;
    public UIText     headerText;
    public UIText     previousPriceText;
    public UIText     currentPriceText;
    public UIText     promoNameText;
    public UIText     timerText;
    public UITexture  itemImage;
    public PromoTimer promoTimer;
    public AnimationClip animationClip;

    private int    _promoPrice;
    /// <summary>
    /// The promo product bought on confirm; its price is compared with that of _baseProduct.
    /// </summary>
    private PMProductInfo _productToBuy;
    private PMProductInfo _baseProduct;
    /// <summary>
    /// Kept so OnAvailableProductsReceived can restart the promotion with the same duration Show
    /// received.
    /// </summary>
    private int    _promoDuration;

    /// <summary>
    /// Assigned only when DisplayGear gets a non-empty icon path; Hide clears it only if set.
    /// </summary>
    private GearPreview _gearPreview = null;

    #region Public methods ==============================
    
    public override void Init()
    {
        base.Init();

        // Only the reject button is wired here; the confirm handler is set on each Show by
        // SetPackConfirmButtonActions.
        rejectButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = OnPromoPromoQuit;
    }

    public void OnDestroy()
    {
        // Removes both the purchase and available-products listeners so no event reaches a
        // destroyed popup.
        UnregisterEvents();
    }

    private void OnPromoPromoQuit()
    {
        Hide();
        // Dispatched right after Hide starts, so the cancel result is reported even while an outro
        // clip is still playing.
        Evt<ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", ActionResult.canceled);
    }
    
    
    /// <summary>
    /// Returns true only when the popup was shown.
    /// </summary>
    public virtual bool Show(PMProductInfo baseProduct, PMProductInfo promoProduct, int duration)
    {
        Debug.Log("+++ PromotionPopup.Show");

        if (duration <= 0)
        {
            return false;
        }

        if (baseProduct == null || promoProduct == null)
        {
            return false;
        }

        var tradableGears = promoProduct.TradableGoods.Goods.Gears;
        if ((tradableGears.Length < 1) || (baseProduct.TradableGoods.Goods.Gears.Length < 1))
        {
            return false;
        }

        if (!promoProduct.TradableGoods.Goods.AreGoodsTheSame(baseProduct.TradableGoods.Goods))
            return false;

        // check if all non-consumable items are already bought
        var bAllBought = true;
        // One gear that is unbought or consumable keeps the promo showable; for example, two
        // weapons with one bought and one not leave bAllBought false.
        for (int i = 0; i < tradableGears.Length; ++i )
        {
            if ( !PersistentDataAccessors.ItemIsBought(tradableGears[i]) || tradableGears[i].consumable )
                bAllBought = false;
        }
        if (bAllBought)
            return false;

        // A false result here ends Show before any popup state or label is touched.
        if (!base.Show(true, baseProduct, promoProduct, duration))
        {
            return false;
        }

        if (!DisplayPopup())
        {
            // OnOutroFinish runs before returning false, so the base close path still executes
            // even though nothing became visible.
            OnOutroFinish();
            return false;
        }

        _promoDuration = duration;
        
        _productToBuy = promoProduct;
        _baseProduct = baseProduct;

        // May return null; then no timer starts and the icon path comes from GetPromoIconPath
        // instead.
        var promoData = PeriodicalPromotions.SetPromotion(promoProduct, baseProduct, duration);
        if (promoData != null && promoTimer != null)
        {
            // When the countdown ends the stored promotion is cleared and the popup hides itself.
            promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, timerText.mainLabel, PromoTimer.DisplayMode.labeled, 
                () =>
                {
                    PeriodicalPromotions.ClearPromo(promoData);
                    Hide();
                });           
        }

        string goldValue;
        string diamondsValue;

        // The coin and eagle rows depend only on soft currency; with SoftCurrency 500 and
        // HardCurrency 0 both rows show, reading "+500" and "+0".
        if (_productToBuy.TradableGoods.Goods.SoftCurrency > 0)
        {
            softCurrencyGO.SetActive(true);
            hardCurrencyGO.SetActive(true);
            goldValue = "[" + HIGHLIGHT_COLOR.ToHexString() + "]+" + _productToBuy.TradableGoods.Goods.SoftCurrency +
                        "[" + Color.white.ToHexString() + "] " + Localization.Get("coins");
            diamondsValue = "[" + HIGHLIGHT_COLOR.ToHexString() + "]+" + _productToBuy.TradableGoods.Goods.HardCurrency +
                            "[" + Color.white.ToHexString() + "] " + Localization.Get("eagles");
            goldLabel.text  = "+" + _productToBuy.TradableGoods.Goods.SoftCurrency.ToString();
            eaglesLabel.text = "+" + _productToBuy.TradableGoods.Goods.HardCurrency.ToString();
        }
        else
        {
            softCurrencyGO.SetActive(false);
            hardCurrencyGO.SetActive(false);
            // With both strings empty, weaponLabel2 ends up holding only the white tag and a
            // single space.
            goldValue = diamondsValue = string.Empty;
        }

        int index = 0;
        // Only the first gear names the pack and supplies the preview icon; any other gears are
        // not listed.
        GearItem gear = tradableGears[index];

        // Weapons get the localized max-power suffix with the number highlighted; other gear shows
        // just its name.
        SetLabel( weaponLabel1, gear.LocalizedName + ((gear as WeaponItem != null) ? (" " + Localization.Get("promoMaxPower") + " [" + HIGHLIGHT_COLOR.ToHexString() + "]" + (gear as WeaponItem).MaxWeaponPower) : string.Empty));

        SetLabel(weaponLabel2, goldValue + " " + diamondsValue);

        SetLabel(promoNameText, gear.LocalizedName + " GOLDEN PACK");

        // If either product is not yet available, placeholder texts stay until
        // OnAvailableProductsReceived fills in the prices.
        if (promoProduct.available && baseProduct.available)
        {
            DisplayServerDependentData();
        }
        else
        {
            headerText.text = Localization.Get("promoSpecialActionPack");
            previousPriceText.text = string.Empty;
            currentPriceText.text = string.Empty;
            confirmButtonText.text = Localization.Get("buy");

            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            PMPurchaseController.Instance.RequestAvailableProducts();
        }

        if (promoData != null)
        {
            DisplayGear(promoData.promoTradableGoods.Goods.CustomIconPath, gear, PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods));
        }
        else
        {
            DisplayGear(PeriodicalPromotions.GetPromoIconPath(promoProduct), gear, 
                PeriodicalPromotions.GetSkinForPromotion(promoProduct.TradableGoods.Goods));
        }

        SetPackConfirmButtonActions();
        return true;
    }
    
    #endregion
    #region Private methods

    /// <summary>
    /// Starts at a quarter of the scale and grows 4% per fixed step until the magnitude reaches the
    /// original, then snaps to it exactly; since 1.04^36 is about 4.10 and 1.04^35 about 3.95, that
    /// takes 36 steps.
    /// </summary>
    private IEnumerator AnimateGameObject(GameObject obj)
    {
        var normScale = obj.transform.localScale;
        obj.transform.localScale /= 4;

        while (obj.transform.localScale.magnitude < normScale.magnitude)
        {
            obj.transform.localScale *= 1.04f;

            yield return new WaitForFixedUpdate();
        }

        obj.transform.localScale = normScale;
    }

    private bool DisplayPopup()
    {
        Debug.Log("+++ PromotionPopup.DisplayPopup");

        // Unity's overloaded equality makes a destroyed component compare equal to null.
        if (this == null)
        {
            return false;
        }

        if (animationClip)
        {
            var clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
            // The fifth argument is true here and false in Hide, where the same clip serves as the
            // outro.
            clipAnimation.SetAnimationParams(animationClip, null, 0f, 1.1f, true, 0);
            clipAnimation.OnFinished = () => { OnIntroFinish(); };
            clipAnimation.Play();
        }

        // Visibility is set by toggling children, so the root object and its components stay
        // active and can run coroutines.
        SetThisVisible(true);

        var music = GetComponent<AudioSource>();

        if (music != null)
        {
            music.Play();
        }
                
        return true;
    }
    private void DisplayGear(string gearName, GearItem gear, WeaponSkin skin)
    {
        // Only the path's presence is tested; the icon itself is drawn from the gear and skin.
        if (!string.IsNullOrEmpty(gearName))
        {
            // gear shop item mechanic
            Debug.Log("=====!=!=====PromoPopu " + gearName);
            _gearPreview = GearPreviewMeister.instance.GetOrInstantiateGearPreview(itemImage.gameObject);
            _gearPreview.Display2DIcon(gear, skin, GearIconMode.BigResolution | GearIconMode.Glow, 2.5f);
            StartCoroutine(AnimateGameObject(itemImage.gameObject));
        }
    }
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Any other parameter count is ignored; the third entry must be a boxed int or the cast
        // throws.
        if (showParams != null && showParams.Length == 3)
        {
            Show(showParams[0] as PMProductInfo, showParams[1] as PMProductInfo, (int)showParams[2]);
        }
    }
    private void SetLabel(UIText label, string text)
    {
        SetLabel(label, text, Color.white);
    }
    private void SetLabel(UIText label, string text, Color color)
    {
        // The tag comes first, so any tags inside text, such as weaponLabel1's highlight, override
        // the color after that point.
        label.text = "[" + color.ToHexString() + "]" + text;
        StartCoroutine(AnimateGameObject(label.gameObject));
    }
    public virtual void SetThisVisible(bool value)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(value);
        }
    }

    private bool DisplayConfirmationPopup(string title, string message,
                                            Action<GameObject> onConfirm = null, Action<GameObject> onCancel = null)
    {
        // The popup is filled and shown whenever PopupLoader delivers it; this method returns true
        // regardless.
        PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(
            confirmRejectMonit =>
            {
                confirmRejectMonit.onConfirmClick = onConfirm;
                confirmRejectMonit.onCancelClick = onCancel;

                confirmRejectMonit.Show(title, message, false);
            });
        return true;
    }

    public override void Hide()
    {
        // With a clip, stopping the timer, hiding the children and OnOutroFinish wait for the clip
        // to finish; the preview and listener cleanup below run immediately in both branches.
        if (animationClip)
        {
            var clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
            clipAnimation.OnFinished = () =>
                {
                    if (promoTimer != null)
                    {
                        promoTimer.KillTimer();
                    }
                    SetThisVisible(false);                                       
                    OnOutroFinish();
                };
            clipAnimation.SetAnimationParams(animationClip, null, 0f, 1.1f, false, 0);
            clipAnimation.Play();
        }
        else
        {
            if (promoTimer != null)
            {
                promoTimer.KillTimer();
            }
            SetThisVisible(false);
            OnOutroFinish();
        }

        if( _gearPreview != null )
        _gearPreview.ClearPreview();

        // Only purchase listeners go here; the available-products listener is removed in
        // OnDestroy.
        UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();
    }
    #endregion
}
