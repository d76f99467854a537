/*
 * Shows one crate's price and buys it with hard currency, opening popups through PopupLoader.
 * Price is worked out again on every read, so a basic crate becomes free whenever
 * DailyRewardController.CheckDaily() is true, and Update shows that state each frame. A click on
 * buyButton runs BuyItem, which sets _buyingLocked and goes through confirmation or purchase
 * popups until BuyCrate or UnlockBuying clears the lock. BuyCrate shows a RewardsController filled
 * by SetReward, then either charges the price or records the free daily claim.
 */
using UnityEngine;

public class BuyCrateButton : MonoBehaviour
{
	public BonusCrateType crateType;
	public string itemName;
	public string itemDescription;
	public UILabel priceLabel;
	public UIButtonDelegate buyButton;
	public UILabel timer;
	public GameObject priceObject;
	public GameObject FreeLabel;
	public GameObject blink;
	public Animator crateAnimator;
	/// <summary>
	/// Hashed once so the per-frame SetBool calls in Update skip the string lookup.
	/// </summary>
	private int animateAnimHash = Animator.StringToHash("Animate");
	/// <summary>
	/// Set when a purchase flow starts. Every popup cancel or failure path passes UnlockBuying so
	/// the button works again, and OnEnable also clears it.
	/// </summary>
	private bool _buyingLocked;
	private const BonusCrateType freeCrateType = BonusCrateType.basic;

	public struct Events
	{
		public const string FREE_BONUS_COLLECTED = "BuyCrateButton.FREE_BONUS_COLLECTED";
	}

	/// <summary>
	/// Returns 0 only for a basic crate while the daily free check passes, and otherwise the stored
	/// price for the type. An unrecognised type logs an error and returns the largest of the basic,
	/// special and weapon prices.
	/// </summary>
	private int Price
	{
		get
		{
			if (crateType == BonusCrateType.basic && DailyRewardController.CheckDaily())
			{
				return 0;
			}
			if (crateType == BonusCrateType.basic)
			{
				return UserPreferences.BasicCratePrice;
			}
			if (crateType == BonusCrateType.special)
			{
				return UserPreferences.SpecialCratePrice;
			}
			if (crateType == BonusCrateType.weapon)
			{
				return UserPreferences.WeaponCratePrice;
			}
			if (crateType == BonusCrateType.pvpBoosts)
			{
				return UserPreferences.PvPCratePrice;
			}
			DDebug.LogError("Requested unknown crate type", LogTags.defaultTag);
			return Mathf.Max(UserPreferences.BasicCratePrice, UserPreferences.SpecialCratePrice, UserPreferences.WeaponCratePrice);
		}
	}

	private void Awake()
	{
		buyButton.onClickHandler += BuyItem;
	}

	private void OnEnable()
	{
		// Sets the label once here; only a basic crate with a timer keeps refreshing it in Update.
		priceLabel.text = Price.ToString();
		_buyingLocked = false;
	}

	private void OnDestroy()
	{
		buyButton.onClickHandler -= BuyItem;
	}

	private void OnClick()
	{
		ShowItemInfo();
	}

	private void Update()
	{
		// Only a basic crate with a timer assigned reacts to the daily free state. It switches
		// between price and free label, timer and blink, and the Animate flag every frame.
		if (crateType == BonusCrateType.basic && timer != null)
		{
			timer.text = Localization.Get("FreeIn") + " " + DailyRewardController.TimeLabel();
			if (DailyRewardController.CheckDaily())
			{
				priceObject.SetActive(false);
				FreeLabel.SetActive(true);
				timer.gameObject.SetActive(false);
				blink.SetActive(true);
				crateAnimator.SetBool(animateAnimHash, true);
			}
			else
			{
				priceObject.SetActive(true);
				FreeLabel.SetActive(false);
				timer.gameObject.SetActive(true);
				blink.SetActive(false);
				crateAnimator.SetBool(animateAnimHash, false);
			}
			priceLabel.text = Price.ToString();
		}
	}

	private void ShowItemInfo()
	{
		string description = Localization.Get(itemDescription);
		if (crateType == BonusCrateType.pvpBoosts)
		{
			// For PvP boosts the localized text is used as a format string whose first two
			// placeholders both receive 10.
			description = string.Format(description, 10, 10);
		}
		PopupLoader.Instance.GetPopup(delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(string.Empty, description, false);
		});
	}

	private void BuyItem()
	{
		// Ignores repeat clicks while a flow is still open.
		if (_buyingLocked)
		{
			return;
		}
		if (UserPreferences.HardCurrency >= Price)
		{
			// A price of 0 (the free daily basic crate) skips confirmation and goes straight to
			// BuyCrate.
			if (Price > 0)
			{
				_buyingLocked = true;
				PopupLoader.Instance.GetPopup(delegate(ConfirmationPopup popup)
				{
					popup.Show(Price, false, Localization.Get(itemName), string.Empty, delegate
					{
						BuyCrate();
					}, UnlockBuying);
				}, UnlockBuying);
			}
			else
			{
				_buyingLocked = true;
				BuyCrate();
			}
		}
		else
		{
			// Not enough currency: once the purchase popup reports back, the balance is checked
			// again. The confirmation popup is offered only if it now covers Price; otherwise the
			// lock is released.
			_buyingLocked = true;
			PopupLoader.Instance.GetPopup<PurchasePopup>(delegate(PurchasePopup purchasePopup)
			{
				purchasePopup.Show(Price, false, "BUY_CRATE", delegate
				{
					if (UserPreferences.HardCurrency >= Price)
					{
						PopupLoader.Instance.GetPopup(delegate(ConfirmationPopup popup)
						{
							popup.Show(Price, false, Localization.Get(itemName), string.Empty, delegate
							{
								BuyCrate();
							}, UnlockBuying);
						}, UnlockBuying);
					}
					else
					{
						UnlockBuying();
					}
				}, UnlockBuying, string.Empty);
			}, UnlockBuying);
		}
	}

	private void BuyCrate()
	{
		// Unloads any existing RewardsController before requesting one, so the rewards popup is
		// set up afresh for this crate.
		PopupLoader.Instance.UnloadPopup<RewardsController>();
		PopupLoader.Instance.GetPopup<RewardsController>(delegate(RewardsController rewardsController)
		{
			// SetReward runs before the daily time is saved, so the Price it reads for analytics
			// is read before the daily state is updated.
			RewardsController.Type rewardType = SetReward(rewardsController, crateType);
			if (crateType == BonusCrateType.basic && DailyRewardController.CheckDaily())
			{
				DailyRewardController.SaveDailyTime();
				Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.DailyCrateFreeBonus));
			}
			else
			{
				UserPreferences.HardCurrency -= Price;
			}
			// On success the lock is cleared only here.
			_buyingLocked = false;
			rewardsController.Show(rewardType);
			if (crateType == BonusCrateType.basic)
			{
				// Dispatched for every basic crate, whether it was free or paid.
				Evt.Dispatch("BuyCrateButton.FREE_BONUS_COLLECTED");
			}
		}, UnlockBuying);
	}

	/// <summary>
	/// Fills the rewards popup for the crate type and reports analytics. Basic and special crates
	/// report CrateBought with the hard price when Price is above 0, and Bonus with the pack's soft
	/// and hard amounts when free. PvP boosts and weapon crates always report CrateBought. Any type
	/// other than basic, special or pvpBoosts is handled as a weapon crate, and PvP boosts reuse
	/// the specialBox display type.
	/// </summary>
	private RewardsController.Type SetReward(RewardsController RewardsController, BonusCrateType crateType)
	{
		if (crateType == BonusCrateType.basic)
		{
			VirtualGoodsPack virtualGoodsPack = RewardsController.SetBasicCrateRewards();
			Price item = new Price(Currency.hard, Price);
			if (Price > 0)
			{
				Evt<string, TradableGoods>.Dispatch("GameAnalytics.CrateBought", "basicCrateBonus", new TradableGoods(virtualGoodsPack, item));
			}
			else
			{
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "freeBasicCrateBonus", (int)virtualGoodsPack.SoftCurrency, (int)virtualGoodsPack.HardCurrency);
			}
			return RewardsController.Type.basicBox;
		}
		if (crateType == BonusCrateType.special)
		{
			VirtualGoodsPack virtualGoodsPack2 = RewardsController.SetSpecialCrateRewards(Price <= 0);
			Price item2 = new Price(Currency.hard, Price);
			if (Price > 0)
			{
				Evt<string, TradableGoods>.Dispatch("GameAnalytics.CrateBought", "specialCrateBonus", new TradableGoods(virtualGoodsPack2, item2));
			}
			else
			{
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "freeSpecialCrateBonus", (int)virtualGoodsPack2.SoftCurrency, (int)virtualGoodsPack2.HardCurrency);
			}
			return RewardsController.Type.specialBox;
		}
		if (crateType == BonusCrateType.pvpBoosts)
		{
			VirtualGoodsPack virtualGoodsPack3 = RewardsController.SetPvpBoostPackCrate(Price <= 0);
			Price item3 = new Price(Currency.hard, Price);
			Evt<string, TradableGoods>.Dispatch("GameAnalytics.CrateBought", "pvpBoostPack", new TradableGoods(virtualGoodsPack3, item3));
			return RewardsController.Type.specialBox;
		}
		VirtualGoodsPack virtualGoodsPack4 = RewardsController.SetWeaponCrateRewards();
		Price item4 = new Price(Currency.hard, Price);
		Evt<string, TradableGoods>.Dispatch("GameAnalytics.CrateBought", "weaponCrateBonus", new TradableGoods(virtualGoodsPack4, item4));
		return RewardsController.Type.weaponBox;
	}

	private void UnlockBuying()
	{
		_buyingLocked = false;
	}
}
