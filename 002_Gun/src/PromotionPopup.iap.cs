/*
 * Handles buying the promoted product and the store's replies. A click on confirm plays a blink,
 * then registers success and failure listeners and asks PMPurchaseController to buy the promo
 * product. Prices are displayed once both products are available. Both result handlers unregister
 * the purchase listeners and replace the waiting SimpleMonit with a ConfirmMonit; success also
 * hides the popup, while failure leaves it open for another try.
 */
using System.Collections.Generic;

using UnityHelpers;

using Galnovia.AnimEngine;

public partial class PromotionPopup : AbstractSingletonPopup<PromotionPopup>
{
    private void SetPackConfirmButtonActions()
    {
        // Assigning rather than adding means repeated shows replace the handler instead of
        // stacking it.
        confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
                {
                    confirmButtonGO.SafeComponent<UISpriteBlink>().OnFinished = () =>
                    {
                        // A missing product leaves nothing to buy, so the popup just closes.
                        if (_productToBuy != null)
                        {
                            // Registered on each confirm and removed by either result handler or
                            // Hide, so one purchase gets one reply.
                            EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
                            EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);

                            PMPurchaseController.Instance.PurchaseProduct(_productToBuy, AppData.GetGameViewName());
                        }
                        else
                        {
                            Hide();
                        }
                    };
                    confirmButtonGO.SafeComponent<UISpriteBlink>().SetAnimationParams(confirmButtonGO, 0, 0, false);

                    confirmButtonGO.SafeComponent<UISpriteBlink>().Play();
                };
    }

    private void DisplayServerDependentData()
    {
        // Base price over promo price times 100, truncated to an int; a base of 10 and a promo of
        // 5 give "200% ".
        headerText.text          = ((int)(_baseProduct.TradableGoods.Price.Value / _productToBuy.TradableGoods.Price.Value * 100)).ToString() + "% " + Localization.Get("promoValue");
        previousPriceText.text   = _baseProduct.TradableGoods.Price.FormattedStringValue;
        currentPriceText.text    = _productToBuy.TradableGoods.Price.FormattedStringValue;
        confirmButtonText.text   = Localization.Get("buy") + " " + _productToBuy.TradableGoods.Price.FormattedStringValue;
    }

    private void UnregisterPurchaseEvents()
    {
        EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
        EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
    }

    private void UnregisterEvents()
    {
        UnregisterPurchaseEvents();
    
        EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
    }

    /// <summary>
    /// The products list is not read; only the stored products' availability flags decide.
    /// </summary>
    private void OnAvailableProductsReceived(List<PMProductInfo> products)
    {
        if (_baseProduct.available && _productToBuy.available)
        {
            DisplayServerDependentData();
			
			// Repeats Show's promotion and timer setup with the stored duration now that prices
			// are known.
			var promoData = PeriodicalPromotions.SetPromotion(_productToBuy, _baseProduct, _promoDuration);
			if (promoData != null && promoTimer != null)
			{
				promoTimer.SetTimer(promoData.startTime, promoData.durationSecs, timerText.mainLabel, PromoTimer.DisplayMode.labeled, 
					() =>
					{
						PeriodicalPromotions.ClearPromo(promoData);
						Hide();
					});           
			}
		}
        else
        {
            // Only logs; the placeholder texts from Show stay on screen.
            DDebug.LogError("Some IAPs requested for promotion are not available in the store: " + _baseProduct.productID + " " + _productToBuy.productID);
        }
    }

    private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
    {
        // Unregistered first so a later purchase elsewhere cannot reach this handler.
        UnregisterPurchaseEvents();

        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.Instance.GetPopup<ConfirmMonit>( 
            confirmMonit => confirmMonit.Show(
                Localization.Get("PopupPurchaseSucceedHeader"),
                productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"), false));

        // Hiding last lets the success message show on top of the closing popup.
        Hide();
    }

    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        UnregisterPurchaseEvents();

        PopupLoader.Instance.HidePopup<SimpleMonit>();

        PopupLoader.Instance.GetPopup<ConfirmMonit>(
            confirmMonit=> confirmMonit.Show(Localization.Get("PopupPurchaseSucceedFailed"), message, false));
    }

}
