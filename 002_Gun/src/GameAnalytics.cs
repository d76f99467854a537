/*
 * Collects gameplay, economy, screen and purchase events from the game's string-keyed Evt bus and
 * records them in DeltaDNA, copying many to Google Analytics, Appsee, Answers, AppsFlyer, Firebase
 * and Breadcrumbs. Start launches the SDK and registers the handlers; most build a GameEvent with
 * SetBasicParams plus SetMissionParams or SetTransactionParams. A screen history list and a popup
 * stack drive Appsee and Firebase screen tracking. GetEngageParams and ParseParameters turn
 * engagement responses into DeltaEngageParams, which ProcessEngageResponse uses to show offer or
 * message popups or, via SetGameConfig, to write remote tuning into settings, missions, weapons
 * and store products; ResetGameConfigToDefaultSettings restores them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using com.adjust.sdk;
using DeltaDNA;
using Fabric.Answers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;
using Action = System.Action;
using Object = UnityEngine.Object;

/// <summary>
/// Singleton component: Awake and OnDestroy call the MonoSingleton base first and last
/// respectively, and Awake marks the object DontDestroyOnLoad so the Evt subscriptions made in
/// Start survive scene changes until OnDestroy removes them.
/// </summary>
public class GameAnalytics : MonoSingleton<GameAnalytics>
{
	public const string PRECISE_VERSION = "";

	/// <summary>
	/// Environment key handed to DDNA.StartSDK in Start, together with COLLECT_URL and whatever
	/// ENGAGE_URL holds at that moment.
	/// </summary>
	private const string KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";

	private const string COLLECT_URL = "https://collect-placeholder.deltadna.net/collect/api";

	/// <summary>
	/// Static and writable rather than const because Awake overwrites it with the production URL
	/// before Start reads it, and SwitchEngageURLs swaps it between the production and debug
	/// addresses.
	/// </summary>
	private static string ENGAGE_URL = "https://www.deltadna.net/qa/engage";

	private const string ENGAGE_DEBUG_URL = "https://www.deltadna.net/qa/simulated-engage";

	private const string ENGAGE_PRODUCTION_URL = "https://engage-placeholder.deltadna.net";

	/// <summary>
	/// PlayerPrefs key where SwitchEngageURLs stores the chosen engage address; IsEngageURLDebug
	/// reads it back, treating a missing entry as the production address.
	/// </summary>
	private const string ENGAGE_URL_KEY = "engageURLforDDNA";

	//==============================================================================
	// res
	//==============================================================================
	public const string CURRENCY_NAME = "CURRENCY";

	/// <summary>
	/// Virtual currency name written into DeltaDNA products for the soft currency;
	/// IsCurrencyTypeSoft compares against this exact string, so engagement parameters must spell
	/// it the same way.
	/// </summary>
	public const string SOFT_CURRENCY_NAME = "GOLD";

	/// <summary>
	/// Hard currency name; GetCurrencyType(string) maps only this exact value to the premium type,
	/// and every other name, null included, to the grind type.
	/// </summary>
	public const string HARD_CURRENCY_NAME = "EAGLES";

	/// <summary>
	/// Currency type reported for the soft currency and, through GetCurrencyType(string), for any
	/// name that is not the hard currency.
	/// </summary>
	private const string CURRENCY_TYPE_GRIND = "GRIND";

	private const string CURRENCY_TYPE_PREMIUM = "PREMIUM";

	/// <summary>
	/// The single transaction type passed to SetTransactionParams by every purchase handler in this
	/// class, including crates, IAP purchases and restores.
	/// </summary>
	private const string TRANSACTION_TYPE_PURCHASE = "PURCHASE";

	//==============================================================================
	// config
	//==============================================================================
	private const int NUM_UPGRADE_LEVELS = 8;

	/// <summary>
	/// Dispatched as the last step of Start, after every handler below is registered and _started
	/// is true, so listeners can rely on the analytics handlers being live.
	/// </summary>
	public const string EVT_STARTED = "GameAnalytics.started";

	public const string EVT_POPUP_CLOSED = "GameAnalytics.PopupClosed";

	public const string EVT_NEW_POPUP = "GameAnalytics.NewPopup";

	public const string EVT_NEW_SCREEN = "GameAnalytics.NewScreenShowed";

	public const string EVT_APP_LOADING = "GameAnalytics.ApplicationLoading";

	public const string EVT_SHORT_ON_RAM = "GameAnalytics.ShortOnRAM";

	public const string EVT_BUNDLE = "GameAnalytics.Bundle";

	public const string EVT_MISSION_FAILED = "GameAnalytics.MissionFailed";

	public const string EVT_MISSION_STARTED = "GameAnalytics.MissionStarted";

	public const string EVT_MISSION_SELECTED = "GameAnalytics.MissionSelected";

	public const string EVT_MISSION_COMPLETED = "GameAnalytics.MissionCompleted";

	public const string EVT_MISSION_ABANDONED = "GameAnalytics.MissionAbandoned";

	public const string EVT_PVP_MISSION_STARTED = "GameAnalytics.PvPMissionStarted";
	public const string EVT_PVP_MISSION_LOBBY_ENTERED = "GameAnalytics.PvPMissionLobbyEntered";

	public const string EVT_PVP_MISSION_FINISHED = "GameAnalytics.PvPMissionFinished";

	public const string EVT_PVP_MISSION_ABANDONED = "GameAnalytics.PvPMissionAbandoned";

	public const string EVT_PVP_INSTANT_RESPAWN = "GameAnalytics.PvPInstantRespawn";

	public const string EVT_LEVEL_UP = "GameAnalytics.LevelUp";

	public const string EVT_ENERGY_BOUGHT = "GameAnalytics.EnergyBought";

	public const string EVT_SHOOTING_RANGE_TRIALS_BOUGHT = "GameAnalytics.ShoootingRangeTrialsBought";
	
	public const string EVT_DAILY_TASK_CHANGE_BOUGHT = "GameAnalytics.DailyTaskChangeBought";
	
	public const string EVT_WEAPON_TRIAL_WEAPON_SWITCHED = "GameAnalytics.WeaponTrialWeaponSwitched";

	public const string EVT_CURRENCY_BONUS = "GameAnalytics.CurrencyBonusCollected";

	public const string EVT_SETTINGD_CHANGE = "GameAnalytics.GameSettingsChange";

	public const string EVT_RATE_RESULT = "GameAnalytics.RateActionResult";

	public const string EVT_CURRENCY_PROMO_TERMINATED = "GameAnalytics.CurrencyPromoTerminated";

	public const string EVT_CURRENCY_PROMO_RESULT = "GameAnalytics.CurrencyPromoResult";

	public const string EVT_SPECIAL_PROMO_RESULT = "GameAnalytics.SpecialPromoResult";

	public const string EVT_ADJUST_RESPONSE = "GameAnalytics.AdjustResponse";

	public const string EVT_NOTIFICATION_OPENED = "GameAnalytics.NotificationOpened";
	
	public const string EVT_SHORT_ON_CURRENCY = "GameAnalytics.ShortOnCurrency";

	public const string EVT_INSTANT_UPGRADE_DELIVERY = "GameAnalytics.InstantUpgradeDelivery";

	public const string EVT_GENUINE = "GameAnalytics.Genuine";

	public const string EVT_MISSION_PROGRESS = "GameAnalytics.MissionProgress";

	public const string EVT_BONUS = "GameAnalytics.Bonus";

	public const string EVT_VIRTUAL_GOODS_BONUS = "GameAnalytics.VirtualGoodsBonus";

	public const string EVT_CRATE_BOUGHT = "GameAnalytics.CrateBought";

	public const string EVT_FACEBOOK_SHARE = "GameAnalytics.FacebookShare";

    public const string EVT_PLAYER_STATS = "GameAnalytics.PlayerStats";

	public const string EVT_DAILY_TASK_COMPLETED = "GameAnalytics.DailyTaskCompleted";

	public const string EVT_DAILY_TASK_REWARD_CLAIMED = "GameAnalytics.DailyTaskRewardClaimed";

	public const string EVT_ACHIEVEMENT_REWARD_CLAIMED = "GameAnalytics.AchievementRewardClaimed";

	public const string EVT_TRADABLE_GOODS_BOUGHT = "GameAnalytics.TradableGoodsBought";

	public const string EVT_FACEBOOK_CONNECT = "GameAnalytics.FacebookConnect";

	public const string EVT_SOCIAL_ACTIVITY = "GameAnalytics.SocialActivity";

	public const string EVT_INVITES_SENT = "GameAnalytics.InvitesSent";

	public const string EVT_FACEBOOK_LINK_ERROR = "GameAnalytics.FacebookLinkError";

	public const string EVT_POWERUP_USED = "GameAnalytics.PowerupUsed";

	/// <summary>
	/// These rewarded-ad keys begin with a different spelling of the class prefix than the other
	/// keys; Evt matches keys by exact string, so senders must use these constants rather than
	/// retyping the name.
	/// </summary>
	public const string EVT_REWARDED_USER_REQUESTED = "GameAnalitycs.RewardedUserRequested";
	public const string EVT_REWARDED_REQUEST = "GameAnalitycs.RewardedRequest";
	public const string EVT_REWARDED_DISPLAYED = "GameAnalitycs.RewardedDisplayed";
	public const string EVT_REWARDED_FAILED = "GameAnalitycs.RewardedFailed";
	public const string EVT_REWARDED_LOADED = "GameAnalitycs.RewardedLoaded";
	public const string EVT_REWARDED_BONUS = "GameAnalitycs.RewardedBonus";
	public const string EVT_REWARDED_CLICKED = "GameAnalitycs.RewardedClicked";

	/// <summary>
	/// Static text log returned by GetDDNAConfigParamsList; ResetGameConfigToDefaultSettings
	/// appends a banner to it on every reset, so the text keeps growing for the process lifetime.
	/// </summary>
	private static System.Text.StringBuilder s_DDNAConfigParamsList = new System.Text.StringBuilder(string.Empty);

	// DeltaDNA configuration parameters list

	private static int checkpointIndex = 0;

	/// <summary>
	/// Outcome of a user-facing prompt; ActionResult2String turns each value into the uppercase
	/// string stored in the actionResult parameter of rate, currency promo and special promo
	/// events.
	/// </summary>
	public enum ActionResult
	{
		success,
		failed,
		canceled,
		notTaken,
		later
	}

	/// <summary>
	/// Bundle state passed with EVT_BUNDLE; OnBundle reports it by its enum name, so renaming a
	/// member changes the recorded bundleState value.
	/// </summary>
	public enum BundleEvent
	{
		STATS,
		ERROR
	}

	//==============================================================================
	// config params names
	//==============================================================================
	public const string DP_MISSION_FAILED = "missionFailedDP";

	public const string DP_MISSION_FAILED_AD = "missionFailedAdDP";

	public const string DP_MISSION_COMPLETED = "missionCompletedDP";

	public const string DP_MISSION_COMPLETED_AD = "missionCompletedAdDP";

	public const string DP_CONFIG = "configDP";

	public const string DP_CONFIG_TEST = "testConfigDP";

	public const string DP_SHORT_ON_CURRENCY = "shortOnCurrencyDP";

	public const string DP_MAIN_SCREEN = "mainScreenDP";

	public const string DP_MAIN_SCREEN_AD = "mainScreenAdDP";

	public const string DP_MISSION_MAP = "missionMapDP";

	public const string DP_MISSION_MAP_AD = "missionMapAdDP";

	public const string DP_WEAPON_PROMO = "weaponPromoDP";
	//=============================================================================

	private string _clientVersion = "?";

	/// <summary>
	/// Set true only at the end of Start; OnApplicationPause and OnApplicationQuit check it so no
	/// applicationState event is recorded before the SDK is started and the handlers are
	/// registered.
	/// </summary>
	private bool _started;

	/// <summary>
	/// Names of popups in the order they were opened; OnPopupClosed removes by name and makes the
	/// last remaining entry the current Appsee screen.
	/// </summary>
	private List<string> _popupsStack;

	/// <summary>
	/// Every screen and map-node view in arrival order; only appended to, never trimmed, and read
	/// from the end by GetCurrScreen and GetPrevScreen.
	/// </summary>
	private List<string> _screensHistory;

	/// <summary>
	/// Name of the latest screen or popup; LogScreenToFirebase reads it when it actually runs on
	/// the main thread, not when it was queued.
	/// </summary>
	private string _currScreen = string.Empty;

	/// <summary>
	/// Cache behind the googleAnalytics property; stays null until GoogleAnalyticsV4.instance first
	/// returns a non-null object.
	/// </summary>
	private GoogleAnalyticsV4 _googleAnalytics;

	/// <summary>
	/// Latch for isPersitentObjectLoaded: once the persistent object has been found it is never
	/// searched for again.
	/// </summary>
	private bool _isPersitentObjectLoaded;

	/// <summary>
	/// Ensures the DeltaDNA user ID is handed to Google Analytics once; OnNewScreen retries
	/// LogGoogleAnalsID when the tracker was not available during Start.
	/// </summary>
	private bool _googleAnalsIDLogged;

	// Retention Logger
	// PlayerPrefs keys
	private const string RETENTION_LAST_DATE_KEY = "GameAnalytics.RetentionLastDate";
	/// <summary>
	/// PlayerPrefs key holding the last retention day number reported; LogRetention reads it with a
	/// default of 1, so the first day change reports day 2.
	/// </summary>
	private const string RETENTION_DAY_KEY = "GameAnalytics.RetentionDay";

	private List<ChallengeMission> firstWorldMissions;

	/// <summary>
	/// Mission catalogue used by SetGameConfig and ResetGameConfigToDefaultSettings; fetched lazily
	/// from PersistentAssets the first time either needs it and kept afterwards.
	/// </summary>
	private AllChallengeMissions allWorldsMissions;

	/// <summary>
	/// Looks up GoogleAnalyticsV4.instance on every access until it is non-null, then caches it; it
	/// can still return null, so callers that use it directly depend on the tracker existing by
	/// then.
	/// </summary>
	private GoogleAnalyticsV4 googleAnalytics
	{
		get
		{
			if (_googleAnalytics == null)
			{
				_googleAnalytics = GoogleAnalyticsV4.instance;
			}
			return _googleAnalytics;
		}
	}

	/// <summary>
	/// Searches the scene for an object named PersistentObject on each call until one is found,
	/// then latches true; SetBasicParams skips its balance and rank parameters while this is false.
	/// </summary>
	private bool isPersitentObjectLoaded
	{
		get
		{
			if (_isPersitentObjectLoaded)
			{
				return true;
			}
			else
			{
				if (GameObject.Find("PersistentObject") != null)
				{
					_isPersitentObjectLoaded = true;
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Unity calls this on background and foreground; resuming also runs LogRetention so a calendar
	/// day that changed while the app was in the background still counts as a new day.
	/// </summary>
	public void OnApplicationPause(bool pause)
	{
		if (_started)
		{
			if (pause)
			{
				LogApplicationState("pause");
			}
			else
			{
				LogApplicationState("resume");
				LogRetention();
			}
		}
	}

	/// <summary>
	/// Reports distinct calendar days on which the app is opened as Firebase events day_2_opened up
	/// to day_14_opened. Trace: first run stores today and logs nothing; on any later day the
	/// stored date is older, the counter (default 1) becomes 2 and day_2_opened is logged. Days
	/// need not be consecutive: a gap of a week still adds one.
	/// </summary>
	private void LogRetention()
	{
		DateTime dateNow = DateTime.Now;
		// Day-first text form; it is compared as a string for the same-day check and parsed below
		// with a culture that reads day before month.
		string dateNowString = dateNow.ToString("dd-MM-yyyy");

		// Check player prefs for last date app opened
		string retentionLastDateStr = PlayerPrefs.GetString(RETENTION_LAST_DATE_KEY, string.Empty);

		// Check if date is the same
		if (dateNowString == retentionLastDateStr)
		{
			// Same calendar day as the last recorded open: nothing to count, so repeated resumes
			// in one day log at most one event.
			return;
		}

		// If no saved date, update last date opened
		if (retentionLastDateStr == string.Empty)
		{
			// Very first open: the date is saved as the baseline and no day event is sent, which
			// is why counting starts at day 2.
			PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, dateNowString);
			return;
		}

		// parse saved date
		DateTime retentionLastDate;
		// The parse result is not consulted; when parsing fails TryParse leaves retentionLastDate
		// at DateTime.MinValue, which is earlier than now, so the branch below still runs and
		// overwrites the stored date.
		bool parsedSuccessfully = DateTime.TryParse(retentionLastDateStr, new CultureInfo("fr-FR", false), DateTimeStyles.AssumeLocal, out retentionLastDate);

		// Check if date is before now
		if (dateNow > retentionLastDate)
		{
			// Save current date
			PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, dateNowString);

			// Get retention day
			int retentionDay = PlayerPrefs.GetInt(RETENTION_DAY_KEY, 1);

			// Increment day
			retentionDay += 1;

			// Past day 14 the method returns before logging or saving the counter, but the new
			// date was already stored above, so later days keep stopping here and no event past
			// day_14_opened is sent.
			if (retentionDay > 14)
			{
				return;
			}

			// For example a stored counter of 2 becomes 3 and produces day_3_opened, after which 3
			// is saved for the next day.
			string eventStr = "day_" + retentionDay + "_opened";

			// Log event
			Firebase.Analytics.FirebaseAnalytics.LogEvent(eventStr);

			// Save day
			PlayerPrefs.SetInt(RETENTION_DAY_KEY, retentionDay);
		}
	}

	/// <summary>
	/// Records a quit state only after Start has finished; before that the DeltaDNA SDK has not
	/// been started.
	/// </summary>
	public void OnApplicationQuit()
	{
		if (_started)
		{
			LogApplicationState("quit");
		}
	}

	/// <summary>
	/// Runs before Start, so the engage address is fixed and both lists exist before Start calls
	/// OnNewScreen, which appends to the history list.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
        // Unconditional: whatever SwitchEngageURLs saved in PlayerPrefs is not read here, so Start
        // always launches the SDK with the production engage address.
        ENGAGE_URL = ENGAGE_PRODUCTION_URL;
		DontDestroyOnLoad(gameObject);

		// Concatenating with an empty string turns the version value into a string; it is stamped
		// into most events as clientVersion and used as the default Google Analytics label.
		_clientVersion = CurrentBundleVersion.version + "";
		_screensHistory = new List<string>();
		_popupsStack = new List<string>();
	}

	/// <summary>
	/// Order matters: the SDK is configured and started before its UserID is read for Appsee and
	/// Google Analytics, the first screen is recorded next, then handlers are registered, and only
	/// then is _started set and EVT_STARTED dispatched.
	/// </summary>
	private void Start()
	{
		DDNA.Instance.ClientVersion = _clientVersion;
		DDNA.Instance.SetLoggingLevel(DeltaDNA.Logger.Level.ERROR);
		DDNA.Instance.Settings.DebugMode = false;

		// The iOS push callbacks only write debug log lines; registration is requested right after
		// subscribing so the token callback cannot be missed.
		DDNA.Instance.IosNotifications.OnDidRegisterForPushNotifications += delegate(string n) { DDebug.Log("DeltaDNA iOS push notification token : " + n, LogTags.deltaDna); };
		DDNA.Instance.IosNotifications.OnDidReceivePushNotification += delegate(string n) { DDebug.Log("We got a push notification! " + n, LogTags.deltaDna); };
		DDNA.Instance.IosNotifications.RegisterForPushNotifications();


		// Starts DeltaDNA with the key, collect address and the engage address chosen in Awake;
		// every RecordEvent call in this class assumes this has run.
		DDNA.Instance.StartSDK(KEY, COLLECT_URL, ENGAGE_URL);
		// Read after StartSDK so Appsee receives the same user ID that DeltaDNA uses.
		Appsee.SetUserID(DDNA.Instance.UserID);
		LogAppseeEvent("clientVersion", "versionNr", _clientVersion);
		LogGoogleAnalsID();
		LogRetention();
		// Records the scene active at startup as the first screen, seeding _screensHistory so
		// GetCurrScreen has a value before any screen event arrives.
		OnNewScreen(SceneManager.GetActiveScene().name);

		Evt<bool, int, int>.Register(EVT_ENERGY_BOUGHT, OnEnergyBought);
		Evt<bool, int, int, string>.Register(EVT_SHOOTING_RANGE_TRIALS_BOUGHT, OnShootingRangeTrialsBought);
		Evt<bool, int, string>.Register(EVT_DAILY_TASK_CHANGE_BOUGHT, OnDailyTaskChangeBought);
		Evt<bool, int>.Register(EVT_WEAPON_TRIAL_WEAPON_SWITCHED, OnWeaponTrialWeapnSwitched);
		Evt<bool, int>.Register(EVT_CURRENCY_BONUS, OnCurrencyBonus);
		// Two handlers share the UserBuyItem key with different argument types, one for gear items
		// and one for weapon skins; both feed _onUserBoughtItem.
		Evt<GearItem, string>.Register("UserBuyItem", OnUserBoughtItem);
		Evt<WeaponSkin, string>.Register("UserBuyItem", OnUserBoughtSkin);
		Evt<TradableGoods, string, string>.Register(EVT_TRADABLE_GOODS_BOUGHT, OnUserBoughtTradableGoods);
		Evt<GearItem, GearItemUpgrade, int>.Register("ArsenalWeaponParameters_UpgradePurchased", OnUserBoughtUpgrade);
		Evt<ChallengeMission, string, float, float, float>.Register(EVT_MISSION_FAILED, OnMissionFailed);
		Evt<ChallengeMission>.Register(EVT_MISSION_STARTED, OnMissionStarted);
		Evt<ChallengeMission>.Register(EVT_MISSION_SELECTED, OnMissionSelected);
		Evt<ChallengeMission, float, float, float, float>.Register(EVT_MISSION_COMPLETED, OnMissionCompleted);
		Evt<ChallengeMission>.Register(EVT_MISSION_ABANDONED, OnMissionAbandoned);

		Evt<string>.Register(EVT_PVP_MISSION_LOBBY_ENTERED, OnPvPSniperMissionLobbyEntered);
		Evt<int, int>.Register(EVT_PVP_MISSION_STARTED, OnPvPSniperMissionStarted);
		Evt<VirtualGoodsPack, int, int, int>.Register(EVT_PVP_MISSION_FINISHED, OnPvPSniperMissionFinished);
		Evt<string>.Register(EVT_PVP_MISSION_ABANDONED, OnPvPSniperMissionAbandoned);
		Evt<bool, int>.Register(EVT_PVP_INSTANT_RESPAWN, OnPvPRespawnBought);
		Evt<string, VirtualGoodsPack>.Register(EVT_LEVEL_UP, OnLevelUp);
		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnProductPurchaseSuccess);
		Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
		Evt<string, string>.Register(EVT_SETTINGD_CHANGE, OnSettingsChanged);
		Evt<ActionResult>.Register(EVT_RATE_RESULT, OnGameRateResult);
		Evt.Register(EVT_CURRENCY_PROMO_TERMINATED, OnCurrencyPromoTerminated);
		Evt<ActionResult>.Register(EVT_CURRENCY_PROMO_RESULT, OnCurrencyPromoResult);
		Evt<ActionResult>.Register(EVT_SPECIAL_PROMO_RESULT, OnSpecialOfferResult);
		Evt<com.adjust.sdk.AdjustAttribution>.Register(EVT_ADJUST_RESPONSE, OnAdjustResponse);
		Evt<int, bool, string>.Register(EVT_NOTIFICATION_OPENED, OnNotificationOpened);
		// Power-up use can arrive as a gear item or as a plain name; the GearItem overload
		// forwards the gear name to the string overload.
		Evt<GearItem>.Register("activateBonus", OnPowerUpUsed);
		Evt<string>.Register(EVT_POWERUP_USED, OnPowerUpUsed);
		Evt<bool, int, string>.Register(EVT_SHORT_ON_CURRENCY, OnShortOnCurrency);
		Evt<bool, int>.Register(EVT_INSTANT_UPGRADE_DELIVERY, OnInstantUpgradeDeliveryBought);
		Evt<string>.Register(EVT_GENUINE, OnApplicationGenuine);
		Evt<string, string, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		Evt<string>.Register(EVT_MISSION_PROGRESS, OnMissionProgress);
		Evt<string, int, int>.Register(EVT_BONUS, OnBonus);
		Evt<string, VirtualGoodsPack>.Register(EVT_VIRTUAL_GOODS_BONUS, OnVirtualGoodsBonus);
		Evt<string, TradableGoods>.Register(EVT_CRATE_BOUGHT, OnCrateBought);
		Evt<string, int>.Register(EVT_FACEBOOK_SHARE, OnFacebookShare);
		Evt<string>.Register(EVT_PLAYER_STATS, OnAndroidPlayerStats);
		Evt<string>.Register(EVT_DAILY_TASK_COMPLETED, OnDailyTaskCompleted);
		Evt<string, VirtualGoodsPack>.Register(EVT_DAILY_TASK_REWARD_CLAIMED, OnDailyTaskRewardClaimed);
		Evt<string, int, int>.Register(EVT_ACHIEVEMENT_REWARD_CLAIMED, OnAchievementClaimed);
		Evt<string, string>.Register(EVT_FACEBOOK_CONNECT, OnFacebookConnect);
		Evt.Register(EVT_FACEBOOK_LINK_ERROR, OnFacebookLinkError);
		Evt<string>.Register("FirebaseManager_ON_SIGN_IN", OnFirebaseConnect);
		Evt<string, string>.Register(EVT_SOCIAL_ACTIVITY, OnSocialActivity);
		Evt<string>.Register(EVT_INVITES_SENT, OnInvitesSent);
		Evt<string>.Register(EVT_APP_LOADING, OnAppLoading);
		Evt<BundleEvent, string>.Register(EVT_BUNDLE, OnBundle);
		Evt<int>.Register("SpendHardCurrency", OnHardCurrencySpent);
		Evt<int>.Register("SpendSoftCurrency", OnSoftCurrencySpent);
		Evt.Register(EVT_SHORT_ON_RAM, OnShortOnRam);
		Evt<string>.Register("UIMapShowNode", OnUIMapShowNodeEvent);
		Evt<string>.Register("UIMapShowNodeAfterIntro", OnUIMapShowNodeAfterIntroEvent);
		Evt<string>.Register(EVT_NEW_SCREEN, OnNewScreen);
		Evt<string>.Register(EVT_NEW_POPUP, OnNewPopup);
		Evt<string>.Register(EVT_POPUP_CLOSED, OnPopupClosed);
		Evt.Register(EVT_REWARDED_REQUEST, OnRewardedAdRequest);
		Evt.Register(EVT_REWARDED_LOADED, OnRewardedAdLoaded);
		Evt<string>.Register(EVT_REWARDED_FAILED, OnRewardedAdFailedToLoad);
		Evt.Register(EVT_REWARDED_DISPLAYED, OnRewardedAdDisplayed);
		Evt.Register(EVT_REWARDED_BONUS, OnRewardedAdBonus);
		Evt.Register(EVT_REWARDED_CLICKED, OnRewardedAdClicked);

		// Set before dispatching EVT_STARTED so a pause or quit triggered by a listener is already
		// logged.
		_started = true;
		// Signals that analytics is ready; this is the last statement of Start.
		Evt.Dispatch(EVT_STARTED);
	}

	/// <summary>
	/// The rewarded-ad handlers below only write a debug line and an Answers custom event; none of
	/// them records a DeltaDNA event.
	/// </summary>
	private void OnRewardedAdRequest()
	{
		DDebug.Log("==== OnRewardedAdRequest", LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Request");
	}

	private void OnRewardedAdFailedToLoad(string message)
	{
		DDebug.Log("==== OnRewardedAdFailedToLoad, message: " + message, LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Failed To Load, message: " + message);
	}

	private void OnRewardedAdLoaded()
	{
		DDebug.Log("==== OnRewardedAdLoaded", LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Loaded");
	}

	private void OnRewardedAdDisplayed()
	{
		DDebug.Log("==== OnRewardedAdDisplayed", LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Displayed");
		// Displayed and clicked ads are also sent to AppsFlyer, with an empty property dictionary.
		AppsFlyer.trackRichEvent("AD_Displayed", new Dictionary<string, string>());
	}

	private void OnRewardedAdBonus()
	{
		DDebug.Log("==== OnRewardedAdBonus", LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Bonus");
	}

	private void OnRewardedAdClicked()
	{
		DDebug.Log("==== OnRewardedAdClicked", LogTags.defaultTag);
		Answers.LogCustom("Rewarded Ad Clicked");
		AppsFlyer.trackRichEvent("AD_Clicked", new Dictionary<string, string>());
	}

	/// <summary>
	/// Records a parameterless shortOnRam event in DeltaDNA, plus a Google Analytics event when the
	/// tracker exists, an Appsee event and a breadcrumb.
	/// </summary>
	private void OnShortOnRam()
	{
		GameEvent gameEvent = new GameEvent("shortOnRam");
		DDNA.Instance.RecordEvent(gameEvent);
		if (googleAnalytics != null)
		{
			LogGoogleAnalsEvent("shortOnRAM", "shortOnRAM");
		}
		LogAppseeEvent("shortOnRAM");
		Breadcrumbs.Leave("ShowShortOnRAM");
	}

	/// <summary>
	/// Loading stages are recorded without SetBasicParams, so the event carries only the stage name
	/// and no balances or rank.
	/// </summary>
	private void OnAppLoading(string stage)
	{
		GameEvent appLoadingEvent = new GameEvent("appLoading");
		appLoadingEvent.AddParam("loadingStage", stage);
		DDNA.Instance.RecordEvent(appLoadingEvent);
		LogAppseeEvent(EVT_APP_LOADING, "stage", stage);
	}

	/// <summary>
	/// The enum name of the state goes to DeltaDNA, Appsee and the breadcrumb text; the message
	/// goes only to DeltaDNA.
	/// </summary>
	private void OnBundle(BundleEvent state, string message)
	{
		GameEvent gameEvent = new GameEvent("bundleEvent");
		gameEvent.AddParam("bundleState", state.ToString());
		gameEvent.AddParam("bundleMessage", message);
		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent(EVT_BUNDLE, "state", state.ToString());
		Breadcrumbs.Leave("OnBundle_" + state.ToString());
	}

	/// <summary>
	/// Hard-currency spending is reported to Firebase only after the tutorial is passed, with a
	/// fixed item name of unknown and the spent amount as value.
	/// </summary>
	private void OnHardCurrencySpent(int value)
	{
		if (TutorialManager.TutorialPassed())
		{
			Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency, new Firebase.Analytics.Parameter[] {
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "unknown"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "hard"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, value)
			});
		}
	}

	private void OnSoftCurrencySpent(int value)
	{
		if (TutorialManager.TutorialPassed())
		{
			Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency, new Firebase.Analytics.Parameter[] {
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "unknown"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "soft"),
				new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, value)
			});
		}
	}

	/// <summary>
	/// Queued through Loom so Firebase is called on the main thread; because it reads _currScreen
	/// at run time, several screen changes queued before it runs all report the newest name.
	/// </summary>
	private void LogScreenToFirebase() 
	{
		Firebase.Analytics.FirebaseAnalytics.SetCurrentScreen(_currScreen, string.Empty);
	}

	//==============================================================================
	// general event based analytics
	//==============================================================================
	private void OnNewScreen(string screenName)
	{
		// Each new screen is appended to the history and becomes the current screen, then reported
		// to Firebase, DeltaDNA, Appsee, the breadcrumb trail and Google Analytics.
		_screensHistory.Add(screenName);
		_currScreen = screenName;
		Loom.QueueOnMainThread(LogScreenToFirebase);
		LogDeltaScreen(screenName);
		Appsee.StartScreen(screenName);
		Breadcrumbs.Leave("ShowScreen_" + screenName);
		if (googleAnalytics != null)
		{
			// If the tracker was not available when Start tried, the user ID override is set now,
			// just before the first screen hit reaches Google Analytics.
			if (!_googleAnalsIDLogged)
            {
                LogGoogleAnalsID();
            }
            googleAnalytics.LogScreen(screenName);
		}
	}

	/// <summary>
	/// Map-node views are tracked like screens, appended to the same history, but are not sent to
	/// Appsee here; OnUIMapShowNodeAfterIntroEvent handles Appsee for the view after the intro.
	/// </summary>
	private void OnUIMapShowNodeEvent(string view)
	{
		_screensHistory.Add(view);
		_currScreen = view;
		Loom.QueueOnMainThread(LogScreenToFirebase);
		LogDeltaScreen(view);

		// While the tutorial is not yet passed, reaching the world view forces an immediate upload
		// of queued DeltaDNA events instead of waiting for the SDK's own schedule.
		if (view == "worldView" && !TutorialManager.TutorialPassed())
		{
			DDNA.Instance.Upload();
		}

		googleAnalytics.LogScreen(view);
		Breadcrumbs.Leave("OnUiMapShowNode_" + view);
	}

	/// <summary>
	/// Only updates the Appsee screen; history, Firebase and DeltaDNA are left to the UIMapShowNode
	/// handler.
	/// </summary>
	private void OnUIMapShowNodeAfterIntroEvent(string view)
	{
		Appsee.StartScreen(view);
	}

	/// <summary>
	/// Shared by screens, map nodes and popups: every one produces a newScreen event carrying the
	/// basic player parameters and the name.
	/// </summary>
	private void LogDeltaScreen(string screenName)
	{
		GameEvent gameEvent = new GameEvent("newScreen");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("screenName", screenName);
		DDNA.Instance.RecordEvent(gameEvent);
	}

	/// <summary>
	/// Pushes the popup and treats it as the current screen for Firebase, DeltaDNA, Google
	/// Analytics and Appsee; it is not added to _screensHistory, so GetCurrScreen still returns the
	/// screen underneath.
	/// </summary>
	private void OnNewPopup(string popupName)
	{
		_popupsStack.Add(popupName);
		_currScreen = popupName;
		Loom.QueueOnMainThread(LogScreenToFirebase);
		LogDeltaScreen(popupName);
		googleAnalytics.LogScreen(popupName);
		Appsee.StartScreen(popupName);
		Breadcrumbs.Leave("OnNewPopup_" + popupName);
	}

	/// <summary>
	/// Restores the Appsee screen after a popup closes. With stack [A, B], closing B leaves [A] and
	/// Appsee shows A; with stack [A], closing A empties it and Appsee shows the last screen in the
	/// history.
	/// </summary>
	private void OnPopupClosed(string popupName)
	{
		Breadcrumbs.Leave("OnPopupClosed_" + popupName);
		// List.Remove drops the first match only: with [A, B, A], closing A leaves [B, A] and
		// Appsee shows A. A name not in the stack leaves it unchanged and the top is shown again.
		if (_popupsStack.Count > 1)
		{
			if(_popupsStack.Contains(popupName))
			{
				_popupsStack.Remove(popupName);
			}
			Appsee.StartScreen(_popupsStack[_popupsStack.Count - 1]);
		}
		else
		{
			// Also reached with an empty stack; removing an absent name does nothing and Appsee
			// falls back to the current history screen.
			_popupsStack.Remove(popupName);
			Appsee.StartScreen(GetCurrScreen());
		}
	}

	//==============================================================================
	// specific events analytics
	//==============================================================================
	private void OnEnergyBought(bool currencyTypeIsSoft, int price, int amount)
	{
		// The flag chooses the currency name and GetCurrencyType derives its type, so soft gives
		// GOLD and GRIND, hard gives EAGLES and PREMIUM; the same pattern starts each
		// virtual-currency purchase handler below.
		string currencyName = (currencyTypeIsSoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);

		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);

		// A transaction pairs what the player received with what was spent: here the refill amount
		// as an item and the price as virtual currency.
		SetTransactionParams(gameEvent, "ENERGY_BOUGHT", TRANSACTION_TYPE_PURCHASE,
									new Product().AddItem("ENERGY_REFILL", "ENERGY", amount),
									new Product().AddVirtualCurrency(currencyName, currencyType, price));

		DDNA.Instance.RecordEvent(gameEvent);
		// The price becomes the Google Analytics event value; the label defaults to the client
		// version.
		LogGoogleAnalsEvent("energyBought", "transaction", price);
		LogAppseeEvent("energyBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("EnergyBought");
	}

	/// <summary>
	/// Same transaction shape as energy purchases, with the range type prefixed to the transaction
	/// name and appended to the Google Analytics, Appsee and breadcrumb names.
	/// </summary>
	private void OnShootingRangeTrialsBought(bool currencyTypeIsSoft, int price, int amount, string shootingRangeType)
	{
		string currencyName = (currencyTypeIsSoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);

		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);

		// The transaction name is the range type followed by _SHOOTING_RANGE_TRIALS_BOUGHT, so one
		// DeltaDNA event name distinguishes range types through this field.
		SetTransactionParams(gameEvent, shootingRangeType + "_SHOOTING_RANGE_TRIALS_BOUGHT", TRANSACTION_TYPE_PURCHASE,
									new Product().AddItem("SHOOTING_RANGE_TRIALS_REFILL", "SHOOTING_RANGE_TRIALS", amount),
									new Product().AddVirtualCurrency(currencyName, currencyType, price));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("shootingRangeTrialsBought" + shootingRangeType, "transaction", price);
		LogAppseeEvent("shootingRangeTrialsBought" + shootingRangeType, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("shootingRangeTrialsBought" + shootingRangeType);
	}
	
	/// <summary>
	/// Records one task change as an item named after the task, quantity 1, paid in the chosen
	/// currency; the task name is also appended to the external event names.
	/// </summary>
	private void OnDailyTaskChangeBought(bool currencyTypeIsSoft, int price, string dailyTaskName)
	{
		string currencyName = (currencyTypeIsSoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);
		
		SetTransactionParams(gameEvent, "DAILY_TASK_CHANGE_BOUGHT", TRANSACTION_TYPE_PURCHASE,
		                     new Product().AddItem(dailyTaskName, "DAILY_TASK_CHANGE", 1),
		                     new Product().AddVirtualCurrency(currencyName, currencyType, price));
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("dailyTaskChangeBought" + dailyTaskName, "transaction", price);
		LogAppseeEvent("dailyTaskChangeBought" + dailyTaskName, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("dailyTaskChangeBought" + dailyTaskName);
	}
	
	/// <summary>
	/// Records a fixed WEAPON_SWITCH item, quantity 1, paid in the chosen currency.
	/// </summary>
	private void OnWeaponTrialWeapnSwitched(bool currencyTypeIsSoft, int price)
	{
		string currencyName = (currencyTypeIsSoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		
		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);
		
		SetTransactionParams(gameEvent, "WEAPON_TRIAL_WEAPON_SWITCH", TRANSACTION_TYPE_PURCHASE,
		                     new Product().AddItem("WEAPON_SWITCH", "WEAPON_SWITCH", 1),
		                     new Product().AddVirtualCurrency(currencyName, currencyType, price));
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("weaponTrialWeapnSwitchedBought", "transaction", price);
		LogAppseeEvent("weaponTrialWeapnSwitchedBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("weaponTrialWeapnSwitchedBought");
	}

	/// <summary>
	/// The item's own currency flag picks the currency name, and GetItemCategory sorts it into
	/// WEAPON, UPGRADE, POWERUP or BOOST before the shared recorder runs.
	/// </summary>
	private void OnUserBoughtItem(GearItem item, string transactionSource)
	{
		string currencyName = item.CurrencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		_onUserBoughtItem(item.gearName, GetItemCategory(item), item.Price, currencyName, transactionSource);
	}

	/// <summary>
	/// Skins are reported under the unique key, with the literal category WEAPON_SKIN rather than
	/// the value GetItemCategory would produce.
	/// </summary>
	private void OnUserBoughtSkin(WeaponSkin item, string transactionSource)
	{
		string currencyName = (item.CurrencyTypeIsSoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		_onUserBoughtItem(item.uniqueKey, "WEAPON_SKIN", item.Price, currencyName, transactionSource);
	}

	/// <summary>
	/// Common recorder for single-item purchases: one unit of the item received, its price spent in
	/// the given currency, under the transaction name ITEM_BOUGHT.
	/// </summary>
	private void _onUserBoughtItem(string itemName, string itemCategory, int price, string currencyName, string transactionSource) 
	{
		string currencyType = GetCurrencyType(currencyName);
		GameEvent gameEvent = new GameEvent("transaction");
		// The source parameter is added before the basic and transaction parameters; it is the
		// only caller-supplied field besides item, category and price.
		gameEvent.AddParam("transactionSource", transactionSource);
		SetBasicParams(gameEvent);
		SetTransactionParams(gameEvent, "ITEM_BOUGHT", TRANSACTION_TYPE_PURCHASE,
									new Product().AddItem(itemName, itemCategory, 1), 
									new Product().AddVirtualCurrency(currencyName, currencyType, price));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("itemBought", "transaction", price);
		LogAppseeEvent("itemBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnItemBought_" + itemName);
	}

	/// <summary>
	/// Null goods are ignored without recording anything; an empty or null transaction name falls
	/// back to TRADABLE_GOODS_BOUGHT.
	/// </summary>
	private void OnUserBoughtTradableGoods(TradableGoods tradableGoods, string transactionSource, string transactionName) 
	{
		if (tradableGoods == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(transactionName))
		{
			transactionName = "TRADABLE_GOODS_BOUGHT";
		}

		GameEvent gameEvent = new GameEvent("transaction");
		gameEvent.AddParam("transactionSource", transactionSource);
		SetBasicParams(gameEvent);
		// Received items come from the goods pack and the spent side from its price, so a
		// real-money price is recorded in minor units while virtual prices are whole coins.
		Product productsReceived = VirtualGoodsPack2DDNAProduct(tradableGoods.Goods);
		Product productSpend = Price2DDNAProduct(tradableGoods.Price);

		SetTransactionParams(gameEvent, transactionName, TRANSACTION_TYPE_PURCHASE, productsReceived, productSpend);

		DDNA.Instance.RecordEvent(gameEvent);
		// The cast truncates the float price for Google Analytics, so a price of 4.99 is sent as
		// 4.
		LogGoogleAnalsEvent("tradableGoodsBought", "transaction", (long)tradableGoods.Price.Value);
		LogAppseeEvent("tradableGoodsBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnTradableGoodsBought_" + tradableGoods.Goods.PackName);
	}

	/// <summary>
	/// Records an instant upgrade delivery as one SKIP_DELIVERY item paid in the chosen currency.
	/// </summary>
	private void OnInstantUpgradeDeliveryBought(bool isCurrencySoft, int price)
	{
		string currencyName = (isCurrencySoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);

		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);

		SetTransactionParams(gameEvent, "INSTANT_UPGRADE_DELIVERY_BOUGHT", TRANSACTION_TYPE_PURCHASE,
		                     new Product().AddItem("INSTANT_UPGRADE", "SKIP_DELIVERY", 1),
		                     new Product().AddVirtualCurrency(currencyName, currencyType, price));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("instantUpgradeDeliveryBought", "transaction", price);
		LogAppseeEvent("instantUpgradeDeliveryBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("instantUpgradeDeliveryBought");
	}

	/// <summary>
	/// Records an instant PvP respawn as one SKIP_WAITING item paid in the chosen currency.
	/// </summary>
	private void OnPvPRespawnBought(bool isCurrencySoft, int price)
	{
		string currencyName = (isCurrencySoft) ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);

		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);

		SetTransactionParams(gameEvent, "PVP_RESPAWN_BOUGHT", 
									TRANSACTION_TYPE_PURCHASE,
									new Product().AddItem("INSTANT_RESPAWN", "SKIP_WAITING", 1),
									new Product().AddVirtualCurrency(currencyName, currencyType, price));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("instantPvPRespawnBought", "transaction", price);
		LogAppseeEvent("instantPvPRespawnBought", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("instantPvPRespawnBought");
	}

	/// <summary>
	/// The upgrade, not the weapon, supplies the currency flag, name, category and price; the
	/// weapon's gear name and the level only appear in the breadcrumb.
	/// </summary>
	private void OnUserBoughtUpgrade(GearItem item, GearItemUpgrade upgrade, int upgradeLevel) 
	{
		string currencyName = upgrade.currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string currencyType = GetCurrencyType(currencyName);
		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);
		SetTransactionParams(gameEvent, "ITEM_UPGRADE", TRANSACTION_TYPE_PURCHASE,
									new Product().AddItem(upgrade.name, GetItemCategory(upgrade), 1), 
									new Product().AddVirtualCurrency(currencyName, currencyType, upgrade.Price));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("itemUpgrade", "transaction", upgrade.Price);
		LogAppseeEvent("itemUpgrade", GameEvent2Dictionary(gameEvent));
		// The breadcrumb joins gear name and upgrade level, for example a gear named G at level 3
		// gives OnItemUpgraded_G_3.
		Breadcrumbs.Leave("OnItemUpgraded_" + item.gearName + "_" + upgradeLevel);
	}

	/// <summary>
	/// Abandons are recorded with mission context and kill count, and uploaded at once.
	/// </summary>
	private void OnMissionAbandoned(ChallengeMission mission)
	{
		// Shooting-range missions get the pvp prefix, so the event name becomes
		// pvpMissionAbandoned; every other type keeps missionAbandoned.
		string eventName = GetMissionEvenetName(mission.missionType, "missionAbandoned");
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);

		// -1 marks that no ScoreManager exists, so a real count of zero can be told apart from a
		// missing one.
		gameEvent.AddParam("killedEnemies", ScoreManager.Instance != null ? ScoreManager.Instance.KillCount : -1);

		// upload in case player quits the game
		DDNA.Instance.RecordEvent(gameEvent);
		DDNA.Instance.Upload();

		LogGoogleAnalsEvent(eventName, "mission", mission.MissionName);
		LogAppseeEvent(eventName, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnMissionAbandoned");
	}

	/// <summary>
	/// Records entry into a PvP lobby with both equipped weapons, control scheme, tutorial state
	/// and league, then mirrors a subset to Answers, Google Analytics, Appsee and Breadcrumbs.
	/// </summary>
	private void OnPvPSniperMissionLobbyEntered(string leagueName)
	{
		string eventName = "pvpSniperMissionLobbyEntered";
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);

		// DeltaDNA: it is assumed that the weapon exchange must have already already happened
		WeaponItem currentWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
		// If the primary weapon is stronger it is reported as the current weapon and the secondary
		// as the second one; for example powers 40 and 55 put the 55 weapon in the current slot.
		WeaponItem weaponToExchange = EquipmentManager.Instance.GetPrimaryWeapon();
		if (weaponToExchange != null && weaponToExchange.WeaponPower > currentWeapon.WeaponPower)
		{
			WeaponItem tmpwItem = currentWeapon;
			currentWeapon = weaponToExchange;
			weaponToExchange = tmpwItem;
		}

		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams.Add("currentWeaponName", (currentWeapon == null) ? "UNDEFINED" : currentWeapon.gearName);
		eventParams.Add("currentWeaponPower", (currentWeapon == null) ? -1 : currentWeapon.WeaponPower);
		eventParams.Add("currentWeaponMaxPower", (currentWeapon == null) ? -1 : currentWeapon.MaxWeaponPower);
		eventParams.Add("secondWeaponName", (weaponToExchange == null) ? "UNDEFINED" : weaponToExchange.gearName);
		eventParams.Add("secondWeaponPower", (weaponToExchange == null) ? -1 : weaponToExchange.WeaponPower);
		eventParams.Add("secondWeaponMaxPower", (weaponToExchange == null) ? -1 : weaponToExchange.MaxWeaponPower);
		eventParams.Add("gameControlsType", GetGameControlsType(UserPreferences.currentControlsType));
		eventParams.Add("isTutorial", !TutorialManager.TutorialPassed());
		eventParams.Add("league", leagueName);
		
		foreach (KeyValuePair<string, object> param in eventParams)
		{
			gameEvent.AddParam(param.Key, param.Value);
		}

		// Recorded before the copies are built so the dictionary read next includes the pvpScore
		// value that SetBasicParams added.
		DDNA.Instance.RecordEvent(gameEvent);
        {
            // The event's parameter dictionary is read back so the Answers and Appsee copies use
            // exactly the values DeltaDNA received.
            var eventProps = GameEvent2Dictionary(gameEvent);

            eventName = "pvpSniperMissionLobbyEntered";
            eventParams = new Dictionary<string, object>();
            eventParams.Add("league", leagueName);
            // Depends on SetBasicParams having run with the persistent object present; otherwise
            // the event has no pvpScore entry to read.
            eventParams.Add("pvpScore", (int)eventProps["pvpScore"]);
            Answers.LogCustom(eventName, eventParams);

            LogGoogleAnalsEvent("pvpSniperMissionLobbyEntered", "league", leagueName);
            LogAppseeEvent("pvpSniperMissionLobbyEntered", eventProps);
            Breadcrumbs.Leave("pvpSniperMissionLobbyEntered");
        }
	}

	/// <summary>
	/// Records the PvP match start with mission parameters, bot count and waiting time, uploads
	/// immediately, and sends a reduced copy with pvpScore to Answers.
	/// </summary>
	private void OnPvPSniperMissionStarted(int numBots, int awaitingTimeSecs)
	{
		string eventName = "pvpSniperMissionStarted";
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		gameEvent.AddParam("numBots", numBots);
		gameEvent.AddParam("awaitingTime", awaitingTimeSecs);

		DDNA.Instance.RecordEvent(gameEvent);
		// Immediate upload so the start of a match reaches DeltaDNA even if the session ends
		// during play.
		DDNA.Instance.Upload();

        // Mission name, world and type are read back from the recorded event instead of
        // recomputed, so every service sees the same values.
        Dictionary<string, object> gameEventDictionary = GameEvent2Dictionary(gameEvent);

        eventName = "pvpSniperMissionStarted";
        var eventParams = new Dictionary<string, object>();
        eventParams.Add("numBots", numBots);
        eventParams.Add("awaitingTime", awaitingTimeSecs);
        eventParams.Add("pvpScore", (int)gameEventDictionary["pvpScore"]);
        Answers.LogCustom(eventName, eventParams);

		// The mission name comes from GetMissionParamsDict and is unavailable when no current
		// mission is set.
		LogGoogleAnalsEvent("pvpSniperMissionStarted", "mission", (string)gameEventDictionary["missionName"]);
		LogAppseeEvent("pvpSniperMissionStarted", gameEventDictionary);
		Breadcrumbs.Leave("pvpSniperMissionStarted_" + (string)gameEventDictionary["missionWorld"] + "_" + (string)gameEventDictionary["missionType"]);
	}

	/// <summary>
	/// Same shape as the match start: mission parameters plus the reason, an immediate upload, then
	/// copies with pvpScore to Answers and the mission name to Google Analytics.
	/// </summary>
	private void OnPvPSniperMissionAbandoned(string reason)
	{
		string eventName = "pvpSniperMissionAbandoned";
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		gameEvent.AddParam("reason", reason);

		DDNA.Instance.RecordEvent(gameEvent);
		DDNA.Instance.Upload();

		Dictionary<string, object> gameEventDictionary = GameEvent2Dictionary(gameEvent);

		eventName = "pvpSniperMissionAbandoned";
		var eventParams = new Dictionary<string, object>();
		eventParams.Add("reason", reason);
		eventParams.Add("pvpScore", (int)gameEventDictionary["pvpScore"]);
		Answers.LogCustom(eventName, eventParams);

		LogGoogleAnalsEvent("pvpSniperMissionAbandoned", "mission", (string)gameEventDictionary["missionName"]);
		LogAppseeEvent("pvpSniperMissionAbandoned", gameEventDictionary);
		Breadcrumbs.Leave("pvpSniperMissionAbandoned_" + (string)gameEventDictionary["missionWorld"] + "_" + (string)gameEventDictionary["missionType"]);
	}

	/// <summary>
	/// Records the match result with ranking position, kills, deaths and the rewards converted into
	/// a DeltaDNA product, then uploads at once.
	/// </summary>
	private void OnPvPSniperMissionFinished(VirtualGoodsPack rewards, int position, int kills, int deaths)
	{
		string eventName = "pvpSniperMissionCompleted";
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		Product gearProduct = VirtualGoodsPack2DDNAProduct(rewards);
		gameEvent.AddParam("rankingPosition", position);
		gameEvent.AddParam("killCount", kills);
		gameEvent.AddParam("deathsCount", deaths);
		// The reward is a nested parameter object named PvPMatchRewards whose products list the
		// gear, skins and currency from the pack.
		gameEvent.AddParam("reward",
			new Params()
				.AddParam("rewardName", "PvPMatchRewards")
				.AddParam("rewardProducts", gearProduct)
		);
		
		DDNA.Instance.RecordEvent(gameEvent);
		DDNA.Instance.Upload();

		Dictionary<string, object> gameEventDictionary = GameEvent2Dictionary(gameEvent);

		eventName = "pvpSniperMissionCompleted";
		var eventParams = new Dictionary<string, object>();
		eventParams.Add("rankingPosition", position);
		eventParams.Add("killCount", kills);
		eventParams.Add("deathsCount", deaths);
		eventParams.Add("pvpScore", (int)gameEventDictionary["pvpScore"]);
		Answers.LogCustom(eventName, eventParams);

		LogGoogleAnalsEvent("pvpSniperMissionCompleted", "mission", (string)gameEventDictionary["missionName"]);
		LogAppseeEvent("pvpSniperMissionCompleted", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("pvpSniperMissionCompleted_" + (string)gameEventDictionary["missionWorld"] + "_" + (string)gameEventDictionary["missionType"]);
	}

	/// <summary>
	/// Records a completed mission with performance data and the earned soft-currency reward,
	/// uploads immediately, and resets the progress checkpoint counter for the next mission.
	/// </summary>
	private void OnMissionCompleted(ChallengeMission mission, float reward, float fps, float minFrameTime, float maxFrameTime)
	{
		string eventName = GetMissionEvenetName(mission.missionType, "missionCompleted");
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);

		// For shooting ranges the passed reward is replaced by the range score, and either a
		// points score or a time score is added depending on the range scene type.
		if (mission.missionType == ChallengeMission.Type.shootingRange)
		{
			reward = ShootingRangeScore.ActiveInstance.Score;
			// Assumes the mission scene of a shooting-range mission is a
			// ShootingRangeMissionScene; the cast yields null for any other scene type.
			if ((mission.missionScene as ShootingRangeMissionScene).missionType == ShootingRangeMissionScene.Type.points)
			{
				gameEvent.AddParam("shootingRangePointsScore", (int)ShootingRangeScore.ActiveInstance.Score);
			}
			else
			{
				// The timer value is turned into whole milliseconds, for example 12.345 seconds
				// becomes 12345.
				gameEvent.AddParam("shootingRangeTimeScore", (int)(MissionTimer.ActiveInstance.Time * 1000));
			}

			gameEvent.AddParam("friendsCount", FacebookManager.Instance.FriendsCount);
		}

		// Health is rounded to the nearest integer, or -1 when no health component exists.
		gameEvent.AddParam("playerHealth", (PlayerManager.instance.playerHealth != null) ? Mathf.RoundToInt(PlayerManager.instance.playerHealth.HealthValue)  : -1);
		gameEvent.AddParam("fps", fps);
		// Frame times are scaled from seconds to milliseconds, so 0.016 becomes 16.
		gameEvent.AddParam("frameMinTime", minFrameTime* 1000f);
		gameEvent.AddParam("frameMaxTime", maxFrameTime * 1000f);
		// The reward is rounded up to whole soft currency, so 12.2 gold is recorded as 13.
		gameEvent.AddParam("reward",
			new Params()
				.AddParam("rewardName", SOFT_CURRENCY_NAME)
				.AddParam("rewardProducts", new Product().AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), Mathf.CeilToInt(reward)))
		);
		// Skill is scaled by 100 and floored, so a skill of 0.756 is recorded as 75; the same
		// scaling is used in every event carrying playerSkill.
		gameEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));

		DDNA.Instance.RecordEvent(gameEvent);
		DDNA.Instance.Upload();

		LogGoogleAnalsEvent(eventName, "mission", (string)GameEvent2Dictionary(gameEvent)["missionName"]);
		LogAppseeEvent(eventName, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("missionCompleted_" + mission.missionSet + "_" + mission.missionType + "_" + mission.missionIndex);

        // Progress checkpoints restart at 1 on the next mission because OnMissionProgress
        // pre-increments this counter.
        checkpointIndex = 0;
	}

	/// <summary>
	/// Asks Google Play Games for player statistics asynchronously and records a playerStats event
	/// only if at least one statistic is present; the sender's place name is attached as
	/// sourcePlace.
	/// </summary>
	private void OnAndroidPlayerStats(string sentFrom) {
		GooglePlayGames.PlayGamesPlatform.Instance.GetPlayerStats((rc, stats) => {
			// Accepts Success and any lower status code; a higher code or invalid stats only
			// produces an error log and no event.
			if (rc <= GooglePlayGames.BasicApi.CommonStatusCodes.Success && stats.Valid) {
				bool reportEvent = false;
				GameEvent gameEvent = new GameEvent("playerStats");
				if (stats.HasAvgSessonLength()) {
					gameEvent.AddParam("psAvgSessonLength", stats.AvgSessonLength);
					reportEvent = true;
				}

				if (stats.HasChurnProbability()) {
					gameEvent.AddParam("psChurnProbability", stats.ChurnProbability);
					reportEvent = true;
				}

				if (stats.HasDaysSinceLastPlayed()) {
					gameEvent.AddParam("psDaysSinceLastPlayed", stats.DaysSinceLastPlayed);
					reportEvent = true;
				}

				if (stats.HasNumberOfPurchases()) {
					gameEvent.AddParam("psNumberOfPurchases", stats.NumberOfPurchases);
					reportEvent = true;
				}

				if (stats.HasNumberOfSessions()) {
					gameEvent.AddParam("psNumberOfSessions", stats.NumberOfSessions);
					reportEvent = true;
				}

				if (stats.HasSessPercentile()) {
					gameEvent.AddParam("psSessPercentile", stats.SessPercentile);
					reportEvent = true;
				}

				if (stats.HasSpendPercentile()) {
					gameEvent.AddParam("psSpendPercentile", stats.SpendPercentile);
					reportEvent = true;
				}

	  			// Spend probability has no presence check of its own, so a negative value is
	  			// treated as absent and a value of 0 or more counts.
	  			if (stats.SpendProbability >= 0f) {
		  			gameEvent.AddParam("psSpendProbability", stats.SpendProbability);
		  			reportEvent = true;
	  			}

				// An event with no statistics is dropped, so sourcePlace alone is never sent.
				if (reportEvent) {
					gameEvent.AddParam("sourcePlace", sentFrom);
					DDNA.Instance.RecordEvent(gameEvent);
				}
			} else {
				DDebug.LogError("GPG Player Stats error nr: " + rc, LogTags.defaultTag);
			}
		});
	}

	/// <summary>
	/// Records a failure with mission context, reason, kills and performance data, uploads
	/// immediately and resets the checkpoint counter.
	/// </summary>
	private void OnMissionFailed(ChallengeMission mission, string reason, float fps, float minFrameTime, float maxFrameTime) 
	{
		// Unlike start, complete and abandon, the failure event name is not given the pvp prefix
		// for shooting ranges.
		GameEvent gameEvent = new GameEvent("missionFailed");
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		gameEvent.AddParam("terminationReason", reason);
		gameEvent.AddParam("killedEnemies", ScoreManager.Instance != null ? ScoreManager.Instance.KillCount : -1);
		gameEvent.AddParam("fps", fps);
		gameEvent.AddParam("frameMinTime", minFrameTime * 1000f);
		gameEvent.AddParam("frameMaxTime", maxFrameTime * 1000f);
		gameEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));

		DDNA.Instance.RecordEvent(gameEvent);
		DDNA.Instance.Upload();

		LogGoogleAnalsEvent("missionFailed", "mission", (string)GameEvent2Dictionary(gameEvent)["missionName"]);
		LogAppseeEvent("missionFailed", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnMissionFailed_" + mission.missionSet + "_" + mission.missionType + "_" + mission.missionIndex + "_" + reason);

        // Reset checkpoint index to zero
        checkpointIndex = 0;
	}

	/// <summary>
	/// Records a mission start with mission context and player skill; the event name gets the pvp
	/// prefix for shooting ranges.
	/// </summary>
	private void OnMissionStarted(ChallengeMission mission)
	{
		string eventName = GetMissionEvenetName(mission.missionType, "missionStarted");
		GameEvent gameEvent = new GameEvent(eventName);
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		gameEvent.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));

		DDNA.Instance.RecordEvent(gameEvent);

        // Uploads at once only when the current mission is set to log progress, so the start
        // reaches DeltaDNA before the checkpoint events that follow.
        if (ChallengeBalance.instance && ChallengeBalance.instance.currentMission && ChallengeBalance.instance.currentMission.logMissionProgress)
        {
            DDNA.Instance.Upload();
        }

		LogGoogleAnalsEvent(eventName, "mission", (string)GameEvent2Dictionary(gameEvent)["missionName"]);
		LogAppseeEvent(eventName, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave(eventName + "_" + mission.missionSet + "_" + mission.missionType + "_" + mission.missionIndex);
	}

	/// <summary>
	/// Records the mission the player picked, with the same mission parameters as the start event,
	/// without forcing an upload.
	/// </summary>
	private void OnMissionSelected(ChallengeMission mission)
	{
		GameEvent gameEvent = new GameEvent("missionSelected");
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("missionSelected", "mission", (string)GameEvent2Dictionary(gameEvent)["missionName"]);
		LogAppseeEvent("missionSelected", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnMissionSelected_" + mission.missionSet + "_" + mission.missionType + "_" + mission.missionIndex);
	}

	/// <summary>
	/// Records the new rank and its rewards as a nested reward object; the rank name itself is the
	/// Google Analytics action.
	/// </summary>
	private void OnLevelUp(string rankName, VirtualGoodsPack rewards)
	{
		GameEvent gameEvent = new GameEvent("levelUp");
		SetBasicParams(gameEvent);
		Product gearProduct = VirtualGoodsPack2DDNAProduct(rewards);
		gameEvent.AddParam("levelUpName", rankName)
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", "levelUpRewards")
					.AddParam("rewardProducts", gearProduct)
			);

		DDNA.Instance.RecordEvent(gameEvent);
		// No value argument, so the Google Analytics event is sent without a value.
		LogGoogleAnalsEvent(rankName, "levelUp");
		LogAppseeEvent("levelUp", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnLevelUp_" + rankName);
	}

	/// <summary>
	/// Both currency amounts default to 0 and are always added to the product, even when zero; this
	/// handler sends nothing to Google Analytics.
	/// </summary>
	private void OnBonus(string bonusName, int softCurrency = 0, int hardCurrency = 0)
	{
		// The product lists hard currency before soft currency; CeilToInt leaves the integer
		// amounts unchanged.
		Product currencyReward = new Product();
		currencyReward.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), Mathf.CeilToInt(hardCurrency));
		currencyReward.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), Mathf.CeilToInt(softCurrency));

		GameEvent gameEvent = new GameEvent("bonus");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("bonusName", bonusName)
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", CURRENCY_NAME)
					.AddParam("rewardProducts", currencyReward)
			);
		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent("bonus", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnBonus_" + bonusName);
	}

	/// <summary>
	/// Records a bonus whose content is a goods pack; the bonus name becomes the Google Analytics
	/// action.
	/// </summary>
	private void OnVirtualGoodsBonus(string bonusName, VirtualGoodsPack rewards)
	{
		Product gearProduct = VirtualGoodsPack2DDNAProduct(rewards);

		GameEvent gameEvent = new GameEvent("bonus");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("bonusName", bonusName)
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", "bonusReward")
					.AddParam("rewardProducts", gearProduct)
			);
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(bonusName, "bonus");
		LogAppseeEvent("bonus", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnBonus_" + bonusName);
	}

	/// <summary>
	/// The flag picks the currency name, which also serves as the reward name; the bonus name is
	/// fixed as Currency bonus.
	/// </summary>
	private void OnCurrencyBonus(bool currencyTypeIsSoft, int bonus)
	{
		string currencyType = currencyTypeIsSoft ? SOFT_CURRENCY_NAME : HARD_CURRENCY_NAME;
		string amountType = GetCurrencyType(currencyType);

		Product currencyReward = new Product();
		currencyReward.AddVirtualCurrency(currencyType, amountType, bonus);

		GameEvent gameEvent = new GameEvent("bonus");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("bonusName", "Currency bonus")
		.AddParam("reward",
			new Params()
				.AddParam("rewardName", currencyType)
				.AddParam("rewardProducts", currencyReward)
		);
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("currencyBonus", "bonus", bonus);
		LogAppseeEvent("currencyBonus", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnCurrencyBonus");
	}

	/// <summary>
	/// Records a crate purchase as a transaction named after the crate type, pairing the pack
	/// contents with the crate price.
	/// </summary>
	private void OnCrateBought(string crateType, TradableGoods tradableGoods)
	{
		Product gearProduct = VirtualGoodsPack2DDNAProduct(tradableGoods.Goods);
		Product currencyProduct = Price2DDNAProduct(tradableGoods.Price);

		GameEvent gameEvent = new GameEvent("transaction");
		SetBasicParams(gameEvent);

		// The crate type is the transaction name here, unlike other purchases that use fixed
		// names.
		SetTransactionParams(gameEvent, crateType, TRANSACTION_TYPE_PURCHASE, gearProduct, currencyProduct);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(crateType, "transaction", (long)tradableGoods.Price.Value);
		LogAppseeEvent(crateType, GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnCrateBought_" + crateType);
	}

	/// <summary>
	/// Records a completed daily task by name; the task name is also the Google Analytics action.
	/// </summary>
	private void OnDailyTaskCompleted(string taskName)
	{
		GameEvent gameEvent = new GameEvent("taskCompleted");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("taskName", taskName);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(taskName, "taskCompleted");
		LogAppseeEvent("OnDailyTaskCompleted", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnDailyTaskCompleted");
	}

	/// <summary>
	/// Reward claims for daily tasks are recorded as bonus events named dailyTask with the task
	/// name and the converted goods pack.
	/// </summary>
	private void OnDailyTaskRewardClaimed(string taskName, VirtualGoodsPack goodsPack)
	{
		Product gearProduct = VirtualGoodsPack2DDNAProduct(goodsPack);

		GameEvent gameEvent = new GameEvent("bonus");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("bonusName", "dailyTask")
			.AddParam("taskName", taskName)
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", "DailyTaskRewards")
					.AddParam("rewardProducts", gearProduct)
			);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("dailyTask", "bonus");
		LogAppseeEvent("OnDailyTaskRewardClaimed", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnDailyTaskRewardClaimed");
	}

	/// <summary>
	/// Eagles are recorded as hard currency and coins as soft currency, both always present in the
	/// product even when zero.
	/// </summary>
	private void OnAchievementClaimed(string achievementName, int eagles, int coins)
	{
		Product gearProduct = new Product();
		gearProduct.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), eagles);
		gearProduct.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), coins);

		GameEvent gameEvent = new GameEvent("bonus");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("bonusName", "achievement")
			.AddParam("taskName", achievementName)
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", CURRENCY_NAME)
					.AddParam("rewardProducts", gearProduct)
			);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("OnAchievementClaimed", "bonus");
		LogAppseeEvent("OnAchievementClaimed", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnAchievementClaimed");
	}

	/// <summary>
	/// Social events carry no basic player parameters; the platform defaults to FACEBOOK when the
	/// caller leaves it out.
	/// </summary>
	private void OnSocialActivity(string type, string platform = "FACEBOOK") 
	{
		GameEvent gameEvent = new GameEvent("social");
		gameEvent.AddParam("socialPlatform", platform);
		gameEvent.AddParam("socialType", type);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("OnSocialActivity_" + type, "social");
		LogAppseeEvent("OnSocialActivity", GameEvent2Dictionary(gameEvent));
	}

	/// <summary>
	/// Records a Facebook login with the client version; empty or null alias and user ID are
	/// replaced by notSet so both parameters are always present.
	/// </summary>
	private void OnFacebookConnect(string username, string userID)
	{
		GameEvent gameEvent = new GameEvent("socialConnect");
		gameEvent.AddParam("socialPlatform", "FACEBOOK");
		gameEvent.AddParam("clientVersion", _clientVersion);

		// The alias is sent only when non-empty; otherwise notSet is sent in its place.
		if (!string.IsNullOrEmpty(username))
		{
			gameEvent.AddParam("socialAlias", username);
		}
		else
		{
			gameEvent.AddParam("socialAlias", "notSet");
		}

		if (!string.IsNullOrEmpty(userID))
		{
			gameEvent.AddParam("connectedUserID", userID);
		}
		else
		{
			gameEvent.AddParam("connectedUserID", "notSet");
		}

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("OnLoggedToFacebook", "social");
		LogAppseeEvent("OnLoggedToFacebook", GameEvent2Dictionary(gameEvent));
	}

	private void OnFacebookLinkError() 
	{
		Answers.LogCustom("FB Link Error");
	}

	/// <summary>
	/// Records a Firebase sign-in in the same socialConnect shape as Facebook, with a fixed alias
	/// of none and notSet for an empty user ID.
	/// </summary>
	private void OnFirebaseConnect(string userID)
	{
		GameEvent gameEvent = new GameEvent("socialConnect");
		gameEvent.AddParam("socialPlatform", "FIREBASE");
		gameEvent.AddParam("clientVersion", _clientVersion);
		gameEvent.AddParam("socialAlias", "none");
		
		if (!string.IsNullOrEmpty(userID))
		{
			gameEvent.AddParam("connectedUserID", userID);
		}
		else
		{
			gameEvent.AddParam("connectedUserID", "notSet");
		}
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent("OnLoggedToFirebase", GameEvent2Dictionary(gameEvent));
	}

	/// <summary>
	/// Records an invite with fixed tracking and recipient values; only the invite type varies,
	/// defaulting to FACEBOOK.
	/// </summary>
	private void OnInvitesSent(string inviteType = "FACEBOOK")
	{
		GameEvent gameEvent = new GameEvent("inviteSent");
		gameEvent.AddParam("inviteType", inviteType)
			.AddParam("uniqueTracking", "NOT_SET")
			.AddParam("recipients", new Dictionary<string, object>[] {
				new Dictionary<string, object>() {
					{"recipientID", "unknownID"}
				}
			});

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("OnInvitesSent", "social");
		LogAppseeEvent("OnInvitesSent", GameEvent2Dictionary(gameEvent));
	}

	/// <summary>
	/// Records a share reward as hard currency, rounded up, under the socialReward event; the
	/// caller's reward name is the Google Analytics action.
	/// </summary>
	private void OnFacebookShare(string rewardName, int eaglesForShare)
	{
		Product hardCurrencyReward = new Product();
		hardCurrencyReward.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), Mathf.CeilToInt(eaglesForShare));

		GameEvent gameEvent = new GameEvent("socialReward");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("socialPlatform", "FACEBOOK")
			.AddParam("reward",
				new Params()
					.AddParam("rewardName", CURRENCY_NAME)
					.AddParam("rewardProducts", hardCurrencyReward)
			);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(rewardName, "eaglesForShareReward", eaglesForShare);
		LogAppseeEvent("eaglesForShareReward", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnFacebookShare");
	}

	/// <summary>
	/// Shared by purchase and restore: records a DeltaDNA transaction with receipt data and sends
	/// the price to Google Analytics, Appsee, AppsFlyer, Answers and Breadcrumbs.
	/// </summary>
	private void PurchaseTransaction(PMProductInfo productInfo, IAPTransactionData transactionData, string transactionName)
	{
		GameEvent gameEvent = new GameEvent("transaction");
		// Kept as the raw float for Google Analytics, AppsFlyer and Answers, while the DeltaDNA
		// product gets the minor-unit value from Price2DDNAProduct.
		float price = productInfo.TradableGoods.Price.Value;

		// For a real-money price of 4.99 in a currency other than yen, the spent product records
		// 499.
		Product productSpend = Price2DDNAProduct(productInfo.TradableGoods.Price);
		Product productsReceived = VirtualGoodsPack2DDNAProduct(productInfo.TradableGoods.Goods);
		
		gameEvent.AddParam("transactionReceipt", transactionData.receipt);
		// Transaction IDs longer than 72 characters are cut to their first 72; shorter ones are
		// sent unchanged.
		gameEvent.AddParam("transactionID", transactionData.transactionID.Length <= 72 ? transactionData.transactionID : transactionData.transactionID.Substring(0, 72));
		gameEvent.AddParam("transactionSource", transactionData.transactionSource);
		// An empty or null reason is sent as notApplied so the parameter is always filled.
		gameEvent.AddParam("transactionReason", !string.IsNullOrEmpty(transactionData.transactionReason) ? transactionData.transactionReason : "notApplied");
		gameEvent.AddParam("transactionServer", "GOOGLE");
		gameEvent.AddParam("transactionReceiptSignature", transactionData.receiptSignature);
		SetBasicParams(gameEvent);
		SetTransactionParams(gameEvent, transactionName, TRANSACTION_TYPE_PURCHASE, productsReceived, productSpend);
		gameEvent.AddParam("productID", productInfo.productID);
		DDNA.Instance.RecordEvent(gameEvent);

		// Tax and shipping are sent as zero; the tab type string is the product category.
		googleAnalytics.LogTransaction(
			productInfo.productID,
			PMPurchaseController.TabType2String(productInfo.tabType),
			price,
			0f,
			0f,
			productInfo.TradableGoods.Price.CurrencyCode
		);
		
		LogAppseeEvent(transactionName, GameEvent2Dictionary(gameEvent));

		// The float price goes through decimal so AppsFlyer receives it as invariant-culture text.
		LogAppsFlyerPurchase(
			(decimal)price,
			productInfo.TradableGoods.Price.CurrencyCode,
			PMPurchaseController.TabType2String(productInfo.tabType),
			productInfo.productID
		);

		Answers.LogPurchase((decimal)price, productInfo.TradableGoods.Price.CurrencyCode, true, productInfo.name,
			PMPurchaseController.TabType2String(productInfo.tabType), productInfo.productID);
		Breadcrumbs.Leave(transactionName + "_" + productInfo.productID);
	}

	/// <summary>
	/// A successful purchase also turns off interstitial ads in the user preferences; a restore
	/// leaves that setting alone.
	/// </summary>
	private void OnProductPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		PurchaseTransaction(productInfo, transactionData, "IAP_PURCHASE");
		// Persists through UserPreferences, so the change outlives this session.
		UserPreferences.ShowInterstitials = false;
	}

	/// <summary>
	/// Restores use the same recording path under the IAP_RESTORE transaction name.
	/// </summary>
	private void OnProductRestored(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		PurchaseTransaction(productInfo, transactionData, "IAP_RESTORE");
	}

	/// <summary>
	/// Bridges the activateBonus event, which carries a gear item, to the string overload.
	/// </summary>
	private void OnPowerUpUsed(GearItem item)
	{
		OnPowerUpUsed(item.gearName);
	}

	/// <summary>
	/// Needs ChallengeBalance.instance and its current mission to be set; the PvP flag is true only
	/// for pvp_sniper missions.
	/// </summary>
	private void OnPowerUpUsed(string powerupName)
	{
		// The current mission is read directly, with no null fallback unlike GetMissionParamsDict.
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;
		bool isPvpMission = (currentMission.missionType == ChallengeMission.Type.pvp_sniper);
		GameEvent gameEvent = new GameEvent("powerUpUsed");
		SetBasicParams(gameEvent);
		gameEvent
			.AddParam("isPvP", isPvpMission)
			.AddParam("powerUpName", powerupName)
			.AddParam("missionName", currentMission.MissionName)
			.AddParam("missionType", currentMission.MissionTypeName);

		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent("powerUpUsed", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("powerUpUsed_" + powerupName);
	}

	/// <summary>
	/// Records which option changed and how, plus a snapshot of controls type, sound state,
	/// graphics quality and swipe sensitivity after the change.
	/// </summary>
	private void OnSettingsChanged(string option, string action)
	{
		GameEvent gameEvent = new GameEvent("options");
		SetBasicParams(gameEvent);
		gameEvent
			.AddParam("option", option)
			.AddParam("action", action)
			.AddParam("gameControlsType", GetGameControlsType(UserPreferences.currentControlsType))
			.AddParam("gameFXSounds", AreFXSoundsON())
			.AddParam("gameGraphicsQuality", (int)QualityController.GetQuality())
			.AddParam("gameSwipeSensitivity", GetSwipeSensitivity());

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(option, "options");
		LogAppseeEvent("options", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnSettingsChanged_" + option + "_" + action);
	}

	/// <summary>
	/// The outcome is converted to its uppercase string once for DeltaDNA and again as the Google
	/// Analytics action.
	/// </summary>
	private void OnGameRateResult(ActionResult result)
	{
		GameEvent gameEvent = new GameEvent("rateResult");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("actionResult", ActionResult2String(result));

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(ActionResult2String(result), "rateResult");
		LogAppseeEvent("rateResult", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnGameRateResult_" + result);
	}

	/// <summary>
	/// A parameterless promo end event carrying only the basic player parameters.
	/// </summary>
	private void OnCurrencyPromoTerminated()
	{
		GameEvent gameEvent = new GameEvent("currencyPromoTerminated");
		SetBasicParams(gameEvent);

		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent("currencyPromoTerminated", "currencyPromoTerminated");
		LogAppseeEvent("currencyPromoTerminated", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnCurrencyPromoTerminated");
	}

	/// <summary>
	/// Records the player's response to a currency promo as its uppercase result string.
	/// </summary>
	private void OnCurrencyPromoResult(ActionResult result)
	{
		GameEvent gameEvent = new GameEvent("currencyPromoResult");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("actionResult", ActionResult2String(result));
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(ActionResult2String(result), "currencyPromoResult");
		LogAppseeEvent("currencyPromoResult", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnCurrencyPromoResult_" + result);
	}
	
	/// <summary>
	/// Records a shortfall with amount, currency name, currency type and the reason for the
	/// request; the reason is also the Google Analytics action.
	/// </summary>
	private void OnShortOnCurrency(bool isCurrencySoft, int amount, string requestReason)
	{
		GameEvent gameEvent = new GameEvent("shortOnCurrency");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("virtualCurrencyAmount", amount);
		// Uses the bool overloads, so soft gives GOLD with GRIND and hard gives EAGLES with
		// PREMIUM.
		gameEvent.AddParam("virtualCurrencyName", GetCurrencyName(isCurrencySoft));
		gameEvent.AddParam("virtualCurrencyType", GetCurrencyType(isCurrencySoft));
		gameEvent.AddParam("currencyRequestReason", requestReason);
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(requestReason, "shortOnCurrency", (long)amount);
		LogAppseeEvent("shortOnCurrency", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnShortOnCurrency_" + requestReason);
	}
	
	/// <summary>
	/// Also fired from ProcessEngageResponse with a failed result when no weapon could be picked
	/// for a special offer.
	/// </summary>
	private void OnSpecialOfferResult(ActionResult result)
	{
		GameEvent gameEvent = new GameEvent("specialPromoResult");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("actionResult", ActionResult2String(result));
		
		DDNA.Instance.RecordEvent(gameEvent);
		LogGoogleAnalsEvent(ActionResult2String(result), "specialPromoResult");
		LogAppseeEvent("specialPromoResult", GameEvent2Dictionary(gameEvent));
		Breadcrumbs.Leave("OnSpecialOfferResult_" + result);
	}

	/// <summary>
	/// Turns Adjust attribution into an adjustAttribution event, adding each attribution field only
	/// when it is non-empty.
	/// </summary>
	private void OnAdjustResponse(AdjustAttribution responseData)
	{
		// Attribution arriving before the SDK has started is dropped, not queued.
		if (DDNA.Instance == null || !DDNA.Instance.HasStarted)
		{
			return;
		}

		GameEvent gameEvent = new GameEvent("adjustAttribution");
		// The channel joins network and campaign with an arrow, for example network N and campaign
		// C give N -> C; an empty network becomes unknown campaign -> C.
		gameEvent.AddParam("acquisitionChannel", (!string.IsNullOrEmpty(responseData.network) ? responseData.network : "unknown campaign") + " -> " + responseData.campaign);

		if (!string.IsNullOrEmpty(responseData.adgroup))
			gameEvent.AddParam("adjAttrAdgroup", responseData.adgroup);
		if (!string.IsNullOrEmpty(responseData.campaign))
			gameEvent.AddParam("adjAttrCampaign ", responseData.campaign);
		if (!string.IsNullOrEmpty(responseData.creative))
			gameEvent.AddParam("adjAttrCreative", responseData.creative);
		if (!string.IsNullOrEmpty(responseData.network))
			gameEvent.AddParam("adjAttrNetwork", responseData.network);
		if (!string.IsNullOrEmpty(responseData.trackerName))
			gameEvent.AddParam("adjAttrTrackerName", responseData.trackerName);
		if (!string.IsNullOrEmpty(responseData.trackerToken))
			gameEvent.AddParam("adjAttrTrackerToken", responseData.trackerToken);
		if (!string.IsNullOrEmpty(responseData.creative))
			gameEvent.AddParam("adjAttrCreative ", responseData.creative);
		if (!string.IsNullOrEmpty(_clientVersion))
			gameEvent.AddParam("clientVersion", _clientVersion);

		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent("adjustAttribution", GameEvent2Dictionary(gameEvent));
	}

	/// <summary>
	/// Records an opened notification with its ID, whether it launched the app, its name and the
	/// client version; no basic player parameters are added.
	/// </summary>
	private void OnNotificationOpened(int id, bool launchedApp, string name)
	{
		GameEvent gameEvent = new GameEvent("notificationOpened")
			.AddParam("notificationId", id)
			.AddParam("notificationLaunch", launchedApp)
			.AddParam("notificationName", name)
			.AddParam("clientVersion", _clientVersion);

		DDNA.Instance.RecordEvent(gameEvent);
        Breadcrumbs.Leave("OnNotificationOpened_");
    }

	/// <summary>
	/// Records the genuineness status string with the basic player parameters.
	/// </summary>
	private void OnApplicationGenuine(string status)
	{
		GameEvent gameEvent = new GameEvent("applicationGenuine");

		SetBasicParams(gameEvent);
		gameEvent.AddParam("genuineStatus", status);

		DDNA.Instance.RecordEvent(gameEvent);
	}

	/// <summary>
	/// Only failures whose message contains one of the two verification phrases are recorded; all
	/// other purchase failures are ignored here.
	/// </summary>
	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
	{
		// Plain substring checks, so the phrases must match the sender's text exactly, including
		// case and the trailing space of the second one.
		if (message.Contains("Iap verification failed.") || message.Contains("Iap server verification failed. "))
		{
			GameEvent gameEvent = new GameEvent("iapVerificationError");
			SetBasicParams(gameEvent);

			//NOTE: for debugging purposes of old android analytics server prefix, pass "state" parameter with message and product ID
			gameEvent.AddParam("state", "product: \"" + productID + "\", source: " + transactionData.transactionSource +
										". Fail message: \"" + message + "\". Reason: \"" + transactionData.transactionReason +
										"\". Transaction ID: \"" + transactionData.transactionID + "\"");
			gameEvent.AddParam("transactionReceiptSignature", transactionData.receiptSignature);
			DDNA.Instance.RecordEvent(gameEvent);
			Breadcrumbs.Leave("OnIapPurchaseFailed");
		}
	}

	/// <summary>
	/// Records a checkpoint within a mission, numbered from 1 since the last completion or failure,
	/// with current FPS and frame times.
	/// </summary>
	private void OnMissionProgress(string checkpoint)
	{
        // Without a balance object or current mission there is nothing to attach the checkpoint
        // to, so the call is ignored.
        if (ChallengeBalance.instance == null || ChallengeBalance.instance.currentMission == null)
        {
            return;
        }

		// Missions opt in to progress logging; this same flag decides whether OnMissionStarted
		// uploads immediately.
		if(ChallengeBalance.instance.currentMission.logMissionProgress == false)
		{
			return;
		}
		
		GameEvent gameEvent = new GameEvent("missionProgress");
		SetBasicParams(gameEvent);
		SetMissionParams(gameEvent);
		gameEvent.AddParam("checkpoint", checkpoint);
        // Pre-increment: the first checkpoint after a reset reports 1, the second 2.
        gameEvent.AddParam("checkpointIndex", ++checkpointIndex);

        // Frame times come back in seconds and are scaled by 1000 to milliseconds below.
        var fpsPerformance = FPSCounter.ReadPerformanceData(true);
        gameEvent.AddParam("fps", fpsPerformance.fps);
        gameEvent.AddParam("frameMaxTime", fpsPerformance.frameTime.max * 1000f);
        gameEvent.AddParam("frameMinTime", fpsPerformance.frameTime.min * 1000f);

        DDNA.Instance.RecordEvent(gameEvent);
		Breadcrumbs.Leave("OnMissionProgress_" + checkpoint);
	}

	//==============================================================================
	// public methods
	//==============================================================================

	public static bool IsAvailable()
	{
		// Reflects DeltaDNA's own started flag, which is false until StartSDK has run in Start.
		return DDNA.Instance.HasStarted;
	}

	/// <summary>
	/// Returns the accumulated text of the static config log, including one banner per reset.
	/// </summary>
	public static string GetDDNAConfigParamsList()
	{
		return s_DDNAConfigParamsList.ToString();
	}

	/// <summary>
	/// Sends an engagement request and, on success, passes the parsed parameters (null when the
	/// response has no parameters) together with the raw response; both callbacks are optional.
	/// </summary>
	public void RequestEngagement(Engagement engagement, Action<DeltaEngageParams, Engagement> onComplete, Action<Exception> onFailed = null)
	{
		// The wrappers check for null so callers can omit either callback without the SDK invoking
		// a null delegate.
		DDNA.Instance.RequestEngagement(
			engagement,
			delegate(Engagement response) 
            { 
                if (onComplete != null) 
                { 
                    onComplete(GetEngageParams(response), response); 
                } 
            },
			delegate(Exception exception)
            { 
                if (onFailed != null) 
                {
                    onFailed(exception); 
                } 
            }
        );
	}

	/// <summary>
	/// Acts on parsed engagement parameters and calls onFinish once on every path, either directly
	/// or from inside the popup loader callback after the popup is shown.
	/// </summary>
	public void ProcessEngageResponse(DeltaEngageParams engageParams, Action onFinish = null)
	{
		// Replaced with an empty delegate so the many exit paths can call it without null checks.
		onFinish = onFinish ?? delegate { };
		// A null response, for example from a request without parameters, finishes straight away.
		if (engageParams == null)
		{
			onFinish();
			return;
		}

		// Only active campaigns and game-config responses are acted on; every action branch below
		// also skips cached responses.
		if (engageParams.IsCampaignActive || engageParams.engageAction == "GAME_CONFIG") // event
		{
			// May be null; the branches below fall back to text-only popups when it is.
			ImageMessage imgMessage = ImageMessage.Create(engageParams.engagement);

			// Special offers
			if (engageParams.engageAction == "SPECIAL_OFFER" && !engageParams.areCached)
			{
				// The percentage is the share of the full price charged; anything outside 0 to 100
				// becomes 100, so a value of 130 shows the offer at full price.
				int promoPercentage = engageParams.promoPercentage;
				if(promoPercentage < 0 || promoPercentage > 100)
				{
					promoPercentage = 100;
				}

				WeaponItem weapon;

				// A named gear picks that exact unbought weapon; otherwise a weapon is chosen by
				// price, currency and mode.
				if (!string.IsNullOrEmpty(engageParams.gearName))
				{
					weapon = GetWeaponForSpecialOffer(engageParams.gearName);
				}
				else
				{
					weapon = GetWeaponForSpecialOffer(promoPercentage, engageParams.currencyName, engageParams.mode);
				}
				
				// The image popup is preferred when the engagement carried an image message;
				// otherwise the text special offer popup is used.
				if (weapon != null)
				{
					if(imgMessage != null)
					{
						PopupLoader.Instance.GetPopup<ImageMessagePopup>(imagePopup =>
						{
							imagePopup.Show(imgMessage, weapon, promoPercentage, engageParams.duration);
							onFinish();
						});
					}
					else
					{
						PopupLoader.Instance.GetPopup<SpecialOfferPopup>(specialOffers =>
						{
							specialOffers.Show(weapon, promoPercentage, engageParams.messageHead, engageParams.duration);
							onFinish();
						});
					}
				}
				else
				{
					// No suitable weapon: the offer is reported as failed through the special
					// promo result event, which OnSpecialOfferResult records.
					Evt<ActionResult>.Dispatch(EVT_SPECIAL_PROMO_RESULT, ActionResult.failed);
					onFinish();
				}
			}
			// Special offers IAP
			else if (engageParams.engageAction == "SPECIAL_OFFER_IAP" && !engageParams.areCached)
			{
				// An IAP offer needs a product ID; without one nothing is shown.
				if (!string.IsNullOrEmpty(engageParams.productID))
				{
					SetIAPPromo(engageParams, imgMessage, onFinish);
				}
				else
				{
					onFinish();
				}
			}
			// Currency bonus
			else if (engageParams.engageAction == "CURRENCY_BONUS" && !engageParams.areCached)
			{
				// A bonus popup is shown only for a named currency and a positive amount; the name
				// is checked against GOLD to decide soft or hard.
				if (!string.IsNullOrEmpty(engageParams.currencyName) && engageParams.currencyAmount > 0)
				{
					PopupLoader.Instance.GetPopup<CurrencyBonusPopup>(currencyBonusPopup =>
					{
						currencyBonusPopup.Show(engageParams.currencyAmount, GameAnalytics.IsCurrencyTypeSoft(engageParams.currencyName), engageParams.messageHead, engageParams.messageBody);
						onFinish();
					});
				}
				else
				{
					onFinish();
				}
			}
			// Show popup message
			else if (engageParams.engageAction == "MESSAGE_POPUP" && !engageParams.areCached)
			{
				// An image message takes precedence; otherwise the text popup path applies its own
				// checks for empty header or body.
				if (imgMessage != null)
				{
					PopupLoader.Instance.GetPopup<ImageMessagePopup>(imagePopup =>
					{
						imagePopup.Show(imgMessage);
						onFinish();
					});
				}
				else
				{
					DisplayMessagePopup(engageParams.messageHead, engageParams.messageBody, engageParams.confirmBtnLabel, engageParams.messagePopupOnConfirmView, engageParams.cancelBtnLabel, onFinish);
				}
			}
			// Show popup info
			else if (engageParams.engageAction == "INFO_POPUP" && !engageParams.areCached)
			{
				// Unknown popup IDs were mapped to NO_POPUP by GetInfoPopupType, so they finish
				// without showing anything.
				if (engageParams.engageShowPopup != MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP)
				{
					PopupLoader.Instance.GetPopup<MenuTutorialPopup>(majorPopup =>
					{
						majorPopup.Show(engageParams.engageShowPopup);
						onFinish();
					});
				}
				else
				{
					onFinish();
				}
			}
			// Rate the game
			else if (engageParams.engageAction == "RATE" && !engageParams.areCached)
			{
				// Each UniRate outcome is mapped to a result and dispatched on EVT_RATE_RESULT,
				// which OnGameRateResult records: rating is success, declining is canceled, a
				// reminder request is later.
				UniRate.Instance.OnUserAttemptToRate += delegate
                { 
                    Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.success); 
                };
				
                UniRate.Instance.OnUserDeclinedToRate += delegate
                { 
                    Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.canceled); 
                };
				
                UniRate.Instance.OnUserWantReminderToRate += delegate
                { 
                    Evt<ActionResult>.Dispatch(EVT_RATE_RESULT, ActionResult.later); 
                };
				
                // onFinish runs right after the prompt request rather than after the player
                // answers.
                UniRate.Instance.PromptIfNetworkAvailable();
                onFinish();
			}
			// Game reconfiguration
			else if (engageParams.engageAction == "GAME_CONFIG" && !engageParams.areCached)
			{
				// Applies the remote tuning values; no popup is involved.
				SetGameConfig(engageParams);
				onFinish();
			}
			else
			{
				// Any other action, or a cached response, is not acted on.
				onFinish();
			}
		}
		else
		{
			// Inactive campaigns that are not game config are ignored.
			onFinish();
		}
	}

	/// <summary>
	/// Shows a text message popup; header and button label are upper-cased, and onFinish is called
	/// after showing or immediately when there is nothing to show.
	/// </summary>
	public void DisplayMessagePopup(string header, string message, string confirmBtnLabel = "", string viewToShowOnConfirm = "", string cancelBtnLabel = "", Action onFinish = null)
	{
		onFinish = onFinish ?? delegate { };
		// Both header and message are required; missing either skips the popup entirely.
		if (string.IsNullOrEmpty(header) || string.IsNullOrEmpty(message))
		{
			onFinish();
			return;
		}
		// An empty confirm label becomes OK, which is then upper-cased along with the header.
		if (string.IsNullOrEmpty(confirmBtnLabel))
		{
			confirmBtnLabel = "OK";
		}
		PopupLoader.Instance.GetPopup<MenuTutorialPopup>(menuPopup =>
		{
			menuPopup.Show(header.ToUpper(), message, confirmBtnLabel.ToUpper(), viewToShowOnConfirm, cancelBtnLabel);
			onFinish();
		});
	}

	/// <summary>
	/// Only the exact hard currency name is premium; anything else, including null or an unknown
	/// name, is reported as grind.
	/// </summary>
	public string GetCurrencyType(string currencyName)
	{
		if (currencyName == HARD_CURRENCY_NAME)
		{
			return CURRENCY_TYPE_PREMIUM;
		}
		return CURRENCY_TYPE_GRIND;
	}

	/// <summary>
	/// Bool form of the same mapping: soft is GRIND, hard is PREMIUM.
	/// </summary>
	public string GetCurrencyType(bool isSoft)
	{
		if (isSoft)
		{
			return CURRENCY_TYPE_GRIND;
		}
		return CURRENCY_TYPE_PREMIUM;
	}

	/// <summary>
	/// Soft gives GOLD, hard gives EAGLES.
	/// </summary>
	public string GetCurrencyName(bool isSoft)
	{
		if (isSoft)
		{
			return SOFT_CURRENCY_NAME;
		}
		return HARD_CURRENCY_NAME;
	}

	/// <summary>
	/// True only for the exact soft currency name; null, empty and the hard name all give false.
	/// </summary>
	public static bool IsCurrencyTypeSoft(string currencyName)
	{
		if (currencyName == SOFT_CURRENCY_NAME)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps an engagement popup ID to a tutorial popup type; any other ID, null included, gives
	/// NO_POPUP.
	/// </summary>
	public static MenuTutorialPopup.MenuTutorialPopupType GetInfoPopupType(string popupDeltaID)
	{
		switch (popupDeltaID)
		{
			case "upgrade":
				return MenuTutorialPopup.MenuTutorialPopupType.upgrade;
			case "useBoostHint":
				return MenuTutorialPopup.MenuTutorialPopupType.useBoostHint;
			default:
				break;
		}
		return MenuTutorialPopup.MenuTutorialPopupType.NO_POPUP;
	}

	/// <summary>
	/// Second-to-last history entry; with history [menu, map, shop] it returns map, and with fewer
	/// than two entries it returns noPrevScreen.
	/// </summary>
	public string GetPrevScreen()
	{
		int count = _screensHistory.Count;
		if (count > 1)
		{
			return _screensHistory[count-2];
		}
		return "noPrevScreen";
	}

	/// <summary>
	/// Last history entry, or noCurrScreen when nothing has been recorded; popups are not in the
	/// history, so this is the screen under any open popup.
	/// </summary>
	public string GetCurrScreen()
	{
		int count = _screensHistory.Count;
		if (count > 0)
		{
			return _screensHistory[count - 1];
		}
		return "noCurrScreen";
	}

	//==============================================================================
	// utils
	//==============================================================================
	private int ParseCurrencyForDDNA(float value, string currencyCode)
	{
		// Converts a real price to minor units: 4.99 in most currencies becomes 499, while yen is
		// treated as having no minor unit, so 480 stays 480; the code comparison ignores case.
		float multiplier = currencyCode.ToLower() == "jpy" ? 1f : 100f;
        return Mathf.RoundToInt(value * multiplier);
	}

	/// <summary>
	/// Toggles the engage address between production and debug, stores the new choice in
	/// PlayerPrefs and returns true when the debug address is now selected.
	/// </summary>
	public static bool SwitchEngageURLs()
	{
		bool currentStateBoolean = IsEngageURLDebug();
		if (currentStateBoolean)
		{
			ENGAGE_URL = ENGAGE_PRODUCTION_URL;
		}
		else
		{
			ENGAGE_URL = ENGAGE_DEBUG_URL;
		}
		PlayerPrefs.SetString(ENGAGE_URL_KEY, ENGAGE_URL);
		return !currentStateBoolean;
	}

	/// <summary>
	/// Compares the stored address with the debug address; a missing entry counts as production.
	/// </summary>
	public static bool IsEngageURLDebug()
	{
		// The stored value is read from PlayerPrefs rather than from the static field, so it
		// reports the persisted choice.
		string engageURL = PlayerPrefs.GetString(ENGAGE_URL_KEY, ENGAGE_PRODUCTION_URL);
		if (engageURL == ENGAGE_DEBUG_URL) 
		{
			return true;
		}
		return false;	
	}

	/// <summary>
	/// Records pause, resume or quit with the basic player parameters, mirrored to Appsee and
	/// Breadcrumbs.
	/// </summary>
	private void LogApplicationState(string state)
	{
		GameEvent gameEvent = new GameEvent("applicationState");
		SetBasicParams(gameEvent);
		gameEvent.AddParam("state", state);
		DDNA.Instance.RecordEvent(gameEvent);
		LogAppseeEvent("applicationState", "state", state);
		Breadcrumbs.Leave("LogApplicationState_" + state);
	}

	//==============================================================================
	// log external analytics
	//==============================================================================
	private void LogGoogleAnalsEvent(string eventAction, string eventCategory, long value = -1)
	{
		// Forwards with an empty label, which the full overload replaces with the client version.
		LogGoogleAnalsEvent(eventAction, eventCategory, string.Empty, value);
	}

	/// <summary>
	/// A value of -1 means no value, so the event is sent without one; a genuine value of -1 cannot
	/// be reported this way.
	/// </summary>
	private void LogGoogleAnalsEvent(string eventAction, string eventCategory, string eventLabel, long value = -1)
	{
		if (googleAnalytics != null)
		{
			EventHitBuilder googleEvent = new EventHitBuilder();
			googleEvent.SetEventCategory(eventCategory);
			googleEvent.SetEventAction(eventAction);
			// The client version is the label whenever the caller gives none.
			googleEvent.SetEventLabel((!string.IsNullOrEmpty(eventLabel)) ? eventLabel : _clientVersion);

			// Matches the default argument of both overloads.
			if (value != -1)
			{
				googleEvent.SetEventValue(value);
			}
			googleAnalytics.LogEvent(googleEvent);
		}
	}


	/// <summary>
	/// Sets the Google Analytics user ID to the DeltaDNA user ID at most once, and only when the
	/// tracker exists; otherwise it stays pending for OnNewScreen to retry.
	/// </summary>
	private void LogGoogleAnalsID()
	{
		if (!_googleAnalsIDLogged
            && googleAnalytics != null)
        {
			googleAnalytics.SetUserIDOverride(DDNA.Instance.UserID);
			_googleAnalsIDLogged = true;
		}
	}

	/// <summary>
	/// Wraps a single property into a one-entry dictionary.
	/// </summary>
	private void LogAppseeEvent(string eventName, string propertyName, object propertyValue)
	{
		LogAppseeEvent(eventName, new Dictionary<string, object>{{propertyName, propertyValue}});
	}

	private void LogAppseeEvent(string eventName)
	{
		LogAppseeEvent(eventName, null);
	}

	/// <summary>
	/// Appsee receives properties only when a dictionary is given; null sends the bare event name.
	/// </summary>
	private void LogAppseeEvent(string eventName, Dictionary<string, object> properties)
	{
		if (properties != null)
		{
			Appsee.AddEvent(eventName, properties);
		}
		else
		{
			Appsee.AddEvent(eventName);
		}
	}

	/// <summary>
	/// Sends a purchase to AppsFlyer with revenue, content type, content ID and currency as string
	/// values.
	/// </summary>
	private void LogAppsFlyerPurchase(decimal price, string currency = null, string itemType = null, string itemId = null)
	{
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		// Invariant culture keeps the decimal point as a dot, so 4.99 is sent as 4.99 on devices
		// whose locale uses a comma.
		eventValue.Add("af_revenue", price.ToString(CultureInfo.InvariantCulture));
		eventValue.Add("af_content_type", itemType);
		eventValue.Add("af_content_id", itemId);
		eventValue.Add("af_currency", currency);
		AppsFlyer.trackRichEvent("af_purchase", eventValue);
	}

	//==============================================================================
	// convert my objects to DDNA object
	//==============================================================================
	private Product Price2DDNAProduct(Price price)
	{
		// Converts a price into the DeltaDNA spent product; a currency type other than real, soft
		// or hard yields an empty product.
		Product priceAsProduct = new Product();
		// Real money goes in as minor units with its currency code.
		if (price.CurrencyType == Currency.real)
		{
			priceAsProduct.SetRealCurrency(price.CurrencyCode, ParseCurrencyForDDNA(price.Value, price.CurrencyCode));
		}
		else if (price.CurrencyType == Currency.soft)
		{
			// Virtual prices are truncated to whole coins, so 99.9 becomes 99.
			priceAsProduct.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), (int)price.Value);
		}
		else if (price.CurrencyType == Currency.hard)
		{
			priceAsProduct.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), (int)price.Value);
		}

		// The same product object is returned whether or not anything was added to it.
		return priceAsProduct;
	}

	/// <summary>
	/// Converts a goods pack into a DeltaDNA product with one entry per distinct gear and skin plus
	/// positive currency amounts.
	/// </summary>
	private Product VirtualGoodsPack2DDNAProduct(VirtualGoodsPack goods)
	{
		Product product = new Product();
		// Gear is grouped so duplicates become one entry with a count; for example gears [A, A, B]
		// become A with quantity 2 and B with quantity 1.
		if (goods.Gears != null && goods.Gears.Length > 0)
		{
			// Grouping relies on the dictionary's key equality for GearItem.
			Dictionary<GearItem, int> quantityGrouping = new Dictionary<GearItem, int>();
			foreach(GearItem item in goods.Gears)
			{
				if (quantityGrouping.ContainsKey(item))
				{
					quantityGrouping[item]++;
				}
				else
				{
					quantityGrouping[item] = 1;
				}
			}
			foreach(KeyValuePair<GearItem, int> group in quantityGrouping)
			{
				product.AddItem(group.Key.gearName, GetItemCategory(group.Key), group.Value);
			}
		}
		if (goods.Skins != null && goods.Skins.Length > 0)
		{
			Dictionary<WeaponSkin, int> quantityGrouping = new Dictionary<WeaponSkin, int>();
			foreach(WeaponSkin item in goods.Skins)
			{
				if (quantityGrouping.ContainsKey(item))
				{
					quantityGrouping[item]++;
				}
				else
				{
					quantityGrouping[item] = 1;
				}
			}
			foreach(KeyValuePair<WeaponSkin, int> group in quantityGrouping)
			{
				product.AddItem(group.Key.uniqueKey, GetItemCategory(group.Key), group.Value);
			}
		}
		// Only positive amounts are added, rounded to the nearest whole unit; a pack with zero
		// currency lists none.
		if (goods.HardCurrency > 0)
		{
			product.AddVirtualCurrency(HARD_CURRENCY_NAME, GetCurrencyType(HARD_CURRENCY_NAME), Mathf.RoundToInt(goods.HardCurrency));
		}
		if (goods.SoftCurrency > 0)
		{
			product.AddVirtualCurrency(SOFT_CURRENCY_NAME, GetCurrencyType(SOFT_CURRENCY_NAME), Mathf.RoundToInt(goods.SoftCurrency));
		}
		return product;
	}

	//==============================================================================
	// set global application value  parameters for event
	//==============================================================================
	private void SetBasicParams(GameEvent ddnaEvent)
	{
		// Until the persistent object exists no player parameters are added, so the event lacks
		// userLevel, pvpScore and balances; handlers that read pvpScore back from the event depend
		// on this having added it.
		if (!isPersitentObjectLoaded)
		{
			return;
		}
		//basic
		ddnaEvent.AddParam("userLevel", UserPreferences.UserRank)
			.AddParam("pvpScore", UserPreferences.PvPScore)
			.AddParam("userXP", UserPreferences.XpCount)
			.AddParam("eagleBalance", (int)UserPreferences.HardCurrency)
			.AddParam("goldBalance", (int)UserPreferences.SoftCurrency)
			.AddParam("energyBalance", DailyChallengeController.GetCurrentEnergy())
			.AddParam("clientVersion", _clientVersion);
	}

	/// <summary>
	/// Adds the transaction name, type, both product sides and the scaled player skill, and returns
	/// the same event for chaining.
	/// </summary>
	private GameEvent SetTransactionParams(GameEvent ddnaEvent, string transactionName, string transactionType, Product productsReceived, Product productsSpent)
	{
		//transaction
		ddnaEvent.AddParam("transactionName", transactionName)
			.AddParam("transactionType", transactionType)
			.AddParam("productsReceived", productsReceived)
			.AddParam("productsSpent", productsSpent)
			.AddParam("playerSkill", Mathf.FloorToInt(Autobalance.PlayerSkill * 100));
		return ddnaEvent;
	}

	/// <summary>
	/// Copies every entry of the mission dictionary onto the event.
	/// </summary>
	private GameEvent SetMissionParams(GameEvent ddnaEvent)
	{
		Dictionary<string, object> missionParams = GetMissionParamsDict();

		foreach (KeyValuePair<string, object> param in missionParams)
		{
			ddnaEvent.AddParam(param.Key, param.Value);
		}

		return ddnaEvent;
	}

	/// <summary>
	/// Public overload so engagement requests can carry the same mission context as recorded
	/// events.
	/// </summary>
	public Engagement SetMissionParams(Engagement ddnaEngagement)
	{
		Dictionary<string, object> missionParams = GetMissionParamsDict();
		
		foreach (KeyValuePair<string, object> param in missionParams)
		{
			ddnaEngagement.AddParam(param.Key, param.Value);
		}
		
		return ddnaEngagement;
	}
	
	private Dictionary<string, object> GetMissionParamsDict()
	{
		//mission
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;
		// The secondary weapon is the starting candidate for current weapon; the swap below may
		// replace it.
		WeaponItem currentWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
		WeaponItem weaponToExchange = EquipmentManager.Instance.GetPrimaryWeapon();
		Dictionary<string, object> eventParams;
		// When the primary weapon has more power the two are swapped, so current always names the
		// stronger of the pair when both exist.
		if (weaponToExchange != null && weaponToExchange.WeaponPower > currentWeapon.WeaponPower)
		{
			WeaponItem tmpwItem = currentWeapon;
			currentWeapon = weaponToExchange;
			weaponToExchange = tmpwItem;
		}
		// When no mission is set, IDs and names become unavailable and numbers -1; the world falls
		// back to NOT_APPLICABLE when the mission has no set.
		eventParams = new Dictionary<string, object>() {
			{"missionID", (currentMission) ? currentMission.missionScene.UniqueKey : "unavailable"},
			{"missionIndex", (currentMission) ? currentMission.missionIndex : -1},
			{"missionName", (currentMission) ? currentMission.MissionName : "unavailable"},
			{"missionType", (currentMission) ? currentMission.MissionTypeName : "unavailable"},
			{"missionWorld", (currentMission && currentMission.missionSet != null) ? currentMission.missionSet.missionSetName : "NOT_APPLICABLE"},
			{"recommendedWeaponPower", (currentMission) ? currentMission.RecommendedWeaponPower : -1},
			{"currentWeaponName", (currentWeapon == null) ? "UNDEFINED" : currentWeapon.gearName},
			{"currentWeaponPower", (currentWeapon == null) ? -1 : currentWeapon.WeaponPower},
			{"currentWeaponMaxPower", (currentWeapon == null) ? -1 : currentWeapon.MaxWeaponPower},
			{"gameControlsType", GetGameControlsType(UserPreferences.currentControlsType)},
			{"isTutorial", !TutorialManager.TutorialPassed()}
		};
		// Extra keys depend on type: for example a boss mission adds missionBossID,
		// missionBossIndex and missionBossName copied from the common fields.
		if (currentMission)
		{
			switch (currentMission.missionType)
			{
			case ChallengeMission.Type.survival:
				eventParams.Add("missionSurvivalID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionSurvivalIndex", currentMission.missionIndex);
				eventParams.Add("missionSurvivalName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.weaponTrial:
				eventParams.Add("missionWeaponTrialID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionWeaponTrialIndex", currentMission.missionIndex);
				eventParams.Add("missionWeaponTrialName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.primary:
				eventParams.Add("missionPrimaryID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionPrimaryIndex", currentMission.missionIndex);
				eventParams.Add("missionPrimaryName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.specOp:
				eventParams.Add("missionSpecopsID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionSpecopsIndex", currentMission.missionIndex);
				eventParams.Add("missionSpecopsName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.boss:
				eventParams.Add("missionBossID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionBossIndex", currentMission.missionIndex);
				eventParams.Add("missionBossName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.sniper:
				eventParams.Add("missionSniperID", currentMission.missionScene.UniqueKey);
				eventParams.Add("missionSniperIndex", currentMission.missionIndex);
				eventParams.Add("missionSniperName", currentMission.MissionName);
				break;
			case ChallengeMission.Type.shootingRange:
				// Shooting ranges have no recommended power, so that key is dropped and the type
				// becomes PVP_POINTS or PVP_TIME depending on the range scene type.
				eventParams.Remove("recommendedWeaponPower");
				eventParams["missionType"] = ((currentMission.missionScene as ShootingRangeMissionScene).missionType == ShootingRangeMissionScene.Type.points) ? "PVP_POINTS" : "PVP_TIME";
				break;
			case ChallengeMission.Type.pvp_sniper:
				// PvP sniper matches drop the recommended power and add the second weapon's name,
				// power and maximum power.
				eventParams.Remove("recommendedWeaponPower");
				eventParams.Add("secondWeaponName", (weaponToExchange == null) ? "UNDEFINED" : weaponToExchange.gearName);
				eventParams.Add("secondWeaponPower", (weaponToExchange == null) ? -1 : weaponToExchange.WeaponPower);
				eventParams.Add("secondWeaponMaxPower", (weaponToExchange == null) ? -1 : weaponToExchange.MaxWeaponPower);
				break;
			default:
				// Unlisted types only log an error; the common parameters are still returned.
				DDebug.LogError("Trying to report unsupported mission type.", LogTags.defaultTag);
				break;
			}
		}

		return eventParams;
	}

	/// <summary>
	/// Finds an unbought weapon by exact gear name, returning null when there is no equipment
	/// manager, no unbought weapon, no match, or the match is not a WeaponItem.
	/// </summary>
	private static WeaponItem GetWeaponForSpecialOffer(string weaponName)
	{
		if (EquipmentManager.Instance == null)
		{
			return null;
		}
		// Only weapons not yet bought are candidates, so an owned weapon named by the engagement
		// is never offered.
		List<GearItem> weaponList = EquipmentManager.Instance.GetWeaponsNotBoughtYet();
		int weaponsCount = weaponList.Count;
		if (weaponsCount == 0)
		{
			return null;
		}

		// The first match in list order wins.
		for (int i = 0; i < weaponsCount; i++)
		{
			if (weaponList[i].gearName == weaponName)
			{
				return weaponList[i] as WeaponItem;
			}
		}

		return null;
	}

	/// <summary>
	/// Picks an offer weapon by price mode: cheapestNotAffordable returns the cheapest eligible
	/// weapon the player cannot afford at the discounted price, mostExpensiveAffordable the most
	/// expensive one they can; any other mode returns null.
	/// </summary>
	private static WeaponItem GetWeaponForSpecialOffer(int promoPercentage, string currencyName, string mode)
	{
		if (EquipmentManager.Instance == null)
		{
			return null;
		}
		int i;
		// An empty currency name means any currency; GOLD means soft only; any other name means
		// hard only.
		bool useAnyCurrencyMode = string.IsNullOrEmpty(currencyName);
		bool modeOfferCurrencyIsSoft = IsCurrencyTypeSoft(currencyName);
		// Candidates are weapons better than those owned, filtered by the allowed currencies.
		List<GearItem> weaponList = EquipmentManager.Instance.GetWeaponsBetterThanUserOwns(useAnyCurrencyMode || modeOfferCurrencyIsSoft, useAnyCurrencyMode || !modeOfferCurrencyIsSoft);
		// If nothing better exists, every unbought weapon becomes a candidate, regardless of
		// currency.
		if (weaponList.Count == 0)
		{
			// get weapons that are not owned yet. 
			weaponList = EquipmentManager.Instance.GetWeaponsNotBoughtYet();
			if (weaponList.Count == 0)
			{
				return null;
			}
		}
		float hardCurrency = UserPreferences.HardCurrency;
		float softCurrency = UserPreferences.SoftCurrency;
		int weaponsCount = weaponList.Count;
		// Sorted cheapest first so the first filtered entry is the cheapest unaffordable one.
		if (mode == "cheapestNotAffordable")
		{
			//sort weapons by price priority. Lowest price first
			weaponList.Sort(SortByPriceAscending);

			List<GearItem> filteredSoftList = new List<GearItem> ();
			List<GearItem> filteredHardList = new List<GearItem> ();

			// Items not in the arsenal and pistols or sniper rifles are never offered by this
			// mode's filter.
			for (i = 0; i < weaponsCount; i++)
			{
				GearItem item = weaponList[i];
				if(!item.AvailableInArsenal)
				{
					continue;
				}
				// Category exclusion applies to both modes.
				if(item.category == GearItem.GearItemCategory.PISTOL
						|| item.category == GearItem.GearItemCategory.SNIPER_RIFLE)
				{
					continue;
				}
				// Discounted price, for example a 1000 price at 70 percent gives 700; the cast
				// truncates fractions.
				int discountPrice = (int)(item.Price * (promoPercentage / 100f));
				// An unaffordable soft item goes to the soft list only when soft offers are
				// allowed.
				if (item.CurrencyTypeIsSoft && discountPrice > softCurrency)
				{
					if(useAnyCurrencyMode || modeOfferCurrencyIsSoft)
					{
						filteredSoftList.Add(item);
						continue;
					}
				}
				// An unaffordable hard item goes to the hard list only when hard offers are
				// allowed; affordable hard items are skipped.
				if (!item.CurrencyTypeIsSoft && discountPrice > hardCurrency)
				{
					if(useAnyCurrencyMode || !modeOfferCurrencyIsSoft)
					{
						filteredHardList.Add(item);
					}
					continue;
				}
			}
			// When every candidate is affordable, the most expensive item still in the arsenal is
			// returned, scanning from the end of the ascending list without the category filter.
			if (filteredHardList.Count == 0 && filteredSoftList.Count == 0)
			{
				for (i = weaponsCount - 1; i > -1; i--)
				{
					if (weaponList[i].AvailableInArsenal)
					{
						return weaponList[i] as WeaponItem;
					}
				}
				return null;
			}
			// The allowed or preferred currency list comes first; with soft allowed, a cheapest
			// unaffordable soft weapon wins over any hard one.
			if(useAnyCurrencyMode || modeOfferCurrencyIsSoft)
			{
				return filteredSoftList.Concat(filteredHardList).ToList()[0] as WeaponItem;
			}
			return filteredHardList.Concat(filteredSoftList).ToList()[0] as WeaponItem;
		}
		else if (mode == "mostExpensiveAffordable")
		{
			//sort weapons by price priority. Highiest price first
			weaponList.Sort(SortByPriceDescending);

			// Sorted most expensive first, so the first filtered entry is the priciest weapon the
			// player can afford.
			List<GearItem> filteredSoftList = new List<GearItem> ();
			List<GearItem> filteredHardList = new List<GearItem> ();
			for (i = 0; i < weaponsCount; i++)
			{
				GearItem item = weaponList[i];
				if(!item.AvailableInArsenal)
				{
					continue;
				}
				if(item.category == GearItem.GearItemCategory.PISTOL
						|| item.category == GearItem.GearItemCategory.SNIPER_RIFLE)
				{
					continue;
				}
				// Same discount rule as the other mode; affordability compares against current
				// balances with less-or-equal.
				int discountPrice = (int)(item.Price * (promoPercentage / 100f));
				if (item.CurrencyTypeIsSoft && discountPrice <= softCurrency)
				{
					if(useAnyCurrencyMode || modeOfferCurrencyIsSoft)
					{
						filteredSoftList.Add(item);
						continue;
					}
				}
				if (!item.CurrencyTypeIsSoft && discountPrice <= hardCurrency)
				{
					if(useAnyCurrencyMode || !modeOfferCurrencyIsSoft)
					{
						filteredHardList.Add(item);
					}
					continue;
				}
			}
			// No affordable weapon: no offer, and the caller reports a failed special promo.
			if (filteredHardList.Count == 0 && filteredSoftList.Count == 0)
			{
				return null;	//nothing to offer
			}
			// Soft-allowed modes prefer the soft list, otherwise the hard list, each keeping
			// descending price order.
			if(useAnyCurrencyMode || modeOfferCurrencyIsSoft)
			{
				return filteredSoftList.Concat(filteredHardList).ToList()[0] as WeaponItem;
			}

			return filteredHardList.Concat(filteredSoftList).ToList()[0] as WeaponItem;
		}
		//DEFAULT CASE
		return null;
	}

	/// <summary>
	/// Shows an IAP offer: one product alone, or a cross promotion pairing a base product with the
	/// offered one; every path calls onFinish once.
	/// </summary>
	private void SetIAPPromo(DeltaEngageParams deltaParams, ImageMessage imgMessage, Action onFinish = null)
	{
		onFinish = onFinish ?? delegate { };
		// The offered product must exist in the purchase controller, else an error is logged and
		// the flow finishes without a popup.
		PMProductInfo product = PMPurchaseController.Instance.GetProductInfoForID(deltaParams.productID);
		if (product == null)
		{
			DDebug.LogError("product with ID \"" + deltaParams.productID + "\" is not available for some reason", LogTags.defaultTag);
			onFinish();
			return;
		}
		
		// No base product means a single-product offer, shown as an image popup if one was
		// supplied, else as a special offer popup.
		if (string.IsNullOrEmpty(deltaParams.baseProductID))
		{
			if(imgMessage != null)
			{
				PopupLoader.Instance.GetPopup<ImageMessagePopup>(imagePopup =>
				{
					imagePopup.Show(imgMessage, product, deltaParams.duration);
					onFinish();
				});
			}
			else
			{
				PopupLoader.Instance.GetPopup<SpecialOfferPopup>(specialOffer =>
				{
					specialOffer.Show(product, deltaParams.messageHead, deltaParams.duration);
					onFinish();
				});
			}
		}
		else
		{
			// Show Cross Promo Popup
			PMProductInfo baseProduct = PMPurchaseController.Instance.GetProductInfoForID(deltaParams.baseProductID);
			// A missing base product also aborts with an error log.
			if (baseProduct == null)
			{
				DDebug.LogError("product with ID \"" + deltaParams.baseProductID + "\" is not available for some reason", LogTags.defaultTag);
				onFinish();
				return;
			}
			
			// Image messages take precedence over the other cross promotion popups.
			if(imgMessage != null)
			{
				PopupLoader.Instance.GetPopup<ImageMessagePopup>(imagePopup =>
				{
					imagePopup.Show(imgMessage, baseProduct, product, deltaParams.duration);
					onFinish();
				});
			}
			else if (product.TradableGoods.Goods.Gears != null && product.TradableGoods.Goods.Gears.Length > 0
			                			&& product.TradableGoods.Goods.Gears[0] is WeaponItem
			                			&& (product.TradableGoods.Goods.Gears[0] as WeaponItem).gearName == "AK 47"
			                			&& deltaParams.duration > 0)
			{
				// The fullscreen popup is used only when the offered pack's first gear is the
				// weapon named AK 47 and a positive duration was given.
				PopupLoader.Instance.GetPopup<FullscreenPromotionPopup>(promotion =>
				{
					promotion.Show(baseProduct, product, deltaParams.duration);
					onFinish();
				});
			}
            else
            {
                // Every other cross promotion uses the special offer popup with both products.
                PopupLoader.Instance.GetPopup<SpecialOfferPopup>(specialOffer =>
                {
                    specialOffer.Show(baseProduct, product, deltaParams.messageHead, deltaParams.duration);
                    onFinish();
                });
            }
		}
	}

	/// <summary>
	/// Writes remote tuning into the game: mission values per world, then individual settings, then
	/// weapons, upgrade times, IAP contents and bot skills, and finally saves ObscuredPrefs.
	/// </summary>
	private void SetGameConfig(DeltaEngageParams parameters)
	{
		// Raw parameter dictionary used for the key-built lookups, alongside the typed fields
		// already parsed into parameters.
		Dictionary<string, object> deltaParams = parameters.value;
		
		//WORLD'S MISSION PARAMETERS
		if (allWorldsMissions == null)
		{
			// Fetched once from PersistentAssets and reused on later calls.
			allWorldsMissions = PersistentAssets.instance.allWorldsMissions;
		}
		// Without the mission catalogue, mission tuning is skipped but the remaining settings are
		// still applied.
		if (allWorldsMissions != null)
		{
			int worldsCount = allWorldsMissions.missionSets.Count;
			for (int i = 0; i < worldsCount; i++)
			{
				var set = allWorldsMissions.missionSets[i];
				string setName = set.missionSetName.ToLower();
				// World names are lower-cased before being used as key prefixes for that set's
				// missions.
				ChangeMissionsConfig(set.specOps, deltaParams, setName, "Spec");
				ChangeMissionsConfig(set.missions, deltaParams, setName, "Regular");
				ChangeMissionsConfig(set.survival, deltaParams, setName, "Survival");
				ChangeMissionsConfig(set.boss, deltaParams, setName, "Boss");
				// The survival list is processed a second time with Challenge keys; values from
				// either pass are written only when positive, so the later pass wins where both
				// are set.
				ChangeMissionsConfig(set.survival, deltaParams, setName, "Challenge");
			}
		}
		else
		{
			DDebug.LogError("AllChallengeMissions not set! Delta DNA willnot perform configuration of the missions", LogTags.deltaDna);
		}

		//EAGLES AND POWERUPS PARAMETERS
		if(parameters.oneEnergyRefillTimeInMins > 0)
		{
			// Most settings below are applied when zero or more; refill time, bots join delay,
			// region clear and respawn price need a positive value.
			DailyChallengeController.SetOneEnergyRefillTime(parameters.oneEnergyRefillTimeInMins);
		}
		if(parameters.numEaglesForUpgradeDeliveryMinute >= 0)
		{
			DailyChallengeController.NumEaglesForUpgradeDeliveryMinute = parameters.numEaglesForUpgradeDeliveryMinute;
		}
		if(parameters.pvpBotsJoinDelay > 0)
		{
			UserPreferences.BotsJoinDelay = parameters.pvpBotsJoinDelay;
		}
		if(parameters.energyRefillPrice >= 0)
		{
			DailyChallengeController.refillPrice = parameters.energyRefillPrice;
		}
		if(parameters.playerHealth >= 0)
		{
			UserPreferences.PlayerHP = parameters.playerHealth;
		}
		if(parameters.headshotBonus >= 0)
		{
			DailyChallengeController.headshotBonus = parameters.headshotBonus;
		}
		if(parameters.weaponTrialPromoPercentage >= 0)
		{
			UserPreferences.WeaponTrialPromoPercentage = parameters.weaponTrialPromoPercentage;
		}
		if(parameters.weaponTrialPromoDuration >= 0)
		{
			UserPreferences.WeaponTrialPromoDuration = parameters.weaponTrialPromoDuration;
		}
		if(parameters.videoForEnergyCooldown >= 0)
		{
			UserPreferences.VideoForEnergyCooldown = parameters.videoForEnergyCooldown;
		}
		if(parameters.fbShareEagles >= 0)
		{
			UserPreferences.FacebookShareEaglesAmount = parameters.fbShareEagles;
		}
		if(parameters.basicCratePrice >= 0)
		{
			UserPreferences.BasicCratePrice = parameters.basicCratePrice;
		}
		if(parameters.specialCratePrice >= 0)
		{
			UserPreferences.SpecialCratePrice = parameters.specialCratePrice;
		}
		if(parameters.weaponCratePrice >= 0)
		{
			UserPreferences.WeaponCratePrice = parameters.weaponCratePrice;
		}
		if(parameters.pvpCratePrice >= 0)
		{
			UserPreferences.PvPCratePrice = parameters.pvpCratePrice;
		}
		if(parameters.singleTaskReward >= 0)
		{
			UserPreferences.SingleTaskReward = parameters.singleTaskReward;
		}
		if(parameters.allDailyTasksCompleted >= 0)
		{
			UserPreferences.DayCompletedReward = parameters.allDailyTasksCompleted;
		}
		if(parameters.weeklyReward >= 0)
		{
			UserPreferences.WeeklyReward = parameters.weeklyReward;
		}
		// Percentage parameters are stored as fractions, for example 50 becomes 0.5.
		if(parameters.stashCoinsPercentage >= 0)
		{
			UserPreferences.CoinsPercentage = parameters.stashCoinsPercentage / 100f;
		}
		if(parameters.stashEaglesChance >= 0)
		{
			UserPreferences.EaglesAddChance = parameters.stashEaglesChance / 100f;
		}
		if(parameters.stashBoostsChance >= 0)
		{
			UserPreferences.BoostsAddChance = parameters.stashBoostsChance / 100f;
		}
		if(parameters.stashCoinsMax >= 0)
		{
			UserPreferences.MaxCoinsPiggyBank = parameters.stashCoinsMax;
		}
		if(parameters.stashEaglesMax >= 0)
		{
			UserPreferences.MaxEaglesPiggyBank = parameters.stashEaglesMax;
		}
		if(parameters.stashBoostsMax >= 0)
		{
			UserPreferences.MaxBoostsPiggyBank = parameters.stashBoostsMax;
		}
		if(parameters.pvpMatchmakingMode >= 0)
		{
			UserPreferences.PvpMatchmakingMode = parameters.pvpMatchmakingMode;
		}
		// Nullable flags are applied only when the response contained them; their value is then
		// copied as is.
		if(parameters.photonBestRegionClear > 0)
		{
			UserPreferences.PhotonBestRegionClear = parameters.photonBestRegionClear;
		}
		if(parameters.showInterstitials != null)
		{
			UserPreferences.ShowInterstitials = parameters.showInterstitials == true;
		}
		if(parameters.blockByTier != null)
		{
			UserPreferences.BlockSpecOpsAndBossByTier = parameters.blockByTier == true;
		}
		if(parameters.piggyBankVisible != null)
		{
			UserPreferences.PiggyBankVisible = parameters.piggyBankVisible == true;
		}
		if(parameters.iapsValidation != null)
		{
			UserPreferences.AreIAPsValidated = parameters.iapsValidation == true;
		}
		if(parameters.goldForEagles != null)
		{
			UserPreferences.CanGoldBeBoughtForEagles = parameters.goldForEagles == true;
		}
		// Respawn price must be positive, while its increment may be zero.
		if(parameters.pvpRespawnPrice > 0)
		{
			UserPreferences.PVPRespawnPrice = parameters.pvpRespawnPrice;
		}
		if(parameters.pvpRespawnPriceIncrement >= 0)
		{
			UserPreferences.PVPRespawnPriceIncrement = parameters.pvpRespawnPriceIncrement;
		}
		if(parameters.maxEnergy >= 0)
		{
			DailyChallengeController.MaxEnergy = parameters.maxEnergy;
		}
		if(parameters.mainPromoWeaponCooldownTime >= 0)
		{
			UserPreferences.MainPromoWeaponCooldownTime = parameters.mainPromoWeaponCooldownTime;
		}
		if(parameters.survivalsRequiredTotalPowerFactor >= 0)
		{
			UserPreferences.SurvivalInfluenceModifier = parameters.survivalsRequiredTotalPowerFactor / 100f;
		}

		// Weapon and IAP changes run after the scalar settings; the upgrade level count bounds the
		// per-level keys read.
		ChangeWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(parameters, NUM_UPGRADE_LEVELS);
		ChangeUpgradeDeliveryTimes(deltaParams, NUM_UPGRADE_LEVELS);
		ChangeIAPsContent(deltaParams);
		ChangePvPBotsSkills(deltaParams);
		
		// Make sure that changes are saved
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Applies per-mission overrides looked up from the most specific key to the least, for example
	/// XP tries worldName+missionType+index+XP, then worldName+missionType+XP, then lowercase
	/// missionType+XP.
	/// </summary>
	private void ChangeMissionsConfig(List<ChallengeMission> missions, Dictionary<string, object> deltaParams, string worldName, string missionType)
	{
		ChallengeMission mission;
		// missionType = Spec / Regular / Survival / Boss / Challenge
		string lowerCased_missionType_XP = string.Join(string.Empty, new string[]{worldName, missionType, "XP"});
		// The all-worlds fallback keys use the lowercase mission type, for example bossXP for
		// Boss.
		string worldAll_missionType_XP = string.Join(string.Empty, new string[]{missionType.ToLower(), "XP"});
		string lowerCased_missionType_MainReward = string.Join(string.Empty, new string[]{worldName, missionType, "Reward"});
		string worldAll_missionType_MainReward = string.Join(string.Empty, new string[]{missionType.ToLower(), "Reward"});
		string lowerCased_missionType_AimingTimeFactor = string.Join(string.Empty, new string[]{worldName, missionType, "AimingTime"});
		string worldAll_missionType_AimingTimeFactor = string.Join(string.Empty, new string[]{missionType.ToLower(), "AimingTime"});
		
		// Key indices start at 1, so the first mission in the list uses index 1.
		int missionsCount = missions.Count;
		for (int j = 0; j < missionsCount; j++)
		{
			// For world alpha, type Boss and the first mission, the per-mission XP key is
			// alphaBoss1XP.
			int n = j + 1;
			string missionIndexString = (n).ToString();
			//set vars to -1. This way it will be cleared if missionIndex is bigger than DDNA config params
			int recommendedPower = -1;
			int xp = -1;
			int mainReward = -1;
			int aimingTimeFactor = -1;
			
			// Total power has no world-wide or type-wide fallback; only the per-mission key is
			// read.
			string lowerCasedWorldNameMissionType_TotalPower = string.Join(string.Empty, new string[]{worldName, missionType, missionIndexString, "TotalPower"});// check if required world separate config is available
			if (deltaParams.ContainsKey(lowerCasedWorldNameMissionType_TotalPower))
			{
				recommendedPower = System.Convert.ToInt32(deltaParams[lowerCasedWorldNameMissionType_TotalPower]);
			}

			// The same variable is reused for each per-mission key in turn.
			lowerCasedWorldNameMissionType_TotalPower = string.Join(string.Empty, new string[]{worldName, missionType, missionIndexString, "XP"});
			if (deltaParams.ContainsKey(lowerCasedWorldNameMissionType_TotalPower))
			{
				xp = System.Convert.ToInt32(deltaParams[lowerCasedWorldNameMissionType_TotalPower]);
			}
			// check if available part of common config (given for all worlds)
			else if (deltaParams.ContainsKey(lowerCased_missionType_XP))
			{
				xp = System.Convert.ToInt32(deltaParams[lowerCased_missionType_XP]);
			}
			// check if mission type common config (for unified mission type, without world name) is available
			else if (deltaParams.ContainsKey(worldAll_missionType_XP))
			{
				xp = System.Convert.ToInt32(deltaParams[worldAll_missionType_XP]);
			}
			
			// With the main reward buff toggle off, configured rewards are divided by 5 and
			// rounded up; with it on they are used as given.
			if(!Singleton<AppToggles>.Instance.GetBool(Toggles.MAIN_REWARD_BUFF, false)) {
				lowerCasedWorldNameMissionType_TotalPower = string.Join(string.Empty, new string[] {worldName, missionType, missionIndexString, "Reward"});
				if (deltaParams.ContainsKey(lowerCasedWorldNameMissionType_TotalPower)) {
					int receivedMainReward = System.Convert.ToInt32(deltaParams[lowerCasedWorldNameMissionType_TotalPower]);
				
					// For example 1000 gives 200 and 1001 gives 201.
					mainReward = Mathf.CeilToInt(receivedMainReward / 5f);
				
				} else if (deltaParams.ContainsKey(lowerCased_missionType_MainReward)) {
					int receivedMainReward = System.Convert.ToInt32(deltaParams[lowerCased_missionType_MainReward]);
				
					mainReward = Mathf.CeilToInt(receivedMainReward / 5f);
				} else if (deltaParams.ContainsKey(worldAll_missionType_MainReward)) {
					int receivedMainReward = System.Convert.ToInt32(deltaParams[worldAll_missionType_MainReward]);
				
					mainReward = Mathf.CeilToInt(receivedMainReward / 5f);
				}
			}
			else {
				// Buff on: the configured reward is used unchanged, with the same three-level
				// lookup.
				lowerCasedWorldNameMissionType_TotalPower = string.Join(string.Empty, new string[]{worldName, missionType, missionIndexString, "Reward"});
				if (deltaParams.ContainsKey(lowerCasedWorldNameMissionType_TotalPower))
				{
					mainReward = System.Convert.ToInt32(deltaParams[lowerCasedWorldNameMissionType_TotalPower]);
				}
				// check if available part of common config (given for all worlds)
				else if (deltaParams.ContainsKey(lowerCased_missionType_MainReward))
				{
					mainReward = System.Convert.ToInt32(deltaParams[lowerCased_missionType_MainReward]);
				}
				// check if mission type common config (for unified mission type, without world name) is available
				else if (deltaParams.ContainsKey(worldAll_missionType_MainReward))
				{
					mainReward = System.Convert.ToInt32(deltaParams[worldAll_missionType_MainReward]);
				}
			}

			// Aiming time is given in percent and applied as a factor below, so 150 becomes 1.5.
			lowerCasedWorldNameMissionType_TotalPower = string.Join(string.Empty, new string[]{worldName, missionType, missionIndexString, "AimingTime"});
			if (deltaParams.ContainsKey(lowerCasedWorldNameMissionType_TotalPower))
			{
				aimingTimeFactor = System.Convert.ToInt32(deltaParams[lowerCasedWorldNameMissionType_TotalPower]);
			}
			// check if available part of common config (given for all worlds)
			else if (deltaParams.ContainsKey(lowerCased_missionType_AimingTimeFactor))
			{
				aimingTimeFactor = System.Convert.ToInt32(deltaParams[lowerCased_missionType_AimingTimeFactor]);
			}
			// check if mission type common config (for unified mission type, without world name) is available
			else if (deltaParams.ContainsKey(worldAll_missionType_AimingTimeFactor))
			{
				aimingTimeFactor = System.Convert.ToInt32(deltaParams[worldAll_missionType_AimingTimeFactor]);
			}
			
			
			mission = missions[j];
			// The type is restored after the values are written, so the temporary change below
			// never outlasts this iteration.
			ChallengeMission.Type originalType = mission.missionType;
			// During the Challenge pass, survival missions are set to weaponTrial while the new
			// values are written.
			if (missionType == "Challenge" && mission.missionType == ChallengeMission.Type.survival)
			{
				mission.missionType = ChallengeMission.Type.weaponTrial;
			}
			
			// Only positive values are written; -1 from a missing key and zero both leave the
			// mission unchanged.
			if (recommendedPower > 0)
			{
				mission.RecommendedWeaponPower = recommendedPower;
			}
			
			if (xp > 0)
			{
				mission.XPReward = xp;
			}
			
			if (mainReward > 0)
			{
				mission.MainReward = mainReward;
			}
			
			if (aimingTimeFactor > 0)
			{
				// Aiming time percent becomes a fraction, for example 150 gives 1.5.
				mission.SetAimingTimeFactor(aimingTimeFactor / 100f);
			}
			
			// Put back the original type so the mission keeps its real category.
			if (originalType != mission.missionType)
			{
				mission.missionType = originalType;
			}
		}
	}

	/// <summary>
	/// Applies weapon upgrade price coefficients, per-weapon prices and currencies, and a promo for
	/// the named gear.
	/// </summary>
	private void ChangeWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(DeltaEngageParams parameters, int maxUpgradeLevels)
	{
		Dictionary<string, object> deltaParams = parameters.value;
		bool updateUpgradesPrices = false;
		// Levels run from 1 to the given count, matching keys like
		// weaponUpgradePricePercentLevel1.
		for (int i = 1; i <= maxUpgradeLevels; i++)
		{
			if (deltaParams.ContainsKey("weaponUpgradePricePercentLevel" + i))
			{
				// Percent coefficient stored as a fraction, for example 120 becomes 1.2.
				UserPreferences.SetWeaponUpgradePriceCoefficient(i, System.Convert.ToInt32(deltaParams["weaponUpgradePricePercentLevel" + i]) / 100f);
				updateUpgradesPrices = true;
			}
		}
		if (EquipmentManager.Instance != null)
		{
			const string prefixWeaponPrice = "weaponPriceFor_";
			const string prefixIsWeaponSoftCurrency = "isWeaponCurrencySoft_";
			// Prices and currencies are looked up per weapon only if the equipment manager exists;
			// otherwise an error is logged.
			List<WeaponItem> weaponList = EquipmentManager.Instance.GetAllAvailableWeapons();
			int weaponCount = weaponList.Count;
			string weaponKey;
			for (int i = 0; i < weaponCount; i++)
			{
				WeaponItem weapon = weaponList[i];
				// The key is the item key up to its first dash, for example abc-2 gives abc;
				// without a dash the whole key is used.
				int akIndex = weapon.itemKey.IndexOf("-");
				weaponKey = (akIndex >= 0) ? weapon.itemKey.Substring(0, akIndex) : weapon.itemKey;
				// Upgrade prices are recalculated only when at least one level coefficient
				// changed.
				if (updateUpgradesPrices)
				{
					weapon.UpdateUpgradesPrices();
				}
				if (deltaParams.ContainsKey(prefixWeaponPrice + weaponKey))
				{
					weapon.Price = System.Convert.ToInt32(deltaParams[prefixWeaponPrice + weaponKey]);
				}
				if (deltaParams.ContainsKey(prefixIsWeaponSoftCurrency + weaponKey))
				{
					// The parameter must be a JSON boolean; the direct cast fails for other value
					// types.
					weapon.CurrencyTypeIsSoft = (bool) deltaParams [prefixIsWeaponSoftCurrency + weaponKey];
				}
				// A promo is set only on the weapon whose gear name equals the engagement's gear
				// name, and only for a percentage of zero or more.
				if (!string.IsNullOrEmpty (parameters.gearName) 
					&& weapon.gearName == parameters.gearName 
					&& parameters.promoPercentage >= 0)
				{
					WeaponArsenalPromoManager.SetWeaponPromo(weapon, parameters.promoPercentage);
				}
			}
		}
		else
		{
			DDebug.LogError("Cant set weapon prices from DDNA as weapons are not available yet.", LogTags.defaultTag);
		}
	}

	/// <summary>
	/// Sets weapon and power-up delivery times per upgrade level when keys such as
	/// weaponUpgradeTimeForLevel2 are present.
	/// </summary>
	private void ChangeUpgradeDeliveryTimes(Dictionary<string, object> deltaParams, int maxUpgradeLevels)
	{
		for (int i = 1; i <= maxUpgradeLevels; i++)
		{
			if (deltaParams.ContainsKey("weaponUpgradeTimeForLevel" + i))
			{
				DailyChallengeController.SetUpgradeDeliveryTimeForWeapon(i, System.Convert.ToInt32(deltaParams["weaponUpgradeTimeForLevel" + i]));
			}
			if (deltaParams.ContainsKey("powerupUpgradeTimeForLevel" + i))
			{
				DailyChallengeController.SetUpgradeDeliveryTimeForPowerup(i, System.Convert.ToInt32(deltaParams["powerupUpgradeTimeForLevel" + i]));
			}
		}
	}

	/// <summary>
	/// Changes the soft and hard currency content of IAP products from keys built from the product
	/// ID's last segment.
	/// </summary>
	private void ChangeIAPsContent(Dictionary<string, object> deltaParams)
	{
		string prefixSoftCurrency = "Gold";
		string prefixHardCurrency = "Eagles";
		List<PMProductInfo> allPMProductInfos = PMPurchaseController.Instance.GetAllDefinedProducts();
		foreach (PMProductInfo productInfo in allPMProductInfos)
		{
			string productPostfix = productInfo.productID;
			// The postfix after the last dot names the keys, for example an ID ending .pack1 reads
			// pack1Gold and pack1Eagles.
			int lastDotIndex = productPostfix.LastIndexOf(".");
			if (lastDotIndex < 0)
			{
				productPostfix = "cantGetParamPrefix";
			}
			else
			{
				productPostfix = productPostfix.Substring(lastDotIndex + 1);
			}
			// Values are stored through the product itself, so they persist beyond this call.
			if (deltaParams.ContainsKey(productPostfix + prefixSoftCurrency))
			{
				productInfo.SaveGoodsSoftCurrency(System.Convert.ToInt32(deltaParams[productPostfix + prefixSoftCurrency]));
			}
			if (deltaParams.ContainsKey(productPostfix + prefixHardCurrency))
			{
				productInfo.SaveGoodsHardCurrency(System.Convert.ToInt32(deltaParams[productPostfix + prefixHardCurrency]));
			}
		}
	}

	/// <summary>
	/// Sets PvP bot skill factors from percent values: botSkill for index -1 and botSkill_0 to
	/// botSkill_5 for the individual indices.
	/// </summary>
	private void ChangePvPBotsSkills(Dictionary<string, object> deltaParams)
	{
		int skill;
		string paramName = "botSkill";
		// Percent becomes a fraction, for example 80 gives 0.8.
		if (deltaParams.ContainsKey(paramName))
		{
			skill = System.Convert.ToInt32(deltaParams[paramName]);
			UserPreferences.SetPvPBotSkillFactor(-1, skill / 100f);
		}
		paramName = "botSkill_";
		// Six indexed entries, 0 through 5, are checked.
		for (int i = 0; i < 6; i++)
		{
			if (deltaParams.ContainsKey(paramName + i))
			{
				skill = System.Convert.ToInt32(deltaParams[paramName + i]);
				UserPreferences.SetPvPBotSkillFactor(i, skill / 100f);
			}
		}
	}

	/// <summary>
	/// Puts every setting that SetGameConfig can change back to fixed defaults and saves
	/// ObscuredPrefs; a banner is appended to the config log first.
	/// </summary>
	public void ResetGameConfigToDefaultSettings()
	{
		// The banner marks each reset in the text returned by GetDDNAConfigParamsList.
		s_DDNAConfigParamsList.Append("\n================================\nResetGameConfigToDefaultSettings\n================================\n");

		if (allWorldsMissions == null)
		{
			allWorldsMissions = PersistentAssets.instance.allWorldsMissions;
		}
		if (allWorldsMissions != null)
		{
			int worldsCount = allWorldsMissions.missionSets.Count;
			for (int i = 0; i < worldsCount; i++)
			{
				var set = allWorldsMissions.missionSets[i];
				ResetMissionsConfigToDefault(set.specOps, "Spec");
				ResetMissionsConfigToDefault(set.missions, "Regular");
				ResetMissionsConfigToDefault(set.survival, "Survival");
				ResetMissionsConfigToDefault(set.boss, "Boss");
				// Like SetGameConfig, survival missions are reset twice, the second time under the
				// Challenge pass.
				ResetMissionsConfigToDefault(set.survival, "Challenge");
			}
		}
		else
		{
			DDebug.LogError("AllChallengeMissions not set! Cannot reset missions settings", LogTags.deltaDna);
		}
		
		// These literal defaults mirror the settings SetGameConfig writes; changing a default here
		// does not change what a remote config applies.
		DailyChallengeController.oneEnergyRefillTimeInMinutes = 5;
		DailyChallengeController.NumEaglesForUpgradeDeliveryMinute = 0.2f;
		UserPreferences.BotsJoinDelay = 10;
		DailyChallengeController.refillPrice = 10;
		UserPreferences.PlayerHP = 10;
		DailyChallengeController.headshotBonus = 5;
		UserPreferences.WeaponTrialPromoPercentage = 70;
		UserPreferences.WeaponTrialPromoDuration = 7200;
		UserPreferences.VideoForEnergyCooldown = 90;
		UserPreferences.FacebookShareEaglesAmount = 5;
		UserPreferences.BasicCratePrice = 10;
		UserPreferences.SpecialCratePrice = 50;
		UserPreferences.WeaponCratePrice = 200;
		UserPreferences.PvPCratePrice = 50;
		UserPreferences.SingleTaskReward = 1000;
		UserPreferences.DayCompletedReward = 3000;
		UserPreferences.WeeklyReward = 10000;
		UserPreferences.CoinsPercentage = 1f;
		UserPreferences.EaglesAddChance = 1f;
		UserPreferences.BoostsAddChance = 1f;
		UserPreferences.MaxCoinsPiggyBank = 100000;
		UserPreferences.MaxEaglesPiggyBank = 100;
		UserPreferences.MaxBoostsPiggyBank = 10;
		UserPreferences.PvpMatchmakingMode = 1;
		UserPreferences.PhotonBestRegionClear = 0;
		UserPreferences.ShowInterstitials = false;
		UserPreferences.BlockSpecOpsAndBossByTier = false;
		UserPreferences.PiggyBankVisible = false;
		UserPreferences.AreIAPsValidated = true;
		UserPreferences.CanGoldBeBoughtForEagles = false;
		UserPreferences.PVPRespawnPrice = 1;
		UserPreferences.PVPRespawnPriceIncrement = 1;
		DailyChallengeController.MaxEnergy = 8;
		UserPreferences.MainPromoWeaponCooldownTime = 1;
		UserPreferences.SurvivalInfluenceModifier = 1f;

		// Weapons, upgrade times, IAP contents and bot skills are reset last, before saving.
		ResetWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(NUM_UPGRADE_LEVELS);
		ResetUpgradeDeliveryTimesToDefault(NUM_UPGRADE_LEVELS);
		ResetIAPsContentToDefault();
		// Bot skill factors are reset inside UserPreferences rather than per index here.
		UserPreferences.ResetPvPBotSkillFactorToDefault();
		
		// Make sure that changes are saved
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Resets recommended power, XP, main reward and aiming time of each mission, using the same
	/// temporary retyping as ChangeMissionsConfig for the Challenge pass.
	/// </summary>
	private void ResetMissionsConfigToDefault(List<ChallengeMission> missions, string missionType)
	{
		{
			ChallengeMission mission;
			int missionsCount = missions.Count;
			for (int j = 0; j < missionsCount; j++)
			{
				mission = missions[j];
				ChallengeMission.Type originalType = mission.missionType;
				// Survival missions are treated as weaponTrial during the Challenge pass and
				// restored afterwards.
				if (missionType == "Challenge" && mission.missionType == ChallengeMission.Type.survival)
				{
					mission.missionType = ChallengeMission.Type.weaponTrial;
				}
				// Each reset is done on the mission itself, which owns its default values.
				mission.ResetRecommendedWeaponPowerToDefault();
				mission.ResetXPRewardToDefault();
				mission.ResetMainRewardToDefault();
				mission.ReseteAimingTimeFactorToDefault();

				if (originalType != mission.missionType)
				{
					mission.missionType = originalType;
				}
			}
		}
	}

	/// <summary>
	/// Clears upgrade coefficients and promos first so the recalculated upgrade prices use the
	/// defaults, then removes stored price overrides per weapon.
	/// </summary>
	private void ResetWeaponsPricesCurrenciesAndTheirUpgradePricesAndSetPromos(int maxUpgradeLevels)
	{
		// Clearing happens before the weapon loop, so it runs even when the equipment manager is
		// missing.
		UserPreferences.ClearAllUpgradePriceCoefficients(maxUpgradeLevels);
		WeaponArsenalPromoManager.ClearAllPromos();
		if (EquipmentManager.Instance != null)
		{
			List<WeaponItem> weaponList = EquipmentManager.Instance.GetAllAvailableWeapons();
			int weaponCount = weaponList.Count;
			for (int i = 0; i < weaponCount; i++)
			{
				WeaponItem weapon = weaponList[i];
				weapon.UpdateUpgradesPrices();
				weapon.DeletePricePrefs();
			}
		}
		else
		{
			DDebug.LogError("Cant reset weapon prices as weapons are not available yet.", LogTags.defaultTag);
		}
	}

	private void ResetUpgradeDeliveryTimesToDefault(int maxUpgradeLevels)
	{
		DailyChallengeController.ResetUpgradeDeliveryTimesForWeapons();
		DailyChallengeController.ResetAllUpgradeDeliveryTimesForPowerup(maxUpgradeLevels);
	}

	private void ResetIAPsContentToDefault()
	{
		foreach (PMProductInfo productInfo in PMPurchaseController.Instance.GetAllDefinedProducts())
		{
			productInfo.ResetGoodsHardCurrency();
			productInfo.ResetGoodsSoftCurrency();
		}
	}

	/// <summary>
	/// Maps each result to an uppercase string; an unknown value gives a fixed fallback text.
	/// </summary>
	private string ActionResult2String(ActionResult result)
	{
		switch (result)
		{
			case ActionResult.success:
				return "SUCCESS";
			case ActionResult.failed:
				return "FAILED";
			case ActionResult.canceled:
				return "CANCELED";
			case ActionResult.notTaken:
				return "NOT_TAKEN";
			case ActionResult.later:
				return "LATER";
			default:
				break;
		}
		return "ACTION RESULT TYPE NOT FOUND";
	}

	/// <summary>
	/// Only gyro and swipe have names; any other controls type is reported as NOT_DEFINED.
	/// </summary>
	private string GetGameControlsType(ControlsType type)
	{
		switch (type)
		{
			case ControlsType.GYRO:
				return "GYRO";
			case ControlsType.SWIPE:
				return "SWIPE";
			default:
				break;
		}
		return "NOT_DEFINED";
	}

	/// <summary>
	/// Categorizes an item for DeltaDNA; weapons, upgrades and power-ups are tested before the
	/// general gear type, so only other gear items fall through to BOOST.
	/// </summary>
	private string GetItemCategory(object item)
	{
		if (item is WeaponItem)
		{
			return "WEAPON";
		}
		if (item is GearItemUpgrade)
		{
			return "UPGRADE";
		}
		if (item is PowerupItem)
		{
			return "POWERUP";
		}
		// Any gear item not matched above is reported as BOOST.
		if (item is GearItem)
		{
			return "BOOST";
		}
		if (item is WeaponSkin)
		{
			return "SKIN";
		}
		return "UNDEFINED";
	}

	/// <summary>
	/// Prefixes mission event names by type and capitalizes the first letter of the base name, for
	/// example missionCompleted becomes pvpMissionCompleted for shooting ranges.
	/// </summary>
	private string GetMissionEvenetName(ChallengeMission.Type missionType, string eventName)
	{
		string missionTypePrefix = GetMissionTypePrefix(missionType);
		if (string.IsNullOrEmpty(missionTypePrefix))
		{
			return eventName;
		}

		// Only the first character is upper-cased; the rest of the name is kept.
		return missionTypePrefix + eventName.First().ToString().ToUpper() + eventName.Substring(1);
	}

	/// <summary>
	/// Only shooting ranges have a prefix; every other type gives an empty string and leaves the
	/// event name unchanged.
	/// </summary>
	private string GetMissionTypePrefix(ChallengeMission.Type missionType)
	{
		switch (missionType)
		{
		case ChallengeMission.Type.shootingRange:
			return "pvp";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Returns the parameter dictionary of a DeltaDNA event; the cast gives null if the eventParams
	/// entry is not a dictionary.
	/// </summary>
	private Dictionary<string, object> GameEvent2Dictionary(GameEvent gameEvent)
	{
		// Reads the eventParams entry of the SDK's dictionary form; handlers index this result for
		// missionName, pvpScore and similar keys.
		return gameEvent.AsDictionary()["eventParams"] as Dictionary<string, object>;
	}

	/// <summary>
	/// Sound effects count as on unless the stored mute key equals 1.
	/// </summary>
	private bool AreFXSoundsON()
	{
		int FXtogglePosition;

		// A missing key reads as 0, so sounds are reported as on by default.
		if (ObscuredPrefs.GetInt("soundMuteKey", 0) == 1)
		{
			FXtogglePosition = 0;
		}
		else
		{
			FXtogglePosition = 1;
		}
		return FXtogglePosition != 0 ? true : false;
	}

	private int GetSwipeSensitivity()
	{
		// Scales sensitivity to a whole number, truncating, so 0.756 becomes 75.
		return (int)(UserPreferences.SwipeSensitivity * 100f);
	}

	/// <summary>
	/// Comparison for ascending price order, used by cheapestNotAffordable.
	/// </summary>
	private static int SortByPriceAscending(GearItem a, GearItem b)
	{
		return a.Price >= b.Price ? 1 : -1;
	}

	/// <summary>
	/// Comparison for descending price order, used by mostExpensiveAffordable.
	/// </summary>
	private static int SortByPriceDescending(GearItem a, GearItem b)
	{
		return a.Price <= b.Price ? 1 : -1;
	}

	/// <summary>
	/// Builds DeltaEngageParams from an engagement response, returning null when the response, its
	/// JSON or its parameters entry is missing.
	/// </summary>
	private static DeltaEngageParams GetEngageParams(Engagement responseEngagement, bool parse = true)
	{
		// A null engagement yields null, which ProcessEngageResponse treats as nothing to do.
		if (responseEngagement == null)
		{
			return null;
		}

		Dictionary<string, object> response = responseEngagement.JSON;
		// Responses without a parameters entry carry nothing to act on.
		if (response == null || !response.ContainsKey("parameters"))
		{
			return null;
		}

		// The cached flag tells ProcessEngageResponse to ignore every action branch for this
		// response.
		bool areCached = response.ContainsKey("isCachedResponse") && (bool)response["isCachedResponse"];
		Dictionary<string, object> parameters = (Dictionary<string, object>)response["parameters"];
		// The raw parameters and the original response are kept so SetGameConfig can read keys
		// that ParseParameters does not map.
		DeltaEngageParams engageParams = new DeltaEngageParams(parameters, areCached, responseEngagement);

		if (response.ContainsKey("statusCode"))
		{
			engageParams.statusCode = (string)response["statusCode"];
		}
		// A status code only produces an error log; parsing continues.
		if (!string.IsNullOrEmpty(engageParams.statusCode))
		{
			DDebug.LogError("Engage response with error: " + engageParams.statusCode, LogTags.deltaDna);
		}
		if (response.ContainsKey("heading"))
		{
			engageParams.messageHead = (string)response["heading"];
		}
		if (response.ContainsKey("message"))
		{
			engageParams.messageBody = (string)response["message"];
		}
		// Only the presence of an image entry is recorded, not its content.
		if (response.ContainsKey("image"))
		{
			engageParams.isImage = true;
		}
		// Typed fields are filled by default; a caller passing false gets only the top-level
		// values.
		if (parse)
		{
			ParseParameters(parameters, engageParams);
		}
		return engageParams;
	}

	/// <summary>
	/// Copies known parameter keys into typed fields; numbers go through Convert.ToInt32, strings
	/// and bools are cast directly, so a value of another type throws.
	/// </summary>
	private static void ParseParameters(Dictionary<string, object> paramsDict, DeltaEngageParams eParams)
	{
		object value;
		// Absent keys leave the corresponding field at its existing value.
		if (paramsDict.TryGetValue("engageAction", out value)) eParams.engageAction = (string)value;
		if (paramsDict.TryGetValue("engageShowPopup", out value)) eParams.engageShowPopup = GetInfoPopupType((string)value);
		// Several keys differ from field names, for example energyTime fills
		// oneEnergyRefillTimeInMins.
		if (paramsDict.TryGetValue("energyTime", out value)) eParams.oneEnergyRefillTimeInMins = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("energyRefillPrice", out value)) eParams.energyRefillPrice = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("pvpBotsJoinDelay", out value)) eParams.pvpBotsJoinDelay = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("playerHealth", out value)) eParams.playerHealth = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("weaponTrialPromoPercentage", out value)) eParams.weaponTrialPromoPercentage = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("weaponTrialPromoDuration", out value)) eParams.weaponTrialPromoDuration = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("headshotBonus", out value)) eParams.headshotBonus = System.Convert.ToInt32(value);
		// Sent as hundredths, for example 20 becomes 0.2 eagles per minute.
		if (paramsDict.TryGetValue("numEaglesForUpgradeDeliveryMinute", out value)) eParams.numEaglesForUpgradeDeliveryMinute = System.Convert.ToInt32(value) / 100f;
		if (paramsDict.TryGetValue("promoPercentage", out value)) eParams.promoPercentage = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("mode", out value)) eParams.mode = (string)value;
		if (paramsDict.TryGetValue("gearName", out value)) eParams.gearName = (string)value;
		if (paramsDict.TryGetValue("baseProductID", out value)) eParams.baseProductID = (string)value;
		if (paramsDict.TryGetValue("productID", out value)) eParams.productID = (string)value;
		if (paramsDict.TryGetValue("duration", out value)) eParams.duration = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("virtualCurrencyName", out value)) eParams.currencyName = (string)value;
		if (paramsDict.TryGetValue("virtualCurrencyAmount", out value)) eParams.currencyAmount = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("confirmBtnLabel", out value)) eParams.confirmBtnLabel = (string)value;
		if (paramsDict.TryGetValue("cancelBtnLabel", out value)) eParams.cancelBtnLabel = (string)value;
		if (paramsDict.TryGetValue("messagePopupOnConfirmView", out value)) eParams.messagePopupOnConfirmView = (string)value;
		// Also in hundredths, for example 150 becomes 1.5.
		if (paramsDict.TryGetValue("messagePopupOnConfirmHideDelay", out value)) eParams.messagePopupOnConfirmHideDelay = System.Convert.ToInt32(value) / 100f;
		if (paramsDict.TryGetValue("videoForEnergyCooldown", out value)) eParams.videoForEnergyCooldown = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("fbShareEagles", out value)) eParams.fbShareEagles = System.Convert.ToInt32(value);
		// Bool parameters must arrive as JSON booleans for the direct cast to succeed.
		if (paramsDict.TryGetValue("showInterstitials", out value)) eParams.showInterstitials = (bool)value;
		if (paramsDict.TryGetValue("blockByTier", out value)) eParams.blockByTier = (bool)value;
		if (paramsDict.TryGetValue("basicCratePrice", out value)) eParams.basicCratePrice = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("specialCratePrice", out value)) eParams.specialCratePrice = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("weaponCratePrice", out value)) eParams.weaponCratePrice = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("pvpCratePrice", out value)) eParams.pvpCratePrice = System.Convert.ToInt32(value);
		// The task reward keys map to differently named fields: tasksDailyPrize to
		// allDailyTasksCompleted and tasksWeeklyPrize to weeklyReward.
		if (paramsDict.TryGetValue("tasksDailyPrize", out value)) eParams.allDailyTasksCompleted = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("singleTaskReward", out value)) eParams.singleTaskReward = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("tasksWeeklyPrize", out value)) eParams.weeklyReward = System.Convert.ToInt32(value);
		// Stash keys are stored under piggy bank or stash field names; their percent values are
		// divided by 100 later in SetGameConfig.
		if (paramsDict.TryGetValue("stashGoldPct", out value)) eParams.stashCoinsPercentage = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashEaglePct", out value)) eParams.stashEaglesChance = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashBoostPct", out value)) eParams.stashBoostsChance = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashBoostLimit", out value)) eParams.stashBoostsMax = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashEagleLimit", out value)) eParams.stashEaglesMax = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashGoldLimit", out value)) eParams.stashCoinsMax = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("pvpMatchmakingMode", out value)) eParams.pvpMatchmakingMode = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("photonBestRegionClear", out value)) eParams.photonBestRegionClear = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("stashShow", out value)) eParams.piggyBankVisible = (bool)value;
		if (paramsDict.TryGetValue("iapsValidation", out value)) eParams.iapsValidation = (bool)value;
		if (paramsDict.TryGetValue("goldForEagles", out value)) eParams.goldForEagles = (bool)value;
		if (paramsDict.TryGetValue("pvpRespawnPrice", out value)) eParams.pvpRespawnPrice = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("pvpRespawnPriceIncrement", out value)) eParams.pvpRespawnPriceIncrement = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("maxEnergy", out value)) eParams.maxEnergy = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("mainPromoWeaponCooldownTime", out value)) eParams.mainPromoWeaponCooldownTime = System.Convert.ToInt32(value);
		if (paramsDict.TryGetValue("survivalsRequiredTotalPowerFactor", out value)) eParams.survivalsRequiredTotalPowerFactor = System.Convert.ToInt32(value);
	}

	/// <summary>
	/// Removes the Evt subscriptions registered in Start, matching each key and argument type, then
	/// calls the base singleton cleanup.
	/// </summary>
	public override void OnDestroy()
	{
		Evt<bool, int, int>.Unregister(EVT_ENERGY_BOUGHT, OnEnergyBought);
		Evt<bool, int, int, string>.Unregister(EVT_SHOOTING_RANGE_TRIALS_BOUGHT, OnShootingRangeTrialsBought);
		Evt<bool, int, string>.Unregister(EVT_DAILY_TASK_CHANGE_BOUGHT, OnDailyTaskChangeBought);
		Evt<bool, int>.Unregister(EVT_WEAPON_TRIAL_WEAPON_SWITCHED, OnWeaponTrialWeapnSwitched);
		Evt<GearItem, string>.Unregister("UserBuyItem", OnUserBoughtItem);
		Evt<TradableGoods, string, string>.Unregister(EVT_TRADABLE_GOODS_BOUGHT, OnUserBoughtTradableGoods);
		Evt<GearItem, GearItemUpgrade, int>.Unregister("ArsenalWeaponParameters_UpgradePurchased", OnUserBoughtUpgrade);
		Evt<ChallengeMission, string, float, float, float>.Unregister(EVT_MISSION_FAILED, OnMissionFailed);
		Evt<ChallengeMission>.Unregister(EVT_MISSION_STARTED, OnMissionStarted);
		Evt<ChallengeMission, float, float, float, float>.Unregister(EVT_MISSION_COMPLETED, OnMissionCompleted);
		Evt<int, int>.Unregister(EVT_PVP_MISSION_STARTED, OnPvPSniperMissionStarted);
		Evt<string>.Unregister(EVT_PVP_MISSION_LOBBY_ENTERED, OnPvPSniperMissionLobbyEntered);
		Evt<VirtualGoodsPack, int, int, int>.Unregister(EVT_PVP_MISSION_FINISHED, OnPvPSniperMissionFinished);
		Evt<string>.Unregister(EVT_PVP_MISSION_ABANDONED, OnPvPSniperMissionAbandoned);
		Evt<bool, int>.Unregister(EVT_PVP_INSTANT_RESPAWN, OnPvPRespawnBought);
		Evt<string, VirtualGoodsPack>.Unregister(EVT_LEVEL_UP, OnLevelUp);
		Evt<ChallengeMission>.Unregister(EVT_MISSION_ABANDONED, OnMissionAbandoned);
		Evt<PMProductInfo, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnProductPurchaseSuccess);
		Evt<string, string, IAPTransactionData>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		Evt<bool, int>.Unregister(EVT_CURRENCY_BONUS, OnCurrencyBonus);
		Evt<string, string>.Unregister(EVT_SETTINGD_CHANGE, OnSettingsChanged);
		Evt<ActionResult>.Unregister(EVT_RATE_RESULT, OnGameRateResult);
		Evt.Unregister(EVT_CURRENCY_PROMO_TERMINATED, OnCurrencyPromoTerminated);
		Evt<ActionResult>.Unregister(EVT_CURRENCY_PROMO_RESULT, OnCurrencyPromoResult);
		Evt<ActionResult>.Unregister(EVT_SPECIAL_PROMO_RESULT, OnSpecialOfferResult);
		Evt<AdjustAttribution>.Unregister(EVT_ADJUST_RESPONSE, OnAdjustResponse);
		Evt<int, bool, string>.Unregister(EVT_NOTIFICATION_OPENED, OnNotificationOpened);
		Evt<GearItem>.Unregister("activateBonus", OnPowerUpUsed);
		Evt<string>.Unregister(EVT_POWERUP_USED, OnPowerUpUsed);
		Evt<string>.Unregister(EVT_GENUINE, OnApplicationGenuine);
		Evt<string>.Unregister(EVT_MISSION_PROGRESS, OnMissionProgress);
		Evt<string, int, int>.Unregister(EVT_BONUS, OnBonus);
		Evt<string, VirtualGoodsPack>.Unregister(EVT_VIRTUAL_GOODS_BONUS, OnVirtualGoodsBonus);
		Evt<string, TradableGoods>.Unregister(EVT_CRATE_BOUGHT, OnCrateBought);
		Evt<string, int>.Unregister(EVT_FACEBOOK_SHARE, OnFacebookShare);
		Evt<string>.Unregister(EVT_DAILY_TASK_COMPLETED, OnDailyTaskCompleted);
		Evt<string, VirtualGoodsPack>.Unregister(EVT_DAILY_TASK_REWARD_CLAIMED, OnDailyTaskRewardClaimed);
		Evt<string, int, int>.Unregister(EVT_ACHIEVEMENT_REWARD_CLAIMED, OnAchievementClaimed);
		Evt<string, string>.Unregister(EVT_FACEBOOK_CONNECT, OnFacebookConnect);
		Evt.Unregister(EVT_FACEBOOK_LINK_ERROR, OnFacebookLinkError);
		Evt<string>.Unregister(EVT_INVITES_SENT, OnInvitesSent);
		Evt<string>.Unregister("UIMapShowNode", OnUIMapShowNodeEvent);
		Evt<string>.Unregister("UIMapShowNodeAfterIntro", OnUIMapShowNodeAfterIntroEvent);
		Evt<string>.Unregister(EVT_NEW_SCREEN, OnNewScreen);
		Evt<string>.Unregister(EVT_NEW_POPUP, OnNewPopup);
		Evt<string>.Unregister(EVT_POPUP_CLOSED, OnPopupClosed);
		Evt<WeaponSkin, string>.Unregister("UserBuyItem", OnUserBoughtSkin);
		Evt<ChallengeMission>.Unregister(EVT_MISSION_SELECTED, OnMissionSelected);
		Evt<PMProductInfo, IAPTransactionData>.Unregister("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
		Evt<bool, int, string>.Unregister(EVT_SHORT_ON_CURRENCY, OnShortOnCurrency);
		Evt<bool, int>.Unregister(EVT_INSTANT_UPGRADE_DELIVERY, OnInstantUpgradeDeliveryBought);
		Evt<string>.Unregister(EVT_PLAYER_STATS, OnAndroidPlayerStats);
		Evt<string>.Unregister("FirebaseManager_ON_SIGN_IN", OnFirebaseConnect);
		Evt<string, string>.Unregister(EVT_SOCIAL_ACTIVITY, OnSocialActivity);
		Evt<string>.Unregister(EVT_APP_LOADING, OnAppLoading);
		Evt<BundleEvent, string>.Unregister(EVT_BUNDLE, OnBundle);
		Evt<int>.Unregister("SpendHardCurrency", OnHardCurrencySpent);
		Evt<int>.Unregister("SpendSoftCurrency", OnSoftCurrencySpent);
		Evt.Unregister(EVT_SHORT_ON_RAM, OnShortOnRam);
		Evt.Unregister(EVT_REWARDED_REQUEST, OnRewardedAdRequest);
		Evt.Unregister(EVT_REWARDED_LOADED, OnRewardedAdLoaded);
		Evt<string>.Unregister(EVT_REWARDED_FAILED, OnRewardedAdFailedToLoad);
		Evt.Unregister(EVT_REWARDED_DISPLAYED, OnRewardedAdDisplayed);
		Evt.Unregister(EVT_REWARDED_BONUS, OnRewardedAdBonus);
		Evt.Unregister(EVT_REWARDED_CLICKED, OnRewardedAdClicked);
		// Base cleanup runs last, after all unregistrations.
		base.OnDestroy();
	}
}
