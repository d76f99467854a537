/*
 * Holds one engagement decision. The constructor keeps the raw parameter dictionary, whether the
 * decision came from cache, and the Engagement it belongs to. The many public fields hold
 * individual values that callers set after construction, as the testing helpers do.
 * IsCampaignActive looks only at messageHead and isImage to decide whether there is something to
 * show.
 */
using System.Collections.Generic;
using LitJson;
using DeltaDNA;

public class DeltaEngageParams
{
    /// <summary>
    /// These are the values for engageAction. The testing helpers assign one of them to pick which
    /// kind of engagement an instance describes.
    /// </summary>
    public const string ACTION_CONFIG = "GAME_CONFIG";
    public const string ACTION_INFO_POPUP = "INFO_POPUP";
    public const string ACTION_RATE = "RATE";
    public const string ACTION_CURRENCY_PROMO = "CURRENCY_PROMO";
    public const string ACTION_CURRENCY_BONUS = "CURRENCY_BONUS";
    public const string ACTION_SPECIAL_OFFER = "SPECIAL_OFFER";
    public const string ACTION_SPECIAL_OFFER_IAP = "SPECIAL_OFFER_IAP";
    public const string ACTION_MESSAGE_POPUP = "MESSAGE_POPUP";

    /// <summary>
    /// Set by the constructor, and reset to false by the testing helpers for any object they
    /// prepare.
    /// </summary>
    public bool areCached;
    public string engageAction = string.Empty;
    public Dictionary<string, object> value;
    public string statusCode = string.Empty;
    public string messageHead = string.Empty;
    public string messageBody = string.Empty;
    /// <summary>
    /// NO_POPUP is the starting value, so an instance shows no predefined popup unless a caller
    /// assigns another type.
    /// </summary>
    public MenuTutorialPopup.MenuTutorialPopupType engageShowPopup = MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP;
    /// <summary>
    /// Numeric settings start at -1, so a field nothing assigned stays apart from a real 0. By
    /// contrast, duration and messagePopupOnConfirmHideDelay start at 0.
    /// </summary>
    public int oneEnergyRefillTimeInMins = -1;
    public int energyRefillPrice = -1;
    public int pvpBotsJoinDelay = -1;
    public int playerHealth = -1;
    public int weaponTrialPromoPercentage = -1;
    public int weaponTrialPromoDuration = -1;
    public int headshotBonus = -1;
    public float numEaglesForUpgradeDeliveryMinute = -1;
    public int promoPercentage = -1;
    public string mode = string.Empty;
    public string gearName = string.Empty;
    public string baseProductID = string.Empty;
    public string productID = string.Empty;
    public int duration;
    public string currencyName = string.Empty;
    public int currencyAmount = -1;
    public bool isImage = false;
    public string confirmBtnLabel = string.Empty;
    public string cancelBtnLabel = string.Empty;
    public float messagePopupOnConfirmHideDelay = 0f;
    public string messagePopupOnConfirmView = string.Empty;
    /// <summary>
    /// A nullable flag has three states: null when never assigned, plus true and false.
    /// </summary>
    public bool? showInterstitials = null;
    public bool? blockByTier = null;
    public bool? piggyBankVisible = null;
    public int videoForEnergyCooldown = -1;
    public int fbShareEagles = -1;
    public int basicCratePrice = -1;
    public int specialCratePrice = -1;
    public int weaponCratePrice = -1;
    public int pvpCratePrice = -1;
    public int singleTaskReward = -1;
    public int allDailyTasksCompleted = -1;
    public int weeklyReward = -1;
    public bool? iapsValidation = null;
    public int stashCoinsPercentage = -1;
    public int stashEaglesChance = -1;
    public int stashBoostsChance = -1;
    public int stashCoinsMax = -1;
    public int stashEaglesMax = -1;
    public int stashBoostsMax = -1;
    public bool? goldForEagles = null;
    public int pvpMatchmakingMode = -1;
    public int photonBestRegionClear = -1;
    public int pvpRespawnPrice = -1;
    public int pvpRespawnPriceIncrement = -1;
    public int maxEnergy = -1;
    public int mainPromoWeaponCooldownTime = -1;
    public int survivalsRequiredTotalPowerFactor = -1;
    public Engagement engagement;

    /// <summary>
    /// The dictionary reference itself is stored in value, so later changes to prms are visible
    /// through value.
    /// </summary>
    public DeltaEngageParams(Dictionary<string, object> prms, bool cached, Engagement engagement)
    {
        areCached = cached;
        value = prms;
        this.engagement = engagement;
    }

    public bool IsCampaignActive
    {
        get
        {
            // Any non-empty header or an image counts as active. For example, messageHead "" with
            // isImage true gives true, and messageHead "Sale" with isImage false also gives true.
            return !string.IsNullOrEmpty(messageHead) || isImage;
        }
    }
}
