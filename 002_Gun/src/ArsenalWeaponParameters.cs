/*
 * Drives one parameter stripe of the arsenal screen for a weapon. Init finds the child widgets by
 * name and maps typeNumber to a parameter key. WeaponWasShown then shows either a current/max
 * readout for an unequipped weapon or an upgrade view for an equipped one, where
 * CheckEquippedWeapon reads the stored upgrade level and works out the next step's value change,
 * price and power gain. StripeWasClicked recolours the stripe and its step images, and a coroutine
 * blinks the next step while a delivery is pending. The upgrade and delivery button handlers spend
 * currency or open purchase popups, and Awake runs Init before any of this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArsenalWeaponParameters : MonoBehaviour
{
    /// <summary>
    /// Event key dispatched with the item, the bought upgrade and its new level whenever an upgrade
    /// is paid for, both when a timed delivery starts and when the upgrade is applied immediately.
    /// </summary>
    public const string UPGRADE_PURCHASED = "ArsenalWeaponParameters_UpgradePurchased";

	[SerializeField]
	private Transform child;

	[SerializeField]
	private Image _StripeBg;

	[SerializeField]
	private Image _SmallStripe;

	public Image _MainIcon;

	[SerializeField]
	private GameObject _NotEquippedElementsParent;

	[SerializeField]
	private Text _ParametersToShow;

	[SerializeField]
	private Text _ParameterName;

	[SerializeField]
	private GameObject _equippedElementsParent;

	[SerializeField]
	private GameObject _UpgradeStepsParent;

	[SerializeField]
	private Text _UpgradeCostText;

	[SerializeField]
	private GameObject _upgradeCostIcon;

	[SerializeField]
	private Text _ParameterUpgradeValueText;

	[SerializeField]
	private Text _ParameterUpgradeNameText;

	/// <summary>
	/// It is upgrade type. Value, must by: &lt;0,3)
	/// </summary>
	[Tooltip("It is upgrade type. Value, must by: <0,3)")]
	public int typeNumber;

	/// <summary>
	/// Parameter key set from typeNumber in Init. WeaponWasShown swaps "fireRate" and "zoom"
	/// depending on whether the weapon is a sniper rifle, and every upgrade, delivery and parameter
	/// lookup in this class uses this key.
	/// </summary>
	public string thisType;

	/// <summary>
	/// Set by CheckEquippedWeapon: true when the stored level is the last entry of the upgrade
	/// array, so no next upgrade exists.
	/// </summary>
	private bool _isMaxUpgraded;

	public bool IsMaxUpgraded {
		get {
			return this._isMaxUpgraded;
		}
	}

    /// <summary>
    /// Clamped stored level from the last CheckEquippedWeapon run; StripeWasClicked reuses it to
    /// repaint the steps without reading storage again.
    /// </summary>
    private int upgradeLevel;
    private bool hasMoneyForUpgrade;
    /// <summary>
    /// Tells the repaint code and the blink coroutine whether to use the selected colours (green,
    /// white) or the unselected ones (orange, light grey).
    /// </summary>
    private bool isThisStripeAlreadyPressed;

    /// <summary>
    /// Kept so a new repaint can stop the previous blink before starting another; the coroutine
    /// clears blinkingStep when it finishes.
    /// </summary>
    private Image blinkingStep;
    private IEnumerator StepBlinkingCoroutine;

    /// <summary>
    /// Item last passed to WeaponWasShown; SetUpgradeStep and the blink coroutine use it to check
    /// for a pending delivery.
    /// </summary>
    private GearItem _thisItem;

    private void Awake()
    {
        Init();
    }

    private float min;
    private float max;

    /// <summary>
    /// Filled from the next upgrade by CheckEquippedWeapon and zeroed at max level; the getters
    /// below expose the cost and power gain, and DeliveryButtonPressed passes the stored difference
    /// text to ArsenalUI.
    /// </summary>
    private int _currentUpgradeCost;
    private int _totalPowerDiff;
    private string _parameterUpgradeDiffText;
    private bool inited;

    /// <summary>
    /// Looks up the widgets under the first child by fixed object names and overwrites any
    /// serialized references. It then maps typeNumber 0 to 3 to a parameter key; any other value
    /// only logs an error and leaves thisType unchanged.
    /// </summary>
    public void Init()
    {
        if (inited)
            return;
        child = transform.GetChild(0);

        _StripeBg = GetComponent<Image>();

        _SmallStripe = child.FindChild("small_stripe").GetComponent<Image>();

        _MainIcon = child.FindChild("main_icon").GetComponent<Image>();

        _NotEquippedElementsParent = child.FindChild("Show_state").gameObject;
        _ParametersToShow = _NotEquippedElementsParent.transform.FindChild("parameters_Text").GetComponent<Text>();
        _ParameterName = _NotEquippedElementsParent.transform.FindChild("ParameterStripeName_Text").GetComponent<Text>();

        _equippedElementsParent = child.FindChild("Upgrade_state").gameObject;
        _UpgradeStepsParent = _equippedElementsParent.transform.FindChild("Upgrade_stripes").gameObject;
        _UpgradeCostText = _equippedElementsParent.transform.FindChild("UpgradeCost_Text").GetComponent<Text>();
        _upgradeCostIcon = _UpgradeCostText.gameObject.transform.FindChild("money_icon").gameObject;
        _ParameterUpgradeValueText = _equippedElementsParent.transform.FindChild("UpgradeValues_Text").GetComponent<Text>();
        _ParameterUpgradeNameText = _equippedElementsParent.transform.FindChild("ParameterStripeName_Text").GetComponent<Text>();

        switch (typeNumber)
        {
            case 0:
                thisType = "accuracy";
                break;

            case 1:
                thisType = "fireRate";
                break;
            case 2:
                thisType = "clipCapacity";
                break;

            case 3:
                thisType = "cooldown";
                break;
            default:
                Debug.LogError("wrong typeNumber value, must by: <0,3)");
                break;
        }


    }

    public int GetCurrentUpgradeCost()
    {
        return _currentUpgradeCost;
    }
    public int GetCurrentUpgradeTotalPowerDiff()
    {
        return _totalPowerDiff;
    }
    public bool HaveEnoughtMoney()
    {
        return hasMoneyForUpgrade;
    }
	/// <summary>
	/// The selected stripe gets a green small stripe on a light blue background, and the others get
	/// blue on dark blue. Any running blink is stopped first, and SetUpgradeStep restarts it if a
	/// delivery is still pending.
	/// </summary>
	public void StripeWasClicked(bool isThisStripe)
	{
		if (StepBlinkingCoroutine != null)
        {
            StopCoroutine(StepBlinkingCoroutine);
        }

        isThisStripeAlreadyPressed = isThisStripe;

        if (isThisStripe)
        {
            _SmallStripe.color = ArsenalUI.instance.green;
            _StripeBg.color = ArsenalUI.instance.blueLight;
            SetUpgradeStep(upgradeLevel, hasMoneyForUpgrade, true);
        }
        else
        {
            _SmallStripe.color = ArsenalUI.instance.blue;
            _StripeBg.color = ArsenalUI.instance.blueDark;
            SetUpgradeStep(upgradeLevel, hasMoneyForUpgrade, false);
        }
	}

    /// <summary>
    /// Show how many upgrades has item
    /// </summary>
    /// <param name="howMuch">amount of upgrades</param>
    private void SetUpgradeStep(int howMuch, bool hasMoney, bool isThisStripe)
    {
        // Steps at or past the level are dark grey, and the steps below it are white when selected
        // or light grey otherwise. For example, level 2 with five steps fills steps 0 and 1 and
        // leaves steps 2 to 4 dark grey.
        int childCount = _UpgradeStepsParent.transform.childCount;

        for (int i = 0; i < childCount; i++)
        {
            Image step = _UpgradeStepsParent.transform.GetChild(i).GetComponent<Image>();
            if (i >= howMuch)
            {
                step.color = ArsenalUI.instance.greyDark;
            }
            else if (!isThisStripe)
            {
                step.color = ArsenalUI.instance.greyLight;
            }
            else
            {
                step.color = Color.white;
            }


            // The step whose index equals the level stands for the next upgrade. It is highlighted
            // when the player can afford it or a delivery for this parameter is pending, and only
            // in the pending case does it also start blinking.
            if (i == howMuch)
            {
                if (hasMoney || PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType))
                {
                    step.color = (!isThisStripe) ? ArsenalUI.instance.orange : ArsenalUI.instance.green;
                    if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType))
                    {
                        blinkingStep = _UpgradeStepsParent.transform.GetChild(i).GetComponent<Image>();
                        if (StepBlinkingCoroutine != null)
                        {
                            StopCoroutine(StepBlinkingCoroutine);
                        }
                        StepBlinkingCoroutine = SetUpgradeStepBlinking();
                        StartCoroutine(StepBlinkingCoroutine);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Switches the step every 0.5 seconds between its highlight colour and dark grey. The pending
    /// flag is checked once per full cycle of about one second, and afterwards the step is left in
    /// its filled colour.
    /// </summary>
    private IEnumerator SetUpgradeStepBlinking()
    {
        while (PersistentDataAccessors.IsWaitingForUpgradeDelivery(_thisItem, thisType))
        {
            blinkingStep.color = (!isThisStripeAlreadyPressed) ? ArsenalUI.instance.orange : ArsenalUI.instance.green;
            yield return new WaitForSeconds(0.5f);

            blinkingStep.color = ArsenalUI.instance.greyDark;
            yield return new WaitForSeconds(0.5f);
        }

        blinkingStep.color = (!isThisStripeAlreadyPressed) ? ArsenalUI.instance.greyLight : Color.white;
        blinkingStep = null;
    }

	/// <summary>
	/// The item is cast to WeaponItem, so any other item type throws here. The weapon counts as
	/// equipped when it sits in the "weapon" or the "pistol" slot.
	/// </summary>
	public void WeaponWasShown(GearItem item, ArsenalMainStates state, bool isThisStripe = false)
	{
        isThisStripeAlreadyPressed = isThisStripe;

		WeaponItem weaponItem = (WeaponItem)item;

        _thisItem = item;

        // Sniper rifles show zoom in place of fire rate. The reverse branch restores the fire rate
        // icon and localization keys when a non-sniper weapon is later shown on the same stripe.
        if (weaponItem.category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            if (thisType == "fireRate")
            {
                thisType = "zoom";
                _MainIcon.sprite = ArsenalUI.instance.ZoomSprite;
                _ParameterName.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statZoom");
                _ParameterUpgradeNameText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statZoom");
            }
        }
        else
        {
            if (thisType == "zoom")
            {
                thisType = "fireRate";
                _MainIcon.sprite = ArsenalUI.instance.FireRateSprite;
                _ParameterName.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statfirerate");
                _ParameterUpgradeNameText.gameObject.GetComponent<UUIExtendedLocalize>().SetKey("statfirerate");
            }
        }

        if (PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey) || PersistentDataAccessors.ItemIsEquippedInSlot("pistol", item.itemKey))
        {
            _NotEquippedElementsParent.SetActive(false);
            _equippedElementsParent.SetActive(true);

            CheckEquippedWeapon(item);
            if (isThisStripeAlreadyPressed)
            {
                _SmallStripe.color = ArsenalUI.instance.green;
                _StripeBg.color = ArsenalUI.instance.blueLight;
            }
        }
        else
        {
            _NotEquippedElementsParent.SetActive(true);
            _equippedElementsParent.SetActive(false);

            min = weaponItem.GetParameter(thisType, WeaponParametersGetterTypes.current);
            max = weaponItem.GetParameter(thisType, WeaponParametersGetterTypes.max);
            // The "#.#" format prints 12.34 as "12.3", 0.5 as ".5" and 0 as an empty string.
            _ParametersToShow.text = "<size=40><color=white>" + min.ToString("#.#") + "</color></size> / " + max.ToString("#.#");

            _SmallStripe.color = ArsenalUI.instance.blue;
            _StripeBg.color = ArsenalUI.instance.blueDark;
        }

	}

    /// <summary>
    /// Returns early when the weapon has no upgrade array for this parameter, which leaves the
    /// earlier level, cost and flags in place. The stored level is clamped to the array range: a
    /// stored 7 with four entries becomes 3, the last entry, which marks the parameter as maxed.
    /// </summary>
    private void CheckEquippedWeapon(GearItem item)
    {
        WeaponItem weaponItem = item as WeaponItem;
        int upgradesLength;
        GearItemUpgrade[] gearItemUpgrade = weaponItem.GetSpecificUpgrade(thisType);

        if (gearItemUpgrade == null)
        {
            return;
        }

        upgradesLength = gearItemUpgrade.Length;

        upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);
        upgradeLevel = Mathf.Clamp(upgradeLevel, 0, upgradesLength - 1);

        GearItemUpgrade currUpgrade = gearItemUpgrade[upgradeLevel];
        GearItemUpgrade nextUpgrade = null;

        if (upgradeLevel < upgradesLength - 1)
        {
            nextUpgrade = gearItemUpgrade[upgradeLevel + 1];
			_isMaxUpgraded = false;
        }
        else
        {
        	_isMaxUpgraded = true;
        }

        if (nextUpgrade != null)
        {
			// Accuracy and zoom are turned into display units before subtracting, so the change
			// matches the shown number, while other parameters subtract raw values. A positive
			// change gets a "+", so 1.5 shows as "+1.5", and a negative one keeps its minus sign.
			float diff = 0;
			if (thisType == "accuracy")
			{
				diff = weaponItem.AccuracyProcent(nextUpgrade.theValue) - weaponItem.AccuracyProcent(currUpgrade.theValue);
			}
            else if (thisType == "zoom")
            {
                diff = WeaponItem.FovToZoomRounded(nextUpgrade.theValue) - WeaponItem.FovToZoomRounded(currUpgrade.theValue);
            }
			else
			{
				diff = nextUpgrade.theValue - currUpgrade.theValue;
			}

			string _diff = diff.ToString("#.#");
			string _sign = diff > 0 ? "+" + _diff : _diff;
			
            _ParameterUpgradeValueText.text = weaponItem.GetParameter(thisType, WeaponParametersGetterTypes.current).ToString("#.#") +
                                              " " + GameConsts.GetUpgradeUnit(thisType) + " <color=orange>" + _sign + "</color>";
            _parameterUpgradeDiffText = _sign;
            // Power gain of the next step relative to the current one, reported through
            // GetCurrentUpgradeTotalPowerDiff.
            _totalPowerDiff = nextUpgrade.powerIncrease - currUpgrade.powerIncrease;
            _currentUpgradeCost = nextUpgrade.Price;

            _UpgradeCostText.text = _currentUpgradeCost.ToString();
            _upgradeCostIcon.SetActive(true);

            hasMoneyForUpgrade = UserPreferences.HasMoneyForUpgrade(nextUpgrade);
        }
        else
        {
            // At max level nothing can be bought, so the cost reads "MAX", the coin icon is hidden
            // and the values are zeroed.
            hasMoneyForUpgrade = false;
            _totalPowerDiff = 0;
            _currentUpgradeCost = 0;
            _ParameterUpgradeValueText.text = weaponItem.GetParameter(thisType, WeaponParametersGetterTypes.current).ToString("#.#") +
                                              " " + GameConsts.GetUpgradeUnit(thisType);
            _UpgradeCostText.text = "MAX";
            _upgradeCostIcon.SetActive(false);
        }

        // Repaints the steps with the new level and affordability, keeping the current selection
        // state.
        StripeWasClicked(isThisStripeAlreadyPressed);
    }

    /// <summary>
    /// The instant price is zero when the item is at level 0 and its first upgrade is free, and the
    /// panel's price otherwise. With enough hard currency the pending delivery is completed at once
    /// and ArsenalUI is told. Without it, a purchase popup opens, and a successful purchase leads
    /// to a confirmation popup whose auto-close delay is the remaining delivery time.
    /// </summary>
    public void DeliveryButtonPressed(GearItem item, UpgradeDeliveryElement deliveryPanel)
    {
        int upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);

        int firstUpgradeInstantDelivery = upgradeLevel == 0 && item.freeFirstUpgrade ? 0 : deliveryPanel.GetInstantDeliveryPrice();

        if (UserPreferences.HardCurrency >= firstUpgradeInstantDelivery)
        {
            // Because of the "&&", nothing is charged when the delivery is no longer pending.
            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, thisType) && UserPreferences.PurchaseInstantUpgradeDelivery(firstUpgradeInstantDelivery))
            {
                PersistentDataAccessors.BuyInstantUpgradeDelivery(item, thisType);
                ArsenalUI.instance.InstantDelivery(_parameterUpgradeDiffText, _ParameterUpgradeNameText.text, typeNumber);
            }

            // Returns even when nothing was bought, so the popup path runs only when hard currency
            // is short.
            return;
        }

        // not enough hard currency
        var popupParameters = new PopupLoader.PopupDelegate<PurchasePopup>(purchasePopup =>
        {
            purchasePopup.Show(firstUpgradeInstantDelivery, false, "SKIP_UPGRADE_DELAY",
                new EvtDelegate(() =>
                {
                    //>> purchase successful
                    var popupParameters2 = new PopupLoader.PopupDelegate<ConfirmationPopup>(popup =>
                    {
                        popup.Show(firstUpgradeInstantDelivery, false, Localization.Get("confirmationDscInstantDelivery"), string.Empty,
                        new EvtDelegate(() =>
                        {
                            // Checked again when the player confirms, so nothing is charged if the
                            // delivery finished while the popups were open.
                            if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, thisType) && UserPreferences.PurchaseInstantUpgradeDelivery(firstUpgradeInstantDelivery))
                            {
                                PersistentDataAccessors.BuyInstantUpgradeDelivery(item, thisType);
                            }
                        }), null);
                        popup.CloseAutomaticallyAfterDelay(PersistentDataAccessors.TimeUntilUpgradeDelivery(item, thisType));
                    });
                    PopupLoader.Instance.GetPopup(popupParameters2);
                }), null, string.Empty);
            });

        // try to show popup
        PopupLoader.Instance.GetPopup(popupParameters);
    }

    /// <summary>
    /// Takes the upgrade entry one past the clamped stored level. That level's delivery time
    /// chooses between a paid timed delivery, which is started and then shown by ArsenalUI, and an
    /// immediate upgrade. onSuccess runs at once when the player can afford it. Otherwise a coins
    /// offer opens for soft-currency prices when gold can be bought, or else a purchase popup and
    /// then a confirmation run onSuccess and show the item again.
    /// </summary>
    public void UpgradeWeaponButtonPressed(GearItem item)
    {
        WeaponItem weaponItem = (WeaponItem)item;
        int upgradesLength;

        GearItemUpgrade[] gearItemUpgrade = weaponItem.GetSpecificUpgrade(thisType);
        upgradesLength = gearItemUpgrade.Length;

        int upgradeLevel = PersistentDataAccessors.IsItemUpgraded(item, thisType);
        upgradeLevel = Mathf.Clamp(upgradeLevel, 0, upgradesLength - 1);

        GearItemUpgrade currUpgrade = gearItemUpgrade[upgradeLevel + 1];

        int deliveryTimeSeconds = DailyChallengeController.GetUpgradeDeliveryTimeFor(item, upgradeLevel + 1);

        // Both branches dispatch UPGRADE_PURCHASED only after the charge or the upgrade succeeds;
        // only the immediate path also sends "somethingHasBeenUpgraded".
        var onSuccess = new EvtDelegate(delegate() {
            if (deliveryTimeSeconds > 0)
            {
                if (UserPreferences.PurchaseUpgradeDelivery(currUpgrade.Price))
                {
                    Evt<GearItem, GearItemUpgrade, int>.Dispatch(UPGRADE_PURCHASED, item, currUpgrade, upgradeLevel + 1);
                    PersistentDataAccessors.StartUpgradeDelivery(item, thisType, currUpgrade, upgradeLevel + 1);
                    ArsenalUI.instance.ShowDeliveryElement();
                }
            }
            else
            {
                bool success = PersistentDataAccessors.UpgradeItem(item, thisType, currUpgrade);
                if (success)
                {
                    Evt<GearItem, GearItemUpgrade, int>.Dispatch(UPGRADE_PURCHASED, item, currUpgrade, upgradeLevel + 1);
                    Evt.Dispatch("somethingHasBeenUpgraded");
                }
            }
        });

        if (UserPreferences.HasMoneyForUpgrade(currUpgrade))
        {
            onSuccess();
        }
        else if (currUpgrade.currencyTypeIsSoft && UserPreferences.CanGoldBeBoughtForEagles)
        {
            // preference for gold purchase
            var popupParameters = new PopupLoader.PopupDelegate<ConfirmRejectMonit>(popup =>
            {
                popup.onConfirmClick = (go) =>
                {
                    UIMap.Show("coins", null);
                };
                // The shortfall in soft currency: a price of 500 with 320 coins shows 180.
                int goldAmount = currUpgrade.Price - (int)UserPreferences.SoftCurrency;
                string text = Localization.Get("notEnoughResource") + goldAmount + Localization.Get("shortOfCoins") + "\n" + Localization.Get("wantSomeMore").ToUpper();

                popup.Show(Localization.Get("balancepopupcoinsheader"), text, false);
                popup.SetConfirmButtonLabel(Localization.Get("menuButtonOffers"));
            });
            // try to show popup
            PopupLoader.Instance.GetPopup(popupParameters);
        }
        else
        {
            // not enough hard currency or soft currency has limit of buying
            var popupParameters = new PopupLoader.PopupDelegate<PurchasePopup>(purchasePopup =>
            {
                purchasePopup.Show(currUpgrade, "GEAR_UPGRADE",
                    new EvtDelegate(() =>
                    {
                        //>> purchase successful
                        var popupParameters2 = new PopupLoader.PopupDelegate<ConfirmationPopup>(popup =>
                        {
                            popup.Show(item, currUpgrade, upgradeLevel + 1, new EvtDelegate(() => {
                                onSuccess();
                                ArsenalUI.instance.Show(item);
                            }), null);
                        });
                        PopupLoader.Instance.GetPopup(popupParameters2);
                    }));
            });

            // try to show popup
            PopupLoader.Instance.GetPopup(popupParameters);
        }

        // Repaints right after the handler runs; purchases finished later through a popup are not
        // reflected by this call.
        StripeWasClicked(isThisStripeAlreadyPressed);
    }
}
