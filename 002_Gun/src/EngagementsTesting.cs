/*
 * Builds sample DeltaEngageParams for each kind of engagement and hands them to RunTest, which
 * here only logs a note. Every public helper goes through SetBasicEngageParamsValues first: it
 * creates an object with an empty dictionary and a sample Engagement when none is passed, sets the
 * header and clears areCached. The helper then sets its action and its own fields. A caller that
 * passes an existing object keeps any fields the chosen helper does not assign.
 */
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;
using DeltaDNA.MiniJSON;
using LitJson;

public static class EngagementsTesting
{
    /// <summary>
    /// Runs the lasting offer with duration 0 and its own header, so the only differences are those
    /// two values and the defaults.
    /// </summary>
    public static void SpecialOfferForConcreteWeapon(string weaponName = "f2000", int promoPercent = 40, DeltaEngageParams engageParams = null)
    {
        SpecialLastingOfferForConcreteWeapon(0, weaponName, promoPercent, "Special Offer For Concrete Weapon", engageParams);
    }

    /// <summary>
    /// Only gearName, promoPercentage and duration are set besides the action. Fields such as mode
    /// or currencyName on a passed-in object keep whatever they held.
    /// </summary>
    public static void SpecialLastingOfferForConcreteWeapon(int duration = 30, string weaponName = "MK11", int promoPercent = 50, string header = "Special Lasting Offer For Concrete Weapon", DeltaEngageParams engageParams = null)
    {
        SetBasicEngageParamsValues(ref engageParams, header);
        engageParams.engageAction = DeltaEngageParams.ACTION_SPECIAL_OFFER;
        engageParams.gearName = weaponName;
        engageParams.promoPercentage = promoPercent;
        engageParams.duration = duration;

        RunTest(engageParams);
    }

    /// <summary>
    /// SpecialOfferForWeapon receives the mode string "cheapestNotAffordable", clears gearName, and
    /// sets currencyName and promoPercentage.
    /// </summary>
    public static void SpecialOfferForCheapestNotAffordableWeapon(string currencyName = CurrencyType.COIN, int promoPercent = 50, DeltaEngageParams engageParams = null)
    {
        SpecialOfferForWeapon(currencyName, "cheapestNotAffordable", promoPercent, "Special Offer For Cheapest Not Affordable Weapon", engageParams);
    }

    public static void SpecialOfferForMostExpensiveAffordableWeapon(string currencyName = CurrencyType.COIN, int promoPercent = 50, DeltaEngageParams engageParams = null)
    {
        SpecialOfferForWeapon(currencyName, "mostExpensiveAffordable", promoPercent, "Special Offer For Most Expensive Affordable Weapon", engageParams);
    }

    /// <summary>
    /// SetBasicEngageParamsValues first sets the header to "MessagePopup". Each later argument is
    /// applied only when non-empty or positive, so empty arguments leave the earlier values in
    /// place.
    /// </summary>
    public static void MessagePopup(string header = "", string body = "", string onConfirmView = "", string confirmLabel = "", string cancelLabel = "", float hideDelay = 0, DeltaEngageParams engageParams = null)
    {
        SetBasicEngageParamsValues(ref engageParams, "MessagePopup");
        engageParams.engageAction = DeltaEngageParams.ACTION_MESSAGE_POPUP;
        if (!string.IsNullOrEmpty(header))
        {
            engageParams.messageHead = header;
        }

        // Unlike the other fields, the body is always assigned, and an empty argument falls back
        // to the sample text.
        engageParams.messageBody = !string.IsNullOrEmpty(body) ? body : "Sample message body.";

        if (!string.IsNullOrEmpty(confirmLabel))
        {
            engageParams.confirmBtnLabel = confirmLabel;
        }

        if (!string.IsNullOrEmpty(onConfirmView))
        {
            engageParams.messagePopupOnConfirmView = onConfirmView;
        }

        if (!string.IsNullOrEmpty(cancelLabel))
        {
            engageParams.cancelBtnLabel = cancelLabel;
        }

        // A hideDelay of 0 or below is ignored. For example, -1 leaves the existing delay, which
        // is 0 on a new object.
        if (hideDelay > 0)
        {
            engageParams.messagePopupOnConfirmHideDelay = hideDelay;
        }

        RunTest(engageParams);
    }

    /// <summary>
    /// Suggestions pass an empty baseProductID, while promotions pass a base product alongside the
    /// promo product.
    /// </summary>
    public static void SpecialIAPSuggestion(string productID = "mobi.galnovia.gunreloaded.propack3", DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo(productID, string.Empty, 0, "Special IAP Suggestion", engageParams);
    }

    public static void SpecialIAPLastingSuggestion(int duration = 30, string productID = "mobi.galnovia.gunreloaded.propack2", DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo(productID, string.Empty, duration, "Special IAP Lasting Suggestion", engageParams);
    }

    /// <summary>
    /// Note the swap: SpecialIAPPromo takes the promo product first, so promoProductID lands in
    /// productID and baseProductID in baseProductID.
    /// </summary>
    public static void SpecialIAPOneTimePromotion(string baseProductID = "mobi.galnovia.gunreloaded.starterpack2", string promoProductID = "mobi.galnovia.gunreloaded.starterpack2promo", DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo(promoProductID, baseProductID, 0, "Special IAP One Time Promotion", engageParams);
    }

    public static void SpecialIAPLastingPromotion(int duration = 30, string baseProductID = "mobi.galnovia.gunreloaded.assaultpack2", string promoProductID = "mobi.galnovia.gunreloaded.assaultpack2promo", DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo(promoProductID, baseProductID, duration, "Special IAP Lasting Promotion", engageParams);
    }

    /// <summary>
    /// The default duration here is 3000, where the other lasting helpers default to 30.
    /// </summary>
    public static void SpecialIAPPromotionGoldenAK(int duration = 3000, DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo("mobi.galnovia.gunreloaded.goldenakpromo", "mobi.galnovia.gunreloaded.goldenak", duration, "Special IAP Promotion Golden AK", engageParams);
    }

    public static void SpecialIAPPromotionBoostpack(int duration = 30, DeltaEngageParams engageParams = null)
    {
        SpecialIAPPromo("mobi.galnovia.gunreloaded.boostpackpromo", "mobi.galnovia.gunreloaded.boostpack", duration, "Special IAP Promotion Boostpack", engageParams);
    }

    /// <summary>
    /// The default currency is the literal "GOLD", whereas the weapon offers default to
    /// CurrencyType.COIN.
    /// </summary>
    public static void CurrencyBonus(int currencyAmount = 100, string currencyName = "GOLD", string messageBody = "", DeltaEngageParams engageParams = null)
    {
        SetBasicEngageParamsValues(ref engageParams, "Currency Bonus");

        engageParams.engageAction = DeltaEngageParams.ACTION_CURRENCY_BONUS;
        engageParams.currencyName = currencyName;
        engageParams.currencyAmount = currencyAmount;
        engageParams.messageBody = !string.IsNullOrEmpty(messageBody) ? messageBody : "Sample currency message body";

        RunTest(engageParams);
    }

    public static void PredefinedInfoPopup(MenuTutorialPopup.MenuTutorialPopupType popupToShow = MenuTutorialPopup.MenuTutorialPopupType.upgrade, DeltaEngageParams engageParams = null)
    {
        SetBasicEngageParamsValues(ref engageParams, "Predefined InfoPopup");
        engageParams.engageAction = DeltaEngageParams.ACTION_INFO_POPUP;
        engageParams.engageShowPopup = popupToShow;

        RunTest(engageParams);
    }

    /// <summary>
    /// baseProductID, productID and duration are always overwritten, even with empty or 0, so
    /// values on a passed-in object do not survive.
    /// </summary>
    static void SpecialIAPPromo(string productID = "", string baseProductID = "", int duration = 0, string header = "IAP Promo", DeltaEngageParams engageParams = null)
    {
        SetBasicEngageParamsValues(ref engageParams, header);
        engageParams.engageAction = DeltaEngageParams.ACTION_SPECIAL_OFFER_IAP;
        engageParams.baseProductID = baseProductID;
        engageParams.productID = productID;
        engageParams.duration = duration;

        RunTest(engageParams);
    }

    /// <summary>
    /// gearName is reset to empty here, so a passed-in object never keeps a weapon name for these
    /// mode-based offers.
    /// </summary>
    static void SpecialOfferForWeapon(string currencyName, string mode, int promoPercent, string header, DeltaEngageParams engageParams)
    {
        SetBasicEngageParamsValues(ref engageParams, header);
        engageParams.engageAction = DeltaEngageParams.ACTION_SPECIAL_OFFER;
        engageParams.gearName = string.Empty;
        engageParams.promoPercentage = promoPercent;
        engageParams.currencyName = currencyName;
        engageParams.mode = mode;
        RunTest(engageParams);
    }

    /// <summary>
    /// The parameter is passed by ref, so when the caller's variable is null it is replaced with
    /// the new object. The calling helper can then go on setting fields on that same instance.
    /// </summary>
    static void SetBasicEngageParamsValues(ref DeltaEngageParams engageParams, string header)
    {
        if (engageParams == null)
        {
            engageParams = new DeltaEngageParams(new Dictionary<string, object>(), false, new Engagement("SampleDecisionPoint"));
        }

        engageParams.messageHead = header;
        // This is forced to false even for a passed-in object that was built as cached.
        engageParams.areCached = false;
    }

    static void RunTest(DeltaEngageParams engageParams)
    {
        // engageParams is not read. The method only logs, at the default tag, that the
        // RELEASE_BUILD define must be cleared to test engagements.
        DDebug.Log("--------------- To test engagements you need to clear RELEASE_BUILD define", LogTags.defaultTag);
    }
}
