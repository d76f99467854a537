/*
 * Drives the weapon arsenal screen. Show takes a gear item and works out whether it is unowned
 * (crate-only, on promo or for sale), owned, or equipped, then sets the main button, price, status
 * and power bar to match. That result is kept in _currentArsenalState, which MainButtonPressed
 * reads to decide whether a press buys, equips, opens the crate screen or upgrades the selected
 * parameter stripe. Stripe clicks, the "UserUpgradeItem" event, instant deliveries and purchase or
 * equip callbacks all end in Show or UpdateParameterStripe to redraw. Buying at a promo price
 * writes the discounted price into the item for the duration of the purchase and restores it
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using Gun.Map;

public class ArsenalUI : MonoBehaviour
{
	/// <summary>
	/// Set by the first component to wake; cleared in OnDestroy so a later screen can claim it.
	/// </summary>
	public static ArsenalUI instance;

	[SerializeField]
	private ArsenalWeaponParameters[] _StripesWithParameters;
	/// <summary>
	/// Holds the item's real price while a promo price is written into it; -1 means no override is
	/// active.
	/// </summary>
	public int originalItemPrice = -1;
	/// <summary>
	/// Index into _StripesWithParameters of the stripe the main button currently upgrades; also
	/// chooses which upgrade's delivery state is checked.
	/// </summary>
	private int _currentSelectedUpgradeStripe;

	#region UIElements

	[SerializeField]
	private UnityEngine.UI.Text WeaponTierText;
	[SerializeField]
	private UnityEngine.UI.Text WeaponNameText;
	[SerializeField]
	private GameObject WeaponStatusParent;
	[SerializeField]
	private UnityEngine.UI.Text WeaponStatusText;


	[SerializeField]
	private Button MainButton;
	[SerializeField]
	private GameObject MainButtonBlink;
	[SerializeField]
	private GameObject ShowPriceElement;
	[SerializeField]
	private UnityEngine.UI.Text MainButtonPriceText;
	[SerializeField]
	private GameObject MainSoftMoneyIcon;
	[SerializeField]
	private GameObject MainHardMoneyIcon;

	[SerializeField]
	private GameObject SaleElement;
	[SerializeField]
	private UnityEngine.UI.Text SaleElementCurrentPriceText;
	[SerializeField]
	private UnityEngine.UI.Text SaleElementOldPriceText;
	[SerializeField]
	private UnityEngine.UI.Text SaleElementSaleValueText;
	[SerializeField]
	private GameObject SaleSoftMoneyIcon;
	[SerializeField]
	private GameObject SaleHardMoneyIcon;
	[SerializeField]
	private GameObject WinFromCrateElement;

	[SerializeField]
	private GameObject DeliveryElement;
	[SerializeField]
	private UnityEngine.UI.Text DeliveryStateTimeText;
	[SerializeField]
	private UnityEngine.UI.Text DeliveryStateSkipCostText;

	[SerializeField]
	private GameObject PlayButton;

	[SerializeField]
	private GameObject MainTotalPowerElement;
	[SerializeField]
	private UnityEngine.UI.Text MainTotalPowerText;
	[SerializeField]
	private GameObject UpgradeTotalPowerElement;
	[SerializeField]
	private UnityEngine.UI.Text UpgradeTotalPowerText;
	/// <summary>
	/// Element 0 gives the full bar width; elements 1, 2 and 3 are the recommended, with-diff and
	/// current power fills, so at least four are needed.
	/// </summary>
	[SerializeField]
	private RectTransform[] UpgradeTotalPowerStripes;

	[SerializeField]
	private GameObject CategoryButtonsParent;
	private UnityEngine.UI.Button[] categoryButtons;
	/// <summary>
	/// Colours of the first category button, captured once and used as the unpressed look for every
	/// category button.
	/// </summary>
	private ColorBlock categoryColorBlock;

	[SerializeField]
	private GameObject MainArsenalPanelParent;
	[SerializeField]
	private GameObject SkinsPanelParent;
	[SerializeField]
	private GameObject SkinsButton;

	[SerializeField]
	private Animator UpgradeAnimator;
	[SerializeField]
	private UnityEngine.UI.Text UpgradeAnimateText;
	[SerializeField]
	private UnityEngine.UI.Image UpgradeAnimateIcon;

	#endregion

	#region Icons in Play action
	public Sprite AccuracySprite;
	public Sprite FireRateSprite;
	public Sprite ZoomSprite;
	public Sprite ClipSizeSprite;
	public Sprite ReloadSprite;
	#endregion

	#region Colors
	public Color mainBlueButtons;
	public Color blue;
	public Color blueLight;
	public Color blueDark;
	public Color greyForPressedButton;
	public Color greyLight;
	public Color greyDark;
	public Color orange;
	public Color green;
	public Color yellow;
	#endregion
	#region Arsenal Global States
	/// <summary>
	/// Decides what MainButtonPressed does and which button blinks after Show.
	/// </summary>
	public ArsenalExtendedStates _currentArsenalState;
	/// <summary>
	/// Only the equipped value lets stripe clicks change the selected upgrade.
	/// </summary>
	public ArsenalMainStates _currentMainArsenalState;
	#endregion Arsenal Global States
	private WeaponItem currentWeapon;

	public GearItem item;
	/// <summary>
	/// Price the buy flow compares against the player's balance; Show assigns it only in the promo
	/// and normal-sale branches.
	/// </summary>
	private int currentWeaponPrice;

	public WeaponItem CurrentWeapon {
		get {
			return currentWeapon;
		}
	}

	public SlotSelection slotSelectionPopup;

	#region Unity callbacks
	void Awake()
	{
		// A second component logs an error and disables itself, so only the first one registers as
		// the instance.
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			DDebug.LogError ("There is a second instance of ArsenalUI component", LogTags.defaultTag);
			enabled = false;
		}
	}

	void Start()
	{

		Init();
	}
		
	/// <summary>
	/// Guarded by inited because SetWhichButtonWasPressed may run before Start. It needs at least
	/// one Button under CategoryButtonsParent, since element 0 supplies the default colours.
	/// </summary>
	void Init()
	{
		if (!inited)
		{
			inited = true;
			categoryButtons = CategoryButtonsParent.GetComponentsInChildren<Button>();
			categoryColorBlock = categoryButtons[0].colors;
			for (int i = 0; i < _StripesWithParameters.Length; i++)
			{
				_StripesWithParameters[i].Init();
			}
			UUI.instance.GetArsenalWeaponController();

			// Paired with the Unregister in OnDestroy; the handler redraws only when the upgraded
			// item is the one on screen.
			EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Register("UserUpgradeItem", OnWeaponUpgraded);
		}
	}

	public void SetWhichButtonWasPressed(int number)
	{
		if (!inited)
		{
			Init();
		}
		// Every button is first reset to the stored default, then only the pressed one gets the
		// grey normal and highlighted colours.
		ColorBlock newBlock = categoryColorBlock;
		for (int i = 0; i < categoryButtons.Length; i++)
		{
			categoryButtons[i].colors = newBlock;
		}
		newBlock.normalColor = greyForPressedButton;
		newBlock.highlightedColor = greyForPressedButton;
		categoryButtons[number].colors = newBlock;
	}

	private bool inited = false;
	#region Basics
	/// <summary>
	/// Restores any promo price left on the item so the discount does not outlive the screen.
	/// </summary>
	public void OnDisable()
	{
		SetOriginalItemPrice();
		UpgradeAnimator.Stop();
	}


	public void OnDestroy()
	{
		EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Unregister("UserUpgradeItem", OnWeaponUpgraded);
		SetOriginalItemPrice();
		instance = null;
	}
	#endregion
	#endregion

	#region Main

	/// <summary>
	/// Requires a WeaponItem. For any other type the cast yields null and the name lookup throws.
	/// </summary>
	public void Show(GearItem item)
	{
		Debug.Log ("+++ ArsenalUI.Show");
		// Always returns to the arsenal panel, which also re-applies the currently selected
		// stripe.
		UpdateSkinAndArsenalPanel (false);
		this.item = item;
		WeaponItem weapon = item as WeaponItem;
		currentWeapon = weapon;
		WeaponNameText.text = weapon.LocalizedName;
		SkinsButton.gameObject.SetActive(weapon.availableSkins.Length > 1);

		MainButton.interactable = true;
		MainButton.targetGraphic.color = green;
		MainButton.gameObject.SetActive (true);
		DeliveryElement.SetActive(false);
		ShowPriceElement.SetActive(true);
		MainSoftMoneyIcon.SetActive(true);
		MainHardMoneyIcon.SetActive(false);
		MainTotalPowerElement.SetActive (true);
		UpgradeTotalPowerElement.SetActive (false);
		WinFromCrateElement.SetActive(false);
		SaleElement.SetActive(false);
		PlayButton.SetActive(false);

		WeaponTierText.text = Localization.Get("arsenalTier") + " " + weapon.tier;
		for (int i = 0; i < _StripesWithParameters.Length; i++)
		{
			_StripesWithParameters[i].WeaponWasShown(weapon, _currentMainArsenalState, false);
		}
		#region Check which Upgrade is available
		//Znalezienie najtanszego ulepszenia
		int lowestUpgradeCost = 1000000;
		// Picks the cheapest non-zero upgrade cost; a cost of 0 is skipped. With costs 300, 0, 150
		// the loop selects index 2. Ties keep the lower index because the comparison is strict. If
		// every cost is 0, the previous selection stays.
		for (int i = 0; i < _StripesWithParameters.Length; i++)
		{
			if (lowestUpgradeCost > _StripesWithParameters[i].GetCurrentUpgradeCost() && _StripesWithParameters[i].GetCurrentUpgradeCost() != 0)
			{
				lowestUpgradeCost = _StripesWithParameters[i].GetCurrentUpgradeCost();
				_currentSelectedUpgradeStripe = i;
			}
		}
		//zaznaczenie najtanszego ulepszenia jako wybranego
		for (int i = 0; i < _StripesWithParameters.Length; i++)
		{
			// Only the selected stripe is re-shown with its selected flag set.
			if (_currentSelectedUpgradeStripe == i)
			{
				_StripesWithParameters[i].WeaponWasShown(weapon, _currentMainArsenalState, true);
			}
		}

		#endregion
		//Sprawdzenie stanu w którym jest dany item
		if (!PersistentDataAccessors.ItemIsBought(item))
		{
			_currentMainArsenalState = ArsenalMainStates.dont_have;
			//Czy jeszcze go nie ma ale trzeba go wymienic w skrzyni
			if (weapon.crateOnly)
			{
				_currentArsenalState = ArsenalExtendedStates.crate;
				MainSoftMoneyIcon.SetActive(false);
				WinFromCrateElement.SetActive(true);
				
				MainButtonPriceText.text = "WIN THE GUN";
				MainButtonPriceText.gameObject.GetComponent<UUIExtendedLocalize> ().SetKey ("crateExclusive");
				
				MainButton.targetGraphic.color = yellow;
			}
			else
			{
				if (WeaponArsenalPromoManager.IsPromoFor (item))
				{
					// Integer truncation of the percent price: a price of 999 at 80 percent gives
					// 799.2, shown and charged as 799.
					int promotedItemPrice = (int)(item.Price * WeaponArsenalPromoManager.GetPromoPricePercent () / 100f);
					SaleHardMoneyIcon.SetActive (!item.CurrencyTypeIsSoft);
					SaleSoftMoneyIcon.SetActive (item.CurrencyTypeIsSoft);	
					_currentArsenalState = ArsenalExtendedStates.promo;
					ShowPriceElement.SetActive (false);
					SaleElement.SetActive (true);
					SaleElementOldPriceText.text = weapon.Price.ToString ();
					SaleElementCurrentPriceText.text = promotedItemPrice.ToString ();
					SaleElementSaleValueText.text = "-" + WeaponArsenalPromoManager.GetPromoPercentOff () + "%";
					currentWeaponPrice = promotedItemPrice;
				}
				else
				{
					_currentArsenalState = ArsenalExtendedStates.buy;
				
					MainHardMoneyIcon.SetActive(!item.CurrencyTypeIsSoft);
					MainSoftMoneyIcon.SetActive(item.CurrencyTypeIsSoft);
					MainButtonPriceText.text = weapon.Price.ToString();
					currentWeaponPrice = weapon.Price;
				}
			}

			WeaponStatusParent.SetActive(false);
		}
		else
		{
			//czy jest już przypisana do slota
			if (PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey) || PersistentDataAccessors.ItemIsEquippedInSlot("pistol", item.itemKey))
			{
				WeaponStatusParent.SetActive(true);

				MainTotalPowerElement.SetActive (false);
				UpgradeTotalPowerElement.SetActive (true);

				WeaponStatusText.gameObject.GetComponent<UUIExtendedLocalize> ().SetKey ("arsenalequipped");
				_currentMainArsenalState = ArsenalMainStates.equipped;

				//Sprawdzanie stanu w jakim jest aktualnie wybrane ulepszenie
				if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType))
				{
					//Mamy obecnie dostawę ulepszenia
					ShowDeliveryElement();
				}
				else
				{
					//mamy wgrany obecnie wszystko co jest wymagane do używania itemu
					if (GetRecomendedWeaponPower() <= weapon.WeaponPower)
					{
						_currentArsenalState = ArsenalExtendedStates.play;
						ShowPlayButton();
					}
					else
					{
						_currentArsenalState = ArsenalExtendedStates.equipped;
					}
					//sprawdzamy czy wybrane ulepszenie jest maksymalne
					CheckIfUpgradeIsMax(_currentSelectedUpgradeStripe);
				}
			} else
			{
				// Owned but not in a slot, so the main button becomes an equip action with no
				// price icon.
				_currentArsenalState = ArsenalExtendedStates.bought;
				_currentMainArsenalState = ArsenalMainStates.bought;
				MainSoftMoneyIcon.SetActive(false);
				WeaponStatusParent.SetActive(true);
				WeaponStatusText.gameObject.GetComponent<UUIExtendedLocalize> ().SetKey ("owned");
				MainButtonPriceText.gameObject.GetComponent<UUIExtendedLocalize> ().SetKey ("actionequip");
			}
		}
		UpdateTotalPower (_StripesWithParameters [0].GetCurrentUpgradeTotalPowerDiff ());


		//Animacja ramki w zależności od ustawień akcji, które trzeba wykonać.
		if (_currentArsenalState == ArsenalExtendedStates.play)
		{
			// The blink component is added on first use and afterwards only toggled. In the
			// delivery state neither button's blink is changed.
			if (PlayButton.gameObject.GetComponent<UIMaskBlinkAnim>() == null)
			{
				PlayButton.gameObject.AddComponent<UIMaskBlinkAnim>();
			}
			else
			{
				PlayButton.gameObject.GetComponent<UIMaskBlinkAnim>().CanAnimate = true;
			}
			if (MainButtonBlink.GetComponent<UIMaskBlinkAnim>() != null)
			{
				MainButtonBlink.GetComponent<UIMaskBlinkAnim>().CanAnimate = false;
			}
		} 
		else if (_currentArsenalState != ArsenalExtendedStates.delivery)
		{
			if (MainButtonBlink.GetComponent<UIMaskBlinkAnim>() == null)
			{
				MainButtonBlink.AddComponent<UIMaskBlinkAnim>();
			}
			else
			{
				MainButtonBlink.GetComponent<UIMaskBlinkAnim>().CanAnimate = true;
			}
			if (PlayButton.gameObject.GetComponent<UIMaskBlinkAnim>() != null)
			{
				PlayButton.gameObject.GetComponent<UIMaskBlinkAnim>().CanAnimate = false;
			}
		}


	}

	/// <summary>
	/// Prefers the mission currently viewed, then the last mission played. With neither, it returns
	/// 0, so any weapon counts as powerful enough.
	/// </summary>
	private float GetRecomendedWeaponPower()
	{
		if (MissionView.instance != null)
		{
			return MissionView.instance.LastViewedMission.RecommendedWeaponPower;
		}
		else if (MissionView.LastMissionPlayed != null)
		{
			return MissionView.LastMissionPlayed.RecommendedWeaponPower;
		}
		Debug.LogError("Check ChallengeMissionSlot");
		return 0f;
	}

	public void UpdateParametersStripes(int upgradeType)
	{
		UpdateParameterStripe(upgradeType);
	}

	public void ParameterStripeButtonPressed(int upgradeType)
	{
		// Clicks are ignored, without sound, unless the shown weapon is equipped.
		if (_currentMainArsenalState == ArsenalMainStates.equipped)
		{
			NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
			UpdateParameterStripe(upgradeType);
		}
	}


	/// <summary>
	/// Selects the stripe, redraws the power bar with that upgrade's power gain, then shows either
	/// the delivery timer or the upgrade button, plus Play when the weapon already meets the
	/// recommended power.
	/// </summary>
	private void UpdateParameterStripe(int upgradeType)
	{
		if (_currentMainArsenalState == ArsenalMainStates.equipped)
		{
			_currentSelectedUpgradeStripe = upgradeType;
			for (int i = 0; i < _StripesWithParameters.Length; i++)
			{
				_StripesWithParameters[i].StripeWasClicked(upgradeType == i);
			}
			//czy jest maksymalne
			CheckIfUpgradeIsMax(upgradeType);
			//update totalpower z dodaniem nowego ulepszenia
			int totalPowerDiff = _StripesWithParameters[upgradeType].GetCurrentUpgradeTotalPowerDiff();
			// The returned flag compares current power only; the diff affects the drawing, not
			// whether Play appears.
			bool canUseWeapon = UpdateTotalPower(totalPowerDiff);
			//Sprawdzanie w jakim stanie jest ulepszenie
			if (PersistentDataAccessors.IsWaitingForUpgradeDelivery(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType))
			{
				//Mamy obecnie dostawę ulepszenia
				ShowDeliveryElement();
			}
			else
			{
				//mamy wgrany obecnie wszystko co jest wymagane do używania itemu
				if (canUseWeapon)
				{
					_currentArsenalState = ArsenalExtendedStates.play;
					ShowPlayButton();
				}
				else
				{
					_currentArsenalState = ArsenalExtendedStates.equipped;
				}
				//sprawdzamy czy wybrane ulepszenie jest maksymalne
				CheckIfUpgradeIsMax(_currentSelectedUpgradeStripe);
				MainButton.gameObject.SetActive (true);
				DeliveryElement.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A maxed stripe shows "MAX" and disables the button; otherwise the button shows the stripe's
	/// next cost with the soft-currency icon.
	/// </summary>
	private void CheckIfUpgradeIsMax(int whatStripe)
	{
		if (_StripesWithParameters[whatStripe].IsMaxUpgraded)
		{
			MainButtonPriceText.text = "MAX";
			MainSoftMoneyIcon.SetActive(false);
			MainButton.interactable = false;
		} else
		{
			MainSoftMoneyIcon.SetActive(true);
			MainButton.interactable = true;
			MainButtonPriceText.text = _StripesWithParameters[whatStripe].GetCurrentUpgradeCost().ToString();
		}
	}

	private void ShowPlayButton()
	{
		PlayButton.SetActive(true);
	}

	public void MainButtonPressed()
	{
		NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
		// Buy and promo share the purchase flow, while equipped and play both upgrade the selected
		// stripe. Delivery only logs, because ShowDeliveryElement hides the main button, and
		// delivered does nothing.
		switch (_currentArsenalState)
		{
		case ArsenalExtendedStates.buy:
				OnBuyButtonPressed();
				break;
			case ArsenalExtendedStates.promo:
				OnBuyButtonPressed();
				break;
			case ArsenalExtendedStates.crate:
				WinFromCrateElement.GetComponent<UIMapButton> ().OnClick ();
				break;
			case ArsenalExtendedStates.bought:
				EquipButtonPressed();
				break;
		case ArsenalExtendedStates.equipped:
				UpgradeWeaponButtonPressed();
				break;
			case ArsenalExtendedStates.delivery:
				DDebug.Log("mnie tu nie powinno byc", LogTags.defaultTag);
				break;
			case ArsenalExtendedStates.delivered:
				break;
			case ArsenalExtendedStates.play:
				UpgradeWeaponButtonPressed();
				break;
			default:DDebug.Log("COS NIE TAK", LogTags.defaultTag); break;
		}
	}

	public void InstantDeliveryButtonPressed()
	{
		_StripesWithParameters[_currentSelectedUpgradeStripe].DeliveryButtonPressed(item, DeliveryElement.GetComponent<UpgradeDeliveryElement>());
	}

	/// <summary>
	/// Called once an upgrade is delivered instantly: it spins the weapon model, plays the upgrade
	/// animation with the stripe's icon, then redraws through Show.
	/// </summary>
	public void InstantDelivery(string paramDiffText, string stripeName, int spriteNumber)
	{
		WeaponRotatingController.instance.SwipeDetect(90f, true);
		UpgradeAnimator.SetTrigger("UpgradeTriger");
		UpgradeAnimateText.text = paramDiffText + " " + stripeName;
		UpgradeAnimateIcon.sprite = _StripesWithParameters[spriteNumber]._MainIcon.sprite;
		DeliveryElement.SetActive(false);
		MainButton.gameObject.SetActive(true);
		Show(item);
	}

	public void OnWeaponUpgraded(GearItem item, string name, GearItemUpgrade upgrade, int upgradeLevel)
	{
		// Reference comparison, so events for other items leave the screen untouched.
		if (item != null && item == this.item)
		{
			Show(item);
		}
	}

	public void EquipButtonPressed()
	{
		// Both the confirm and cancel callbacks redraw, so the status reflects whatever slot
		// choice was made.
		slotSelectionPopup.Show((WeaponItem)item, () => Show(item), () => Show(item));
	}

	private void UpgradeWeaponButtonPressed()
	{
		_StripesWithParameters [_currentSelectedUpgradeStripe].UpgradeWeaponButtonPressed (item);
	}

	public void ShowDeliveryElement()
	{
		// Hiding the main button here keeps MainButtonPressed from running in the delivery state.
		_currentArsenalState = ArsenalExtendedStates.delivery;
		DeliveryElement.GetComponent<UpgradeDeliveryElement>().SetItem(item, _StripesWithParameters[_currentSelectedUpgradeStripe].thisType);
		DeliveryElement.SetActive(true);
		MainButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns true only for an equipped weapon whose power meets the recommended power; otherwise
	/// it just writes the plain power text and returns false.
	/// </summary>
	private bool UpdateTotalPower(int _totalPowerDiff)
	{
		if (item != null)
		{
			if (_currentMainArsenalState == ArsenalMainStates.equipped)
			{
				WeaponItem weapon = (WeaponItem)item;
				string diffStr = _totalPowerDiff == 0 ? string.Empty : " + " + _totalPowerDiff + " ";
				UpgradeTotalPowerText.text = " <size=35><color=white>" + ((WeaponItem)item).WeaponPower
					+ "</color><color=orange>" + diffStr + "</color></size>/" + ((WeaponItem)item).MaxWeaponPower;
				float fullWidth;
				fullWidth = UpgradeTotalPowerStripes [0].rect.width;
				// Each value is first a fraction of the range from base power to max power, then
				// turned into how far the bar's right edge is pulled in. Example with base 100,
				// max 500, power 300, diff 50, recommended 400 and width 200: fractions are 0.5,
				// 0.625 and 0.75, giving insets of 70, 52.5 and 35, since only 70 percent of the
				// width is used.
				float _totalPowerForItem = (weapon.WeaponPower - weapon.weaponBasePower) / (float)(weapon.MaxWeaponPower - weapon.weaponBasePower);
				float _totalPowerPlusDiff = (weapon.WeaponPower - weapon.weaponBasePower + _totalPowerDiff) / (float)(weapon.MaxWeaponPower - weapon.weaponBasePower);
				float _recomendedPower = (this.GetRecomendedWeaponPower() - weapon.weaponBasePower) / (float)(weapon.MaxWeaponPower - weapon.weaponBasePower);
				_totalPowerForItem = (1f - _totalPowerForItem) * fullWidth * 0.7f;
				_totalPowerPlusDiff = (1f - _totalPowerPlusDiff) * fullWidth * 0.7f;
				_recomendedPower = (1f - _recomendedPower) * fullWidth * 0.7f;
				// Only the recommended marker is clamped, so a recommendation below base power
				// cannot push it past the bar.
				_recomendedPower = Mathf.Clamp(_recomendedPower, 0, fullWidth);
				UpgradeTotalPowerStripes [1].offsetMax = new Vector2 (-_recomendedPower, 0);
				UpgradeTotalPowerStripes [2].offsetMax = new Vector2 (-_totalPowerPlusDiff, 0);
				UpgradeTotalPowerStripes [3].offsetMax = new Vector2 (-_totalPowerForItem, 0);
				return this.GetRecomendedWeaponPower() <= weapon.WeaponPower;
			}
			MainTotalPowerText.text = " <size=35><color=white>" + ((WeaponItem)item).WeaponPower + "</color></size>/" + ((WeaponItem)item).MaxWeaponPower;
			return false;
		}
		return false;
	}

	private void OnBuyButtonPressed()
	{
		// Read before any popup opens, so the promo decision is fixed for the whole purchase.
		bool isItemPromoted = WeaponArsenalPromoManager.IsPromoFor (item);
		EvtDelegate onSuccess = delegate ()
		{
			slotSelectionPopup.Show (currentWeapon, () => Show (item), () => Show (item));
		};

		float currencyInPossesion = item.CurrencyTypeIsSoft ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;
		
		// Compares against the balance of the item's own currency type.
		if (currentWeaponPrice <= currencyInPossesion)
		{
			PopupLoader.PopupDelegate<ConfirmationPopup> loader = delegate (ConfirmationPopup popup)
			{	
				if (isItemPromoted) {
					// Writing the promo price into the item lets the confirmation popup and
					// BuyItem both use the discounted amount.
					SetItemPromoPrice(currentWeaponPrice);
				}

				popup.Show(
					item, () =>
					{
						// On success the discounted price stays on the item until
						// SetOriginalItemPrice runs, which OnDisable and OnDestroy also do.
						if(PersistentDataAccessors.BuyItem(item))
						{
							onSuccess.Invoke();
						}else
						{
							SetOriginalItemPrice();
						}
					},
					() =>
					{
						SetOriginalItemPrice();
					}
				);
			};

			PopupLoader.Instance.GetPopup(loader, null);
		}
		else
		{
			// Without enough soft currency, when gold can be bought with the other currency, the
			// player is told the shortfall and offered the coins screen.
			if(item.CurrencyTypeIsSoft && UserPreferences.CanGoldBeBoughtForEagles)
			{
               PopupLoader.PopupDelegate<ConfirmRejectMonit> loader = delegate (ConfirmRejectMonit popup) {

				popup.onConfirmClick = (GameObject go) =>
					{
					UIMap.Show("coins", null);
				};
					// Shortfall shown to the player: a price of 800 with 650 held gives 150.
					float realPrice = currentWeaponPrice - currencyInPossesion;
					string message =
					Localization.Get("notEnoughResource") +
					realPrice +
					Localization.Get("shortOfCoins") + "\n" +
					Localization.Get("wantSomeMore").ToUpper();
					
					popup.Show(Localization.Get("balancepopupcoinsheader"), message, queue:false);
										
					popup.SetConfirmButtonLabel(Localization.Get("menuButtonOffers"));
					};
				PopupLoader.Instance.GetPopup(loader, null);
			}
			else
			{
				// In the remaining cases, the purchase popup runs first and its success callback
				// opens the same confirmation flow as the enough-money path.
				PopupLoader.PopupDelegate<PurchasePopup> loader = delegate (PurchasePopup purchasePopup)
				{
					PurchasePopup.Instance.Show(
						currentWeaponPrice, item.CurrencyTypeIsSoft, "BUY_GEAR",
						delegate ()
						{
							PopupLoader.PopupDelegate<ConfirmationPopup> confirmationLoader = delegate (ConfirmationPopup popup)
							{
								if (isItemPromoted) {
									SetItemPromoPrice(currentWeaponPrice);
								}

								popup.Show(
									item, () =>
									{
										if(PersistentDataAccessors.BuyItem(item))
										{
											onSuccess.Invoke();
										}else
										{
											SetOriginalItemPrice();
										}
									},
									() =>
									{
										SetOriginalItemPrice();
									}
								);
							};
							PopupLoader.Instance.GetPopup(confirmationLoader, null);
						},
						null,
						""
					);
				};

				PopupLoader.Instance.GetPopup(loader, null);
			}
		}
	}

	/// <summary>
	/// Must not run twice without a restore in between, or the promo price would be saved as the
	/// original.
	/// </summary>
	private void SetItemPromoPrice(int price) {
		originalItemPrice = item.Price;
		item.Price = price;
	}

	private void SetOriginalItemPrice() {
		// The -1 sentinel makes repeated calls return early after the first restore.
		if (originalItemPrice < 0) {
			return;
		}

		item.Price = originalItemPrice;
		originalItemPrice = -1;
	}

	#endregion
	public void SetCurrentButtonToCurrent(int numberOfButton)
	{
		
	}

	public void SwitchBetweenSkinsAndArsenalButtonPressed(bool isFromArsenal)
	{
		NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
		SwitchBetweenSkinsAndArsenal(isFromArsenal);
	}

	/// <summary>
	/// True moves to the skins panel; false returns to the arsenal and first lets the skins panel
	/// run its exit handling. The switch happens only when the camera allows full screen.
	/// </summary>
	public void SwitchBetweenSkinsAndArsenal(bool isFromArsenal)
	{
		if (CameraMenuZoom.instance.CanFullScreen)
		{
			if (!isFromArsenal && SkinsPanelParent.activeSelf)
			{
				SkinsPanelParent.GetComponent<SkinsUI>().OnExitFormSkins();
			}
			UpdateSkinAndArsenalPanel(isFromArsenal);
		}
	}

	private void UpdateSkinAndArsenalPanel(bool isFromArsenal)
	{
		SkinsPanelParent.SetActive(isFromArsenal);
		MainArsenalPanelParent.SetActive(!isFromArsenal);

		CameraMenuZoom.instance.ChangeViewMode(isFromArsenal);

		if (!isFromArsenal)
		{
			UpdateParametersStripes(_currentSelectedUpgradeStripe);
		}
	}

	public void DoubleTap()
	{
		if (TutorialManager.TutorialPassed())
		{
			// Toggles to whichever panel is not active; it is ignored until the tutorial is
			// passed.
			SwitchBetweenSkinsAndArsenal(MainArsenalPanelParent.activeSelf);
		}
	}

	public void PlayButtonPressed()
	{
		NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
		UIMap.Show("worldView", null);
	}
}
