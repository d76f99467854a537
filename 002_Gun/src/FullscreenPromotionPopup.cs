/*
 * A full-screen, single-instance popup that offers a discounted promo product in place of a base
 * product and runs the purchase through the purchase controller. Show first checks eligibility,
 * then fills the price and currency labels and starts a countdown whose end clears the promotion
 * and hides the popup. It also requests the store product list so the promotion can be stored
 * again, and loads a weapon mesh and texture from an asset bundle. A buy press registers one-off
 * success and failure handlers, makes the popup invisible while the store works, and then either
 * hides it for good or restores it. A separate rewarded-video callback counts watched videos
 * toward a free reward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class FullscreenPromotionPopup : AbstractSingletonPopup<FullscreenPromotionPopup> {
    [SerializeField]
    private PromoTimer _PromoTimer;
    [SerializeField]
    private Animator _PromoAnimator;
    [SerializeField]
    private Text _TimerText;
    [SerializeField]
    private Text _EagleValueText;
    [SerializeField]
    private Text _CoinValueText;
    [SerializeField]
    private Text _FirstTitleText;
    [SerializeField]
    private Text _SecondTitleText;
    [SerializeField]
    private Text _FirstDescriptionText;
    [SerializeField]
    private Text _SecondDescriptionText;
    [SerializeField]
    private Text _BuyButtonLabel;
    [SerializeField]
    private Text _BuyButtonOldPriceLabel;
    [SerializeField]
    private Button _BuyButton;
    [SerializeField]
    private Button _CancelButton;
    [SerializeField]
    private CanvasGroup _MainCanvasGroup;
    [SerializeField]
    private GameObject _BackgroundWithWeapon;
    [SerializeField]
    private GameObject _GunObject;
    /// <summary>
    /// Indexed by Evt_SoundEffect; indices past the end only log a warning.
    /// </summary>
    [SerializeField]
    private AudioClip[] _SoundEffects;

    private const string HARD_CURRENCY_ANIM_EVENT = "GoldenPromoEagle";
    private const string SOFT_CURRENCY_ANIM_EVENT = "GoldenPromoCoins";

    private const string SOUND_INIT_SOUND = "FullscreenPromoInitSound";
    private const string SOUND_CANCEL_PRESSED = "FullscreenPromoCancelPressed";
    private const string SOUND_FINAL_CANCEL_PRESSED = "FullscreenPromoFinalCancelPressed";
    private const string SOUND_BUY_PRESSED = "FullscreenPromoBuyPressed";
    private const string SOUND_BUY_FAILED = "FullscreenPromoBuyCanceled";
    private const string SOUND_BUY_COMPLETED = "FullscreenPromoBuyCompleted";

    public struct Events {
        public const string HIDDEN = "FullscreenPromotionPopup.HIDDEN";
    }

    /// <summary>
    /// These defaults hold only until InitializeValues overwrites both from the promo product's
    /// goods.
    /// </summary>
    private float _hardCurrency = 10f;
    private float _softCurrency = 9999f;

    /// <summary>
    /// Set by InitializeValues and read by the purchase and store-list handlers, so those handlers
    /// depend on a Show that got past the eligibility checks.
    /// </summary>
    private PMProductInfo _productToBuy;
    private PMProductInfo _baseProduct;
    /// <summary>
    /// Kept so SetLastingPromotion can store the promotion again with the same length after the
    /// store list arrives.
    /// </summary>
    private int _promoDuration;

    public FullscreenPromotionPopup() {
    }

    public void OnDestroy() {
        Debug.Log("+++ FullscreenPromotionPopup.OnDestroy");
        // Removes every handler this popup may have registered, including purchase handlers left
        // over if the object is destroyed before a purchase result arrives.
        UnregisterEvents();
    }

    private void Awake() {
        // Registered once per instance here, unlike the buy listener, which is added on each Show.
        SetPackCancelButtonActions();
    }

    public virtual bool Show(PMProductInfo baseProduct, PMProductInfo promoProduct, int duration) {
        Debug.Log("+++ FullscreenPromotionPopup.Show");
        AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.full);
        // The callback counts watched videos and grants the reward on the third: after the first
        // video freePromo is 1 and the toast asks for 3 - 1 = 2 more, while at 3 or above the
        // reward is granted and the video icon is hidden.
        AdVedioCallBack.Instance.SetCallback(() =>
        {
            AdVedioCallBack.Instance.freePromo++;
            if (AdVedioCallBack.Instance.freePromo >= 3)
            {
                string str = "Get AK-47 Goldren Dragon.Go to Equip it!!!";
                Adunion4Unity.Instance.Toast(str);
                Adunion4Unity.Instance.HiddenVideoIcon();
                PMPurchaseController.Instance.VideoReward_Ak47();
            }
            else
            {
                string str = "You need watch " + (3 - AdVedioCallBack.Instance.freePromo) + " more videos.";
                Adunion4Unity.Instance.Toast(str);
                AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.full);
            }
        });

        // The object stays inactive unless both checks below pass, so a refused Show leaves
        // nothing on screen.
        gameObject.SetActive(false);
        
        if (!IsPopupShowable(baseProduct, promoProduct, duration)) {
            return false;
        }

        if (!base.Show(true, baseProduct, promoProduct, duration)) {
            return false;
        }

        gameObject.SetActive(true);

        InitializeValues(baseProduct, promoProduct, duration);

        // Storing the promotion returns the start time and length that the countdown needs;
        // SetLastingPromotion repeats this after the store reply.
        var promoData = PeriodicalPromotions.SetPromotion(promoProduct, baseProduct, duration, true);
        SetTimer(promoData);

        EvtBase<EvtDelegate<List<PMProductInfo>>>.Register(PMPurchaseController.Events.AVAILABLE_PRODUCTS_RECEIVED, OnAvailableProductsReceived);
        EvtBase<EvtDelegate<string>>.Register(PMPurchaseController.Events.AVAILABLE_PRODUCTS_FAILED, OnAvailableProductsFailed);
        // Either reply from the store leads to SetLastingPromotion, but a received list does so
        // only when both products are marked available.
        PMPurchaseController.Instance.RequestAvailableProducts();

        // AddListener adds a listener again on each successful Show, so repeated shows on the same
        // instance stack PurchasePromoProduct calls on the buy button.
        SetPackConfirmButtonActions();

        
        StartCoroutine(SetMeshAndSkinFromBundle("weapon_ak-47", "ak-47", "ak47_skin1"));

        PlayInitSound();
        // Called right after the intro sound is scheduled, with no animation wait, and followed by
        // blocking the menu screen underneath; TempHide and Unhide undo and redo that block.
        OnIntroFinish();
        MenuScreenBlocker.Block();
		
        return true;
    }

    IEnumerator SetMeshAndSkinFromBundle(string bundleName, string prefabName, string skinName)
    {
        // The prefab is used only as a source of its first SkinnedMeshRenderer's mesh, which is
        // copied onto the static MeshFilter of _GunObject.
        var loader = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), prefabName, typeof(GameObject));
        if (loader == null)
        {
            // A missing prefab is only logged; the coroutine still goes on to try the texture.
            DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \""
                + prefabName + "\" prefab is inside it.", LogTags.defaultTag);
        }
        else
        {
            while (!loader.IsDone())
                yield return null;

            var go = loader.GetAsset<GameObject>();

            _GunObject.GetComponent<MeshFilter>().sharedMesh = go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;        
        }
        
        // The same bundle is queried a second time for the skin texture.
        loader = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), skinName, typeof(Texture2D));
        if (loader == null)
        {
            DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \""
                 + skinName + "\" Texture is inside it.", LogTags.defaultTag);
            yield break;
        }

        while (!loader.IsDone())
            yield return null;
        // Reading Renderer.material gives this renderer its own material instance, so the texture
        // change does not reach other objects that share the material.
        _GunObject.GetComponent<MeshRenderer>().material.mainTexture = (Texture)loader.GetAsset<Texture2D>();
    }
    
    public void SetTimer(TimePromotionData promoData) {
        // With no promotion data or no timer component, no countdown runs and the popup has no
        // automatic end.
        if (promoData != null && _PromoTimer != null) {
            _PromoTimer.SetTimer(
                promotionStartTime:promoData.startTime, 
                promotionDuration:promoData.durationSecs, 
                timeDisplay:_TimerText, 
                mode:PromoTimer.DisplayMode.labeled, 
                onFinished: 
                delegate() {
                    // The promotion record is cleared before Hide, so an expired promotion is not
                    // left stored.
                    PeriodicalPromotions.ClearPromo (promoData);
                    Hide ();
                });
        }
    }

    private void InitializeValues(PMProductInfo baseProduct, PMProductInfo promoProduct, int duration) {
        // Undoes TempHide's alpha and background changes in case this instance was hidden before.
        _MainCanvasGroup.alpha = 1f;
        _BackgroundWithWeapon.SetActive(true);

        _promoDuration = duration;

        _productToBuy = promoProduct;
        _baseProduct = baseProduct;

        // The promo price goes on the buy button and the base price on the old-price label, for
        // example a promo price of 4.99 next to an old price of 9.99.
        _BuyButtonLabel.text = promoProduct.TradableGoods.Price.FormattedStringValue;
        _BuyButtonOldPriceLabel.text = baseProduct.TradableGoods.Price.FormattedStringValue;

        _softCurrency = _productToBuy.TradableGoods.Goods.SoftCurrency;
        float currencyValue = _softCurrency;
        // Labels are written only for positive amounts, so a zero amount leaves the label's
        // previous text. The cast truncates, so 120.7 coins shows as "+ 120".
        if (currencyValue > 0) {
            SetSoftCurrencyValues((int)currencyValue);
        }

        _hardCurrency = _productToBuy.TradableGoods.Goods.HardCurrency;
        currencyValue = _hardCurrency;
        if (currencyValue > 0) {
            SetHardCurrencyValues((int)currencyValue);
        }
    }

    private void PlayInitSound() {
        // Sends the intro sound event 0.1 seconds later instead of at once.
        UnityHelpers.Delayed.Call(0.1f, delegate {
            Evt.Dispatch(SOUND_INIT_SOUND);
        });
    }

    protected override void ShowDequeuedPopup(object[] showParams) {
        // Replays a queued Show only when exactly three parameters were saved, in the same order
        // as Show's arguments.
        if (showParams != null && showParams.Length == 3) {
            Show(showParams[0] as PMProductInfo, showParams[1] as PMProductInfo, (int)showParams[2]);
        }
    }


    public void Evt_OnPromoPromoQuit() {
        // Reports the promotion as canceled to analytics before closing.
        Evt<GameAnalytics.ActionResult>.Dispatch("GameAnalytics.SpecialPromoResult", GameAnalytics.ActionResult.canceled);
        Hide();
    }

    public void Evt_SoundEffect(int i) {
        if (i <= _SoundEffects.Length - 1) {
            AudioSource.PlayClipAtPoint(_SoundEffects[i], Vector3.zero);
        } else {
            DDebug.LogWarning("Sound at index " + i + " does not exist", LogTags.defaultTag);
        }
    }

    public void Evt_AnimateSoft() {
        // Sends the soft-currency amount from InitializeValues, starting from 0, to whatever
        // listens for the coin animation event; Evt_AnimateHard does the same for the hard amount.
        Evt<float, float, float, float>.Dispatch(SOFT_CURRENCY_ANIM_EVENT, 0f, _softCurrency, 0.5f, 0.02f);
    }

    public void Evt_AnimateHard() {
        Evt<float, float, float, float>.Dispatch(HARD_CURRENCY_ANIM_EVENT, 0f, _hardCurrency, 0.5f, 0.02f);
    }

    /// <summary>
    /// Reverses TempHide step by step, including turning the animator back on and blocking the menu
    /// again.
    /// </summary>
    public void Unhide() {
        _MainCanvasGroup.alpha = 1f;
        _BackgroundWithWeapon.SetActive(true);
        _PromoAnimator.enabled = true;
        MenuScreenBlocker.Block();
    }

    /// <summary>
    /// Makes the popup invisible without unloading it, so a failed purchase can bring it back
    /// through Unhide.
    /// </summary>
    private void TempHide() {
        MenuScreenBlocker.Unblock();
        _PromoAnimator.enabled = false;
        _MainCanvasGroup.alpha = 0f;
        _BackgroundWithWeapon.SetActive(false);
    }

    public override void Hide() {
        Debug.Log("+++ FullscreenPromotionPopup.Hide");
        Adunion4Unity.Instance.HiddenVideoIcon();
        TempHide();
        // Unloads the popup after TempHide, then signals the outro and sends HIDDEN so listeners
        // know it has closed.
        PopupLoader.Instance.UnloadPopup<FullscreenPromotionPopup>();
        OnOutroFinish();
        Evt.Dispatch(Events.HIDDEN);
    }

    private void SetPackCancelButtonActions() {
        // Cancel does not close the popup at once; it only triggers the animator's "Clicked" state
        // and plays a sound.
        _CancelButton.onClick.AddListener(OnCancel);
    }

    private void SetPackConfirmButtonActions() {
        _BuyButton.onClick.AddListener(PurchasePromoProduct);
    }

    private bool IsPopupShowable(PMProductInfo baseProduct, PMProductInfo promoProduct, int duration) {
        if (duration <= 0) {
            return false;
        }

        var currActiveScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // The scene name check ignores case, so "MainMenu" passes.
        if (currActiveScene.name.ToLower() != "mainmenu") {
            return false;
        }

        if (baseProduct == null || promoProduct == null) {
            return false;
        }

        GearItem[] gearsInPromotion = promoProduct.TradableGoods.Goods.Gears;

        // Both products must include at least one gear item, and their goods must match as
        // AreGoodsTheSame judges them.
        if (gearsInPromotion.Length < 1 || baseProduct.TradableGoods.Goods.Gears.Length < 1) {
            return false;
        }

        if (!promoProduct.TradableGoods.Goods.AreGoodsTheSame(baseProduct.TradableGoods.Goods)) {
            return false;
        }

        bool allGearsPromotedAreBought = true;

        // The popup is offered when at least one promoted gear is not bought yet or is consumable.
        // For example, gears A (bought) and B (not bought) give true; gears that are all bought
        // and not consumable give false.
        for (int i = 0; i < gearsInPromotion.Length; i++) {
            if (!PersistentDataAccessors.ItemIsBought(gearsInPromotion[i]) || gearsInPromotion[i].consumable) {
                allGearsPromotedAreBought = false;
            }
        }

        return !allGearsPromotedAreBought;
    }

    private void SetHardCurrencyValues(int value) {
        _EagleValueText.text = "+ " + value;
    }

    private void SetSoftCurrencyValues(int value) {
        _CoinValueText.text = "+ " + value;
    }

    private void UnregisterPurchaseEvents() {
        // Called from both result handlers, so only the first result of each purchase attempt is
        // handled.
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister(PMPurchaseController.Events.PURCHASE_SUCCESS, OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister(PMPurchaseController.Events.PURCHASE_FAILED, OnPurchaseFailed);
    }

    private void UnregisterEvents() {
        UnregisterPurchaseEvents();
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister(PMPurchaseController.Events.AVAILABLE_PRODUCTS_RECEIVED, OnAvailableProductsReceived);
        EvtBase<EvtDelegate<string>>.Unregister(PMPurchaseController.Events.AVAILABLE_PRODUCTS_FAILED, OnAvailableProductsFailed);
    }

    private void OnCancel() {
        _PromoAnimator.SetTrigger("Clicked");
        Evt.Dispatch(SOUND_FINAL_CANCEL_PRESSED);
    }

    private void OnAvailableProductsReceived(List<PMProductInfo> products) {
        // The received list is not read; availability comes from the flags on the two product
        // objects held by this popup.
        if (_baseProduct.available && _productToBuy.available) {
            SetLastingPromotion();
        } else {
            // When either product is unavailable the promotion is only logged and not stored
            // again; the countdown set in Show keeps running.
            DDebug.LogError("Some IAPs requested for promotion are not available in the store: " + _baseProduct.productID + " " + _productToBuy.productID,
                LogTags.defaultTag);
        }
    }

    private void OnAvailableProductsFailed(string reason) {
        SetLastingPromotion();
    }

    private void SetLastingPromotion() {
        // Stores the promotion again and replaces the countdown with one based on the data now
        // returned.
        var promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration, true);
        if (promoData != null && _PromoTimer != null) {
            _PromoTimer.SetTimer(
                promotionStartTime: promoData.startTime,
                promotionDuration: promoData.durationSecs,
                timeDisplay: _TimerText,
                mode: PromoTimer.DisplayMode.labeled,
                onFinished:
                delegate () {
                    PeriodicalPromotions.ClearPromo(promoData);
                    Hide();
                });
        }
    }

    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData) {
        // Unregistering first keeps a later success or failure event from running this handler
        // again.
        UnregisterPurchaseEvents();
        // Closes the progress message opened by PurchasePromoProduct before the confirmation is
        // shown.
        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.PopupDelegate<ConfirmMonit> confirmMonitDelegate = delegate (ConfirmMonit confirmMonit) {
            confirmMonit.onConfirmClick = delegate (GameObject confirmMonitGo) {
                // On success the popup closes only when the player confirms the message.
                Hide();
            };

            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader"), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"));
            Evt.Dispatch(SOUND_BUY_COMPLETED);
        };

        PopupLoader.Instance.GetPopup(confirmMonitDelegate);
    }

    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData) {
        UnregisterPurchaseEvents();
        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.PopupDelegate<ConfirmMonit> confirmMonitDelegate = delegate (ConfirmMonit confirmMonit) {
            confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message);
            confirmMonit.onConfirmClick = delegate (GameObject confirmMonitGo) {
                // On failure confirming brings the popup back, so the player can try again.
                Unhide();
            };

            Evt.Dispatch(SOUND_BUY_FAILED);
        };

        PopupLoader.Instance.GetPopup(confirmMonitDelegate);
    }

    private void PurchasePromoProduct() {
        // Does nothing when no promo product was set, i.e. before a Show that got past its checks.
        if (_productToBuy != null) {
            PopupLoader.PopupDelegate<SimpleMonit> progressMonitDelegate = delegate (SimpleMonit progressMonit) {
                progressMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("operationInProgressDescription"), false);
            };

            PopupLoader.Instance.GetPopup<SimpleMonit>(progressMonitDelegate);
            Evt.Dispatch(SOUND_BUY_PRESSED);

            // Handlers are registered just before the purchase call so a result that arrives at
            // once is still caught.
            EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register(PMPurchaseController.Events.PURCHASE_SUCCESS, OnPurchaseSuccess);
            EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register(PMPurchaseController.Events.PURCHASE_FAILED, OnPurchaseFailed);
            PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName());
            // The popup becomes invisible while the purchase runs; the result handlers then hide
            // or restore it.
            TempHide();
        }
    }
}
