/*
 * A bar of four boost buttons that shows owned counts and, in game, a radial fill for each. Start
 * wires each button that has a radial to UseItem. UseItem spends an owned item or, when none is
 * left, opens a buy flow that pauses play outside PvP. Global events refresh the counts, hide
 * single buttons, and lock or unlock use. buyClicked and buyCooldown keep to one buy flow at a
 * time, and they stop a tap that spent the last item from starting a purchase right away.
 */
using UnityEngine;

public class BoostItemDisplay : MonoBehaviour
{
	public struct Events
	{
		public const string UPDATE_BOOSTS_COUNT = "BoostItemDisplay.UPDATE_BOOSTS_COUNT";
		public const string HIDE_GRENADES = "BoostItemDisplay.HIDE_GRENADES";
		public const string HIDE_ADRENALINE = "BoostItemDisplay.HIDE_ADRENALINE";
		public const string HIDE_SPOTTER = "BoostItemDisplay.HIDE_SPOTTER";
		public const string LOCK_BOOSTS = "BoostItemDisplay.LOCK_BOOSTS";
		public const string UNLOCK_BOOSTS = "BoostItemDisplay.UNLOCK_BOOSTS";
	}


	
	public UILabel grenades;
	public UILabel medkits;
	public UILabel adrenalines;
	public UILabel spotters;
	
	public UIButtonDelegate grenadeDelegate;
	public UIButtonDelegate medkitDelegate;
	public UIButtonDelegate adrenilneDelegate;
	public UIButtonDelegate spotterDelegate;
	
	public GearItem grenadeItem;
	public GearItem medkitItem;
	public GearItem adrenilneItem;
	public GearItem spotterItem;
	
	[Header("In Game variables: (null in main menu)")]
	public int maxBoosts = 5;
	
	public UISprite grenadesRadial;
	public UISprite medkitsRadial;
	public UISprite adrenalinesRadial;
	public UISprite spotterRadial;

	public AudioSource adrenalineUseSound;
	public AudioSource medkitUseSound;
	public AudioSource spoterUseSound;

	/// <summary>
	/// Counted in frames, not seconds: Update lowers buyCooldown by one each frame, so after an
	/// item is used, a tap on an empty button can buy only 50 frames later.
	/// </summary>
	const int BUYCOOLDOWN_START = 50;
	int buyCooldown;
	bool _isLocked = false;

	/// <summary>
	/// In the harbor set, mission indices below this start with the adrenaline, grenade and medkit
	/// buttons hidden.
	/// </summary>
	public const int showAfterWhichMission = 2;
	
	/// <summary>
	/// True while a buy flow is open, so further taps on empty buttons open no second flow; it is
	/// cleared by UnpauseAndUnlockButton or by the PvP shortfall notice.
	/// </summary>
	bool buyClicked;

	void Update()
	{
		if(buyCooldown > 0)
		{
			buyCooldown--;
		}
	}

	void Start()
	{
		if(!UnityHelpers.SceneHelpers.IsCurrentScene("MainMenu"))
		{
			// The set name is compared in lower case, so any casing matches. The ownership check
			// below shows all three buttons again if any of those items is owned, even early in
			// harbor.
			if(UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.name.ToLower() == "harbor")
			{
				int nextMission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.GetCurrentMainMissionIndex();
				if(nextMission < showAfterWhichMission)
				{
					adrenilneDelegate.gameObject.SetActive(false);
					grenadeDelegate.gameObject.SetActive(false);
					medkitDelegate.gameObject.SetActive(false);
				}
			}
			
			if(EquipmentManager.Instance.GetInventoryItemCount(adrenilneItem) > 0 ||
			   EquipmentManager.Instance.GetInventoryItemCount(grenadeItem) > 0 ||
			   EquipmentManager.Instance.GetInventoryItemCount(medkitItem) > 0)
			{
				adrenilneDelegate.gameObject.SetActive(true);
				grenadeDelegate.gameObject.SetActive(true);
				medkitDelegate.gameObject.SetActive(true);
			}
		}
		
		// A button gets its click handler and its first count only when both it and its radial are
		// set; otherwise Start leaves it alone.
		if(grenadeDelegate && grenadesRadial)
		{
			grenadeDelegate.onClickHandler = () => 
			{
				UseItem(grenadeItem, grenades, grenadesRadial);
			};
			
			UpdateItemInfo(grenadeItem, grenades, grenadesRadial);
		}

		if(medkitDelegate && medkitsRadial)
		{
			medkitDelegate.onClickHandler = () => 
			{
				UseItem(medkitItem, medkits, medkitsRadial);
			};
			
			UpdateItemInfo(medkitItem, medkits, medkitsRadial);
		}
		
		if(adrenilneDelegate && adrenalinesRadial)
		{
			adrenilneDelegate.onClickHandler = () => 
			{
				UseItem(adrenilneItem, adrenalines, adrenalinesRadial);
			};
			
			UpdateItemInfo(adrenilneItem, adrenalines, adrenalinesRadial);
		}
		
		if(spotterDelegate && spotterRadial)
		{
			spotterDelegate.onClickHandler = () => 
			{
				UseItem(spotterItem, spotters, spotterRadial);
			};
			
			UpdateItemInfo(spotterItem, spotters, spotterRadial);
		}

		// Plays a use sound when activateBonus is raised with a medkit or bullet-time item.
		EvtBase<EvtDelegate<GearItem>>.Register("activateBonus", OnPowerupUsed);
	}

	void OnEnable()
	{
		EvtBase<EvtDelegate>.Register(Events.UPDATE_BOOSTS_COUNT, UpdateBoostsCount);
		EvtBase<EvtDelegate>.Register(Events.HIDE_GRENADES, HideGrenades);
		EvtBase<EvtDelegate>.Register(Events.HIDE_ADRENALINE, HideAdrenaline);
		EvtBase<EvtDelegate>.Register(Events.HIDE_SPOTTER, HideSpotter);
		EvtBase<EvtDelegate>.Register(Events.LOCK_BOOSTS, LockBoosts);
		EvtBase<EvtDelegate>.Register(Events.UNLOCK_BOOSTS, UnlockBoosts);

		// Each enable clears any earlier lock and reloads all four counts.
		_isLocked = false;
		UpdateBoostsCount();
	}

	void UpdateBoostsCount()
	{
		grenades.text = EquipmentManager.Instance.GetInventoryItemCount(grenadeItem).ToString();
		medkits.text = EquipmentManager.Instance.GetInventoryItemCount(medkitItem).ToString();
		adrenalines.text = EquipmentManager.Instance.GetInventoryItemCount(adrenilneItem).ToString();
		spotters.text = EquipmentManager.Instance.GetInventoryItemCount(spotterItem).ToString();
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister(Events.UPDATE_BOOSTS_COUNT, UpdateBoostsCount);
		EvtBase<EvtDelegate>.Unregister(Events.HIDE_GRENADES, HideGrenades);
		EvtBase<EvtDelegate>.Unregister(Events.HIDE_ADRENALINE, HideAdrenaline);
		EvtBase<EvtDelegate>.Unregister(Events.HIDE_SPOTTER, HideSpotter);
		EvtBase<EvtDelegate>.Unregister(Events.LOCK_BOOSTS, LockBoosts);
		EvtBase<EvtDelegate>.Unregister(Events.UNLOCK_BOOSTS, UnlockBoosts);

		EvtBase<EvtDelegate<GearItem>>.Unregister("activateBonus", OnPowerupUsed);

	}
	
	void UseItem(GearItem item, UILabel label, UISprite radial)
	{
		// While locked, every tap is ignored, buy taps included, and the display is not refreshed.
		if(_isLocked) return;

		int itemQuantity = EquipmentManager.Instance.GetInventoryItemCount(item);
		
		if(itemQuantity <= 0)
		{
			// A buy flow opens only when no flow is open and the cooldown has run out, so a tap
			// within 50 frames of spending the last item does nothing.
			if(buyCooldown <= 0 && !buyClicked)
			{
				BuyBoost(item, label, radial);
				buyClicked = true;
			}
		}
		else
		{
				buyCooldown = BUYCOOLDOWN_START;
				EquipmentManager.Instance.UseInventoryItem(item);
		}
		
		// Refreshes the label and the fill whether an item was used, a flow opened or nothing
		// happened.
		UpdateItemInfo(item, label, radial);
	}

	void UpdateItemInfo(GearItem item, UILabel label, UISprite radial)
	{
		int itemCount = EquipmentManager.Instance.GetInventoryItemCount(item);
		label.text = itemCount.ToString();
		// A full maxBoosts gives a 0.9 fill: 5 of 5 gives 0.9, 2 of 5 gives 0.36, and counts above
		// maxBoosts go past 0.9.
		radial.fillAmount = (itemCount/(float)maxBoosts)*0.9f;
	}

	/// <summary>
	/// Pauses play and opens a purchase popup for the item's price. The success callback refreshes
	/// this item, and both callbacks end in UnpauseAndUnlockButton.
	/// </summary>
	void BuyBoostPack(GearItem item, UILabel label, UISprite radial)
	{
		UnityHelpers.MonoSingleton<PlayerManager>.instance.Pause(false);

		PopupLoader.PopupDelegate<PurchasePopup> showPurchase = delegate(PurchasePopup purchasePopup)
		{
			purchasePopup.Show(item.Price, false, "BUY_BOOST", delegate {
				UpdateItemInfo(item, label, radial);
				UnpauseAndUnlockButton();
			}, UnpauseAndUnlockButton, item.itemKey);
		};
		
		PopupLoader.Instance.GetPopup(showPurchase);
	}
	
	void BuyBoost(GearItem item, UILabel label, UISprite radial)
	{
		// In PvP, play is not paused, and a shortfall shows a notice instead of the purchase flow.
		bool isPlayingPvP = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper;
		if(!isPlayingPvP)
		{
			UnityHelpers.MonoSingleton<PlayerManager>.instance.Pause(false);
		}
		
				PopupLoader.PopupDelegate<ConfirmationPopup> showPopup = delegate(ConfirmationPopup popup)
				{
					popup.Show(item, delegate
					{
						// Currency is checked after the player confirms, and enough buys at once.
						// Otherwise, outside PvP, a purchase popup opens, and its success callback
						// shows the same confirmation again to finish the buy.
						if(UserPreferences.HardCurrency >= item.Price)
						{
							PersistentDataAccessors.BuyPowerup(item as PowerupItem);
							UnpauseAndUnlockButton();
							UpdateItemInfo(item, label, radial);
						}
						else if(!isPlayingPvP) 
						{
							PopupLoader.PopupDelegate<PurchasePopup> showPurchase = delegate(PurchasePopup purchasePopup)
							{
								purchasePopup.Show (item.Price, false, "BUY_BOOST", delegate {
									popup.Show(item, delegate {
										PersistentDataAccessors.BuyPowerup(item as PowerupItem);
										UpdateItemInfo(item, label, radial);
										UnpauseAndUnlockButton();
									}, UnpauseAndUnlockButton);
								}, UnpauseAndUnlockButton);
							};
							
							PopupLoader.Instance.GetPopup(showPurchase);
						}
						else
						{
							PopupLoader.PopupDelegate<ConfirmMonit> hardCurrencyNotification = delegate(ConfirmMonit onFound)
							{
								string curFound = Localization.Get("downloaderrorheader");							
								// The shortfall is the price minus held currency: a price of 30
								// with 12 held shows 18.
								string curNotFound = Localization.Get("notEnoughResource") + (item.Price - UserPreferences.HardCurrency) + Localization.Get("shortOfEagles");							
								onFound.Show(curFound, curNotFound);
							};
							
							PopupLoader.Instance.GetPopup(hardCurrencyNotification);
							// PvP took no pause when the flow opened, so only the button is unlocked.
							buyClicked = false;
						}

					}, UnpauseAndUnlockButton);
				};
				
				PopupLoader.Instance.GetPopup(showPopup);
	}
	
	/// <summary>
	/// Ends each buy flow: it clears buyClicked so a later tap can buy again, and it resumes play.
	/// It also runs in PvP after a direct buy or a cancel.
	/// </summary>
	void UnpauseAndUnlockButton()
	{
		buyClicked = false;
		
		UnityHelpers.MonoSingleton<PlayerManager>.instance.Resume(false);
	}

	void OnPowerupUsed(GearItem item)
	{
		// Medkit is checked first; items of neither type play no sound.
		MedikitItem p = item as MedikitItem;
		if(p != null)
		{
			medkitUseSound.Play();
			return;
		}
		
		BulletTimeItem bt = item as BulletTimeItem;
		if(bt != null)
		{
			adrenalineUseSound.Play();
			return;
		}
	}
	
	void HideGrenades()
	{
		grenadeDelegate.gameObject.SetActive(false);
	}
	
	void HideAdrenaline()
	{
		adrenilneDelegate.gameObject.SetActive(false);
	}
	
	void HideSpotter()
	{
		spotterDelegate.gameObject.SetActive(false);
	}

	void UnlockBoosts()
	{
		_isLocked = false;
	}

	/// <summary>
	/// Holds until UNLOCK_BOOSTS arrives or the next OnEnable.
	/// </summary>
	void LockBoosts()
	{
		_isLocked = true;
	}
}
