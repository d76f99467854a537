/*
 * Drives the top-bar promotion slot: its title, discount badge, main icon and a countdown. On
 * enable it listens for promo added and cleared events. If store products are known, it shows the
 * first current promo, or the fallback otherwise. If not, it requests them and shows the promo
 * when the one-shot product event arrives. A promo stays until its timer ends or a cleared event
 * names it, and then the next current promo replaces it. The static Instance points at the live
 * component from Awake until OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopBarPromotionController : MonoBehaviour {
    [SerializeField]
    private GameObject _TodaysBestDealGroup;
    [SerializeField]
    private GameObject _PromoGroup;
    [SerializeField]
    private Text promotionName;
    [SerializeField]
    private Text promotionTimeLeft;
    [SerializeField]
    private UUIPromoTimer promoTimer;

    [SerializeField]
    private GameObject _BadgeGroup;
    [SerializeField]
    private Text _BadgeLabel;

    [SerializeField]
    private GameObject _PromoMainIcon;
    
    private TimePromotionData _currPromoData;
    private UITexture _promoIconTexture;

    private Vector3 _mainIconDefaultPos;

    public static TopBarPromotionController Instance;

	void Awake () {
        Instance = this;

        // The default icon position is captured once, before anything moves the icon.
        _promoIconTexture = _PromoMainIcon.GetComponent<UITexture>();
        _mainIconDefaultPos = _PromoMainIcon.transform.localPosition;
    }
    
    public void OnEnable() {
        EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromoCleared);
        EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);

        if(PMPurchaseController.AvailableProductsReceived) {
            List<TimePromotionData> promos = PeriodicalPromotions.GetCurrPromos();
            if(promos.Count > 0) {
                SetPromo(promos[0]);
            } else {
                SetFreeEagles();
            }
        } else {
            EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
            // The fallback is shown right away so the slot is filled while the product request is
            // pending.
            if(PMPurchaseController.Instance) PMPurchaseController.Instance.RequestAvailableProducts();
            SetFreeEagles();
        }

    }

    void OnAvailableProductsReceived(List<PMProductInfo> products) {
        // Unregisters itself first, so only the first product list received is handled.
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);

        List<TimePromotionData> promos = PeriodicalPromotions.GetCurrPromos();
            if(promos.Count > 0) {
                SetPromo(promos[0]);
            }
    }
    
    public void OnDisable() {
        promoTimer.KillTimer();
        EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromoCleared);
        EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
    }

    void OnPromoAdded(TimePromotionData promo) {
        if(promo == null) { return; }
        SetPromo(promo);
    }

    void OnPromoCleared(TimePromotionData promo) {
        // The comparison with null catches a destroyed Unity object. Only a cleared promo whose ID
        // matches the one on display is acted on.
        if(this == null || _currPromoData == null) { return; }

        if(_currPromoData.ID == promo.ID) {
            promoTimer.KillTimer();
            List<TimePromotionData> promos = PeriodicalPromotions.GetCurrPromos();
            if(promos.Count > 0) {
                SetPromo(promos[0]);
            } else {
                _currPromoData = null;
                SetFreeEagles();
            }
        }
    }

    void SetFreeEagles() {
    }

    public void OnDestroy() {
        Instance = null;
    }

    void SetPromo(TimePromotionData data) {
        // An IAP promo needs its store product. If the product exists but is unavailable, the
        // method returns and leaves the current display as it was.
        if (data.IsIAPPromo()) {
            PMProductInfo pi = PMPurchaseController.Instance.GetProductInfoForID(data.promoIAP_ID);
            if(pi != null) {

                if(pi.available) {
                    if(data.IsDiscount()) {
                        // The badge shows the base price divided by the promo product's price,
                        // times 100 and truncated. A base price twice the promo price shows
                        // "200%".
                        SetBadge(true, ((int)(data.baseTradableGoods.Price.Value / pi.TradableGoods.Price.Value * 100)).ToString() + "%");
                    } else {
                        SetBadge(false, string.Empty);
                    }
                } else {
                   return; 
                }
            

                // The icon from the promo's goods is tried first. The product's custom icon path
                // is used only when no icon can be taken from the goods.
                if(!DisplayPromoMainIcon(goods:data.promoTradableGoods.Goods)) {
                    DisplayPromoMainIcon(pi.TradableGoods.Goods.CustomIconPath);
                }
            } else {
                DDebug.LogError("Request to promote product that doesnt exist");
                // For a missing product, the fallback is shown only if no promo is on display yet,
                // so an existing promo stays.
                if(_currPromoData == null) {
                    SetFreeEagles();
                }
                return;
            }
        } else {
            if(data.IsDiscount()) {
                SetBadge(true, ((int)(data.baseTradableGoods.Price.Value / data.promoTradableGoods.Price.Value * 100)).ToString() + "%"); 
            } else {
                SetBadge(false, string.Empty);
            }
            DisplayPromoMainIcon(goods:data.promoTradableGoods.Goods);
        }

        promotionName.text = data.promoTradableGoods.GoodsName.ToUpper();
        _currPromoData = data;
        // Any running timer is stopped before a new one starts. When this one expires, the promo
        // is cleared and the fallback is shown.
        promoTimer.KillTimer();
        promoTimer.SetTimer(data.startTime, data.durationSecs, promotionTimeLeft, 
                            UUIPromoTimer.DisplayMode.digital, delegate {
            PeriodicalPromotions.ClearPromo(_currPromoData);
            SetFreeEagles();
        });
    }

    /// <summary>
    /// Returns false and hides the icon when it has neither a path nor goods, or when no icon name
    /// can be found. Given only goods, it takes the first skin and the first WeaponItem among the
    /// gears. If there are no skins, it takes the first WeaponItem and that item's first available
    /// skin. A 2D preview is drawn only when a WeaponItem was found; otherwise the preview is
    /// cleared, but the method still returns true.
    /// </summary>
    bool DisplayPromoMainIcon(string iconPath = "", VirtualGoodsPack goods = null) {
        WeaponSkin wS = null;
        WeaponItem wI = null;
        if(string.IsNullOrEmpty(iconPath) && goods == null) {
            _PromoMainIcon.SetActive(false);
            return false;
        } else {
            _PromoMainIcon.SetActive(true);
        }

        if(string.IsNullOrEmpty(iconPath)) {
            if(goods.Skins.Length > 0) {
                iconPath = goods.Skins[0].iconTextureName;
                wS = goods.Skins[0];

                if(goods.Gears.Length > 0) {
                    for(int i=0; i<goods.Gears.Length; i++) {
                        if(goods.Gears[i] is WeaponItem) {
                            wI = (WeaponItem)goods.Gears[i];
                            break;
                        }
                    }
                }
            } else if(goods.Gears.Length > 0) {
                for(int i=0; i<goods.Gears.Length; i++) {
                    if(goods.Gears[i] is WeaponItem) {
                        iconPath = ((WeaponItem)goods.Gears[i]).availableSkins[0].iconTextureName;
                        wI = (WeaponItem)goods.Gears[i];
                        wS = wI.availableSkins[0];
                        break;
                    }
                }
            }
        }

        if(string.IsNullOrEmpty(iconPath)) {
            _PromoMainIcon.SetActive(false);
            return false;
        }

        _promoIconTexture.enabled = true;
        _promoIconTexture.alpha = 1.0f;

        Debug.Log("SPECJALPOROMO " + wI);

        GearPreview gPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(_PromoMainIcon.gameObject);

        if(wI != null) {
            gPreview.Display2DIcon(wI, wS, GearIconMode.SmallResolution | GearIconMode.Glow, 1.3f, 7);
        } else {
            gPreview.ClearPreview();
        }

        // Every shown icon is put at a fixed x of -15, whatever position was stored in Awake.
        _PromoMainIcon.transform.localPosition = new Vector3(-15f, 0f, 0f);

        return true;
    }

    

    /// <summary>
    /// Shrinks the object to a quarter of its scale and grows it 4% per fixed update until it is
    /// back at full size. This takes about 36 steps, after which the exact original scale is
    /// restored.
    /// </summary>
    IEnumerator AnimateGameObject(GameObject obj) {
        Vector3 orignalScale = obj.transform.localScale;
        obj.transform.localScale /= 4;
        while(obj.transform.localScale.magnitude < orignalScale.magnitude) {
            obj.transform.localScale *= 1.04f;

            yield return new WaitForFixedUpdate();
        }
        obj.transform.localScale = orignalScale;
    }

    /// <summary>
    /// Shifts the icon right only when the content is narrower than maxWidth. With the badge
    /// visible and content over half the width, the shift is the whole leftover space; otherwise it
    /// is 60, limited to the leftover. Without the badge the icon is centred: maxWidth 200 and
    /// width 80 give a shift of 60.
    /// </summary>
    void PositionMainIcon(int maxWidth, float currWidth) {
        if(currWidth < maxWidth) {
            Vector3 newPos = _mainIconDefaultPos;
            if(_BadgeGroup.activeSelf) {
                const int DISCOUNT_LABEL_WIDTH = 60;

                if(currWidth > maxWidth * 0.5f) {
                    newPos.x += maxWidth - currWidth;
                } else {
                    newPos.x += currWidth + DISCOUNT_LABEL_WIDTH > maxWidth ? (maxWidth - currWidth) : (DISCOUNT_LABEL_WIDTH);
                }
            } else {
                newPos.x += (maxWidth - currWidth)*0.5f;
            }

            _promoIconTexture.transform.localPosition = newPos;
        }
    }

    void SetBadge(bool visible, string text = "") {
        _BadgeGroup.SetActive(visible);
        // Hiding the badge leaves its old label text in place.
        if(visible) {
            _BadgeLabel.text = text;
        }
    }

    void ShowPacks() {
        UIMap.Show("packs");
    }

    void ShowPromoGoods() {
        ShowPacks();
    }

    void OnFailToReward() {
        // Shows a confirm popup whose header and message are localized keys about a video ad that
        // gave no reward.
        PopupLoader.PopupDelegate<ConfirmMonit> popupDelegate = new PopupLoader.PopupDelegate<ConfirmMonit>(delegate (ConfirmMonit confirmMonit) {
            confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoReward"), true);
        });
        PopupLoader.Instance.GetPopup(popupDelegate);
    }
}
