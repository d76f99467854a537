/*
 * Persistent singleton that listens for game economy and social events through Evt and logs money
 * spent with the store price converted into units of a per-currency divisor. Awake keeps the
 * object across scene loads. Start subscribes one handler per event name, and each handler's
 * parameters mirror the generic type arguments used to register it. For purchases, UserSpentMoney
 * calls NormalizePrice, which divides the product's price by the firstTierValues entry for its
 * currency code, or keeps the raw price when the code is absent. OnApplicationPause records when
 * the app resumes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class EasyAnalyticsInit : MonoSingleton<EasyAnalyticsInit>
{
    public float playTime;
    /// <summary>
    /// Written only when the app resumes from pause, with Time.realtimeSinceStartup at that moment.
    /// </summary>
    public float lastResumeTime;

    public string GAID = "UA-00000000-0";
    public string startScreenName = "MainMenu";

    /// <summary>
    /// Keyed by currency code; each value is the divisor NormalizePrice applies to a price in that
    /// currency, so 200 JPY becomes 200 / 100 = 2.
    /// </summary>
    public Dictionary<string, double> firstTierValues = new Dictionary<string, double>()
    {        
        { "USD", 0.99 },
        { "CAD", 0.99 },
        { "MXN", 13 },
        { "AUD", 0.99 },
        { "NZD", 1.29 },
        { "JPY", 100 },
        { "EUR", 0.89 },
        { "CHF", 1 },
        { "NOK", 7 },
        { "GBP", 0.69 },
        { "DKK", 7 },
        { "SEK", 7 },
        { "CNY", 6 },
        { "SGD", 1.28 },
        { "HKD", 8 },
        { "TWD", 30 },
        { "RUB", 33 },
        { "TRY", 1.79 },
        { "INR", 55 },
        { "IDR", 9500 },
        { "ILS", 3.9 },
        { "ZAR", 7.99 },
        { "SAR", 3.69 },
        { "AED", 3.69 }
    };


    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // The string names must match the names used when these events are dispatched, and each
        // handler's parameter list follows the generic arguments in order.
        Evt.Register<GearItem, string, GearItemUpgrade, int>("UserUpgradeItem", UserUpgradedItem);
        Evt.Register<GearItem, string>("UserBuyItem", UserBoughtItem);
        Evt.Register<PMProductInfo, int>("UserSpentMoney", UserSpentMoney);        
        Evt.Register<WeaponSkin>("UserBuySkin", UserBoughtSkin);
        Evt.Register<Task, int>("UserSkipTask", UserSkipTask);
        Evt.Register<int>("RevivedPlayer", RevivedPlayer);
        Evt.Register<int>("InvitedFriends", UserInvitedFriends);
        Evt.Register<int>("InvitationAccepted", FriendAcceptedInvitation);
        Evt.Register("WeaponUnlockedByInvites", UserReceivedWeaponByInvites);
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            DDebug.Log("[GA] Pause ON", LogTags.defaultTag);            
        }
        else
        {
            DDebug.Log("[GA] Pause OFF", LogTags.defaultTag);
            lastResumeTime = Time.realtimeSinceStartup;
        }
    }

    void UserUpgradedItem(GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel)
    {
    }

    void UserBoughtItem(GearItem item, string transationSource)
    {
        WeaponItem weaponItem = item as WeaponItem;
        if (weaponItem != null)
        {
        }
    }

    /// <summary>
    /// Looks up the price's currency code; for example 1.78 EUR gives 1.78 / 0.89 = 2, while a code
    /// missing from the table, such as "BRL", returns the value unchanged.
    /// </summary>
    float NormalizePrice(PMProductInfo info)
    {
        Price productPrice = info.TradableGoods.Price;
        float price = productPrice.Value;

        if (firstTierValues.ContainsKey(productPrice.CurrencyCode))
        {
            DDebug.LogWarning("Currency code " + info.TradableGoods.Price.CurrencyCode + " found in first tier values, returning normalized price " + price / firstTierValues[productPrice.CurrencyCode] + " instead of original price " + productPrice.StringValue, LogTags.defaultTag);
            // The float price is divided by a double, so the quotient is a double until this cast
            // back to float.
            return (float)(price / firstTierValues[productPrice.CurrencyCode]);
        } 
        else
        {
			DDebug.LogWarning("Currency code "+productPrice.CurrencyCode+" not found in first tier values, returning not normalized price "+productPrice.StringValue, LogTags.defaultTag);
            return price;
        }
    }

    void UserSpentMoney(PMProductInfo info, int quantity)
    {
        // Both branches normalize the price and log it; the branch only changes the log text.
        if(GameCenterUnity.AreFriendsReady() == true)
        {
            float price = NormalizePrice(info);
            DDebug.Log("JB UserSpentMoney info.price: " + price, LogTags.defaultTag);            
        }
        else
        {
            string itemName = info.productID;
            if (itemName.Contains("mobi.galnovia.gun."))
            {
                itemName.Replace("mobi.galnovia.gun.", "");
            }

            float price = NormalizePrice(info);

            DDebug.Log("UserSpentMoney info.price: " + price, LogTags.defaultTag);
        }
    }

    void UserBoughtSkin(WeaponSkin item)
    {
    }

    void UserSkipTask(Task task, int cost)
    {
    }

    void RevivedPlayer(int reviveCost)
    {
    }

    void UserInvitedFriends(int friendsCount)
    {
    }

    void FriendAcceptedInvitation(int friendsCount)
    {
    }

    void UserReceivedWeaponByInvites()
    {
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
