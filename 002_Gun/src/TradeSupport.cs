using System;
using UnityEngine;

/// <summary>
/// Trades of goods for game currency, and handing goods to the player.
/// </summary>
public static class TradeSupport
{
    /// <summary>
    /// Asks the player to confirm the price first; without enough currency the currency store opens
    /// instead and the purchase is offered again if the player topped up. onCancel runs when the
    /// player backs out, onFail when the price can't be paid in game currency or the charge fails.
    /// </summary>
    public static void BuyGoodsForVirtualCurrencyWithWarnings(TradableGoods goods, string transactionName, Action onSuccess, Action onCancel = null, Action onFail = null)
    {
        Price price = goods.Price;
        if (price.CurrencyType != Currency.soft && price.CurrencyType != Currency.hard)
        {
            DDebug.LogError("Goods \"" + goods.GoodsName + "\" are not priced in game currency: " + price, LogTags.defaultTag);
            Call(onFail);
            return;
        }

        bool currencyIsSoft = price.CurrencyType == Currency.soft;
        int cost = Mathf.CeilToInt(price.Value);

        if (!HasFunds(price))
        {
            PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup =>
            {
                purchasePopup.Show(cost, currencyIsSoft, transactionName, delegate
                {
                    if (HasFunds(price))
                    {
                        ConfirmAndBuy(goods, transactionName, onSuccess, onCancel, onFail);
                    }
                    else
                    {
                        Call(onCancel);
                    }
                }, delegate { Call(onCancel); });
            }, () => Call(onFail));
            return;
        }

        ConfirmAndBuy(goods, transactionName, onSuccess, onCancel, onFail);
    }

    /// <summary>
    /// Adds the pack's currencies, gears and skins to what the player owns.
    /// </summary>
    public static void AbsorbGoods(VirtualGoodsPack goods)
    {
        if (goods == null)
        {
            DDebug.LogError("Attempt to absorb null goods", LogTags.defaultTag);
            return;
        }

        if (goods.SoftCurrency > 0)
        {
            UserPreferences.SoftCurrency += goods.SoftCurrency;
        }
        if (goods.HardCurrency > 0)
        {
            UserPreferences.HardCurrency += goods.HardCurrency;
        }

        // A gear listed n times is n copies.
        foreach (GearItem gear in goods.Gears)
        {
            if (gear != null)
            {
                PersistentDataAccessors.AddItemFree(gear, 1);
            }
        }

        foreach (WeaponSkin skin in goods.Skins)
        {
            if (skin != null)
            {
                PersistentDataAccessors.UnlockSkin(skin.uniqueKey);
            }
        }
    }

    private static void ConfirmAndBuy(TradableGoods goods, string transactionName, Action onSuccess, Action onCancel, Action onFail)
    {
        Price price = goods.Price;
        PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup =>
        {
            popup.Show(Mathf.CeilToInt(price.Value), price.CurrencyType == Currency.soft, goods.GoodsName, string.Empty, delegate
            {
                if (Buy(goods, transactionName))
                {
                    Call(onSuccess);
                }
                else
                {
                    Call(onFail);
                }
            }, delegate { Call(onCancel); });
        }, () => Call(onFail));
    }

    /// <summary>
    /// Charges the price, then hands out the goods; nothing changes when the balance is short.
    /// </summary>
    private static bool Buy(TradableGoods goods, string transactionName)
    {
        Price price = goods.Price;
        if (!HasFunds(price))
        {
            return false;
        }

        if (price.CurrencyType == Currency.soft)
        {
            UserPreferences.SoftCurrency -= price.Value;
        }
        else
        {
            UserPreferences.HardCurrency -= price.Value;
        }

        AbsorbGoods(goods.Goods);
        Evt<TradableGoods, string, string>.Dispatch(GameAnalytics.EVT_TRADABLE_GOODS_BOUGHT, goods, AppData.GetGameViewName(), transactionName);
        return true;
    }

    private static bool HasFunds(Price price)
    {
        float balance = price.CurrencyType == Currency.soft ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;
        return balance >= price.Value;
    }

    private static void Call(Action action)
    {
        if (action != null)
        {
            action();
        }
    }
}
