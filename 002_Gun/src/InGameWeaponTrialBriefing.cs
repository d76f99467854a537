/*
 * Weapon-trial briefing that offers one weapon, with its stats and icon, to try in the mission
 * before gameplay starts. Awake filters the candidates and wires the buttons. Each enable then
 * picks a weighted random candidate, or, before the tutorial is passed, the tutorial's offered
 * weapon. Paying hard currency fires a new-weapon animation, raises the price and locks the change
 * button until UnlockChangeWeaponButton is called. Play stores the trial weapon, equips it
 * alongside the primary weapon, and waits behind a loading notice for the player weapon to
 * initialize before starting gameplay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class InGameWeaponTrialBriefing : MonoBehaviour
{
	private const int targetWeaponIconWidth = 540;
	private const int maxWeaponIconHeight = 260;

	/// <summary>
	/// Candidates for the trial. weaponChanceMultiplier holds their weights at the same indexes,
	/// and every removal is applied to both lists to keep them aligned.
	/// </summary>
	public List<WeaponItem> survivalWeapons;
	public List<int> weaponChanceMultiplier;
	public UIButtonDelegate playButton;
	public UIButtonDelegate changeWeaponButton;
	public UITexture weaponIcon;
	public UILabelExt headerLabel;
	public UILabelExt weaponNameLabel;
	public UILabelExt weaponTierLabel;
	public UILabelExt firepowerLabel;
	public UILabelExt accuracyLabel;
	public UILabelExt firerateLabel;
	public UILabelExt clipSizeLabel;
	public UILabelExt reloadLabel;
	public UILabelExt changePriceLabel;

	/// <summary>
	/// Hard-currency price of the next weapon change. It starts at 1 and rises after each change,
	/// as described at IncrementChangeWeaponPrice.
	/// </summary>
	private int weaponChangePrice = 1;
	private Animator animator;
	private bool lockChangeWeaponButton;
	private int newWeaponAnimHash;
	private WeaponItem selectedWeapon;
	private WeaponSkin selectedWeaponSkin;
	private string oldWeapon;
	/// <summary>
	/// Key of the last weapon offered. SetRandomItem rerolls to avoid offering that key again while
	/// another key is available.
	/// </summary>
	private string lastRandomedWeapon;
	private bool playButtonPressed;


	void Awake()
	{
		animator = GetComponent<Animator>();

		lastRandomedWeapon = string.Empty;
		lockChangeWeaponButton = false;
		newWeaponAnimHash = Animator.StringToHash("NewWeapon");
		oldWeapon = PersistentDataAccessors.GetEquippedItemInSlot("weapon");

		// Seeding with the secondary weapon's key keeps the first random pick from offering that
		// weapon whenever another candidate exists.
		lastRandomedWeapon = EquipmentManager.Instance.GetSecondaryWeapon().itemKey;

		changePriceLabel.text = weaponChangePrice.ToString();

		// Filtering runs once here, before OnEnable makes its first pick, so random choices only
		// ever see the filtered list.
		RemoveWeakerWeapons();

		playButton.onClickHandler = delegate
		{
			// Keeps the PlayMission coroutine from starting twice. The flag is never reset in this
			// class.
			if (!playButtonPressed)
			{
				playButtonPressed = true;
				StartCoroutine(PlayMission());
			}
		};

		// The change option appears only after the tutorial, matching OnEnable, which otherwise
		// offers the fixed tutorial weapon.
		changeWeaponButton.gameObject.SetActive(TutorialManager.TutorialPassed());
		changeWeaponButton.onClickHandler = delegate
		{
			if (!lockChangeWeaponButton)
			{
				// Without enough hard currency, a purchase popup for the price is shown instead.
				// Its callback runs ChangeWeapon, which then deducts the price.
				if (UserPreferences.HardCurrency >= weaponChangePrice)
				{
					ChangeWeapon();
				}
				else
				{
					// Spawn purchase popup
					PopupLoader.PopupDelegate<PurchasePopup> showPurchasePopup = delegate(PurchasePopup purchasePopup) {
						purchasePopup.Show(
								weaponChangePrice,
								false,
								"SurvivalWeaponSwitch",
								delegate {
									ChangeWeapon();
								}
						);
					};
					PopupLoader.Instance.GetPopup<PurchasePopup>(showPurchasePopup);
				}
			}
		};
	}

	void OnEnable()
	{
		if (TutorialManager.TutorialPassed())
		{
			SetRandomItem();
			headerLabel.text = Localization.Get("weaponTestChoose");
		}
		else
		{
			SetTutorialItem();
			headerLabel.text = Localization.Get("weaponTestTry");
		}
	}

	IEnumerator PlayMission()
	{
		EquipmentManager.TrialWeapon = selectedWeapon;
		EquipmentManager.TrialWeaponSkin = selectedWeaponSkin;

		WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		// The selected weapon goes first in the equip list and the primary weapon, if any, second.
		// The skin list carries only the selected weapon's skin.
		List<WeaponItem> weaponsToEquip = new List<WeaponItem> { selectedWeapon };
		List<WeaponSkin> skinsToEquip = new List<WeaponSkin> { selectedWeaponSkin };
		if (primaryWeapon != null)
		{
			weaponsToEquip.Add(primaryWeapon);
		}

		// Set equipped weapon for gameplay
        UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.SetEquippedWeapons(weaponsToEquip, skinsToEquip);

        ShowLoadingPopup();

        // WaitUntil rechecks Initialized every frame, so the loading notice stays up until the
        // player weapon reports ready.
        yield return new WaitUntil(() => UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized);

        HideLoadingPopup();

		ChallengeMission mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
		Evt<string>.Dispatch("GameAnalytics.NewScreenShowed", mission.MissionName);

		UIGenericInOut inOut = GetComponent<UIGenericInOut>();
		EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(false, 0.03f); // show movie strips
		UnityHelpers.MonoSingleton<PlayerManager>.instance.GoButtonClicked(); // start actual gameplay
		gameObject.SetActive(false);

		Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionStarted", mission);
	}

	private void ShowLoadingPopup()
	{
		PopupLoader.PopupDelegate<SimpleMonit> showDelegate = delegate(SimpleMonit simpleMonit) {
			simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("weaponLoading"));
		};
		PopupLoader.Instance.GetPopup<SimpleMonit>(showDelegate);
	}
	
	private void HideLoadingPopup()
	{
		PopupLoader.Instance.HidePopup<SimpleMonit>();
	}

	/// <summary>
	/// Narrows the candidates in up to three passes, so this method never empties the list. Pass
	/// one drops weapons no stronger than the best equipped one, weaker than the mission's
	/// recommended power, or already bought. If that would remove everything, pass two drops only
	/// the under-recommended or bought ones. If that too would remove everything, pass three drops
	/// only bought ones, and if all of them are bought, nothing is removed.
	/// </summary>
	private void RemoveWeakerWeapons()
	{
		int equippedWeaponPower = Mathf.Max(
				EquipmentManager.Instance.GetPrimaryWeaponPower(),
				EquipmentManager.Instance.GetSecondaryWeaponPower());

		List<int> itemsToRemove = new List<int>(survivalWeapons.Count);
		for (int i = 0; i < survivalWeapons.Count; i++)
		{
			// remove weapons with lower or equal power than equipped ones
			// remove weapons with lower power than recommended power for mission
			// remove bought weapons
			if (survivalWeapons[i].WeaponPower <= equippedWeaponPower ||
				survivalWeapons[i].WeaponPower < UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower ||
				PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
			{
				itemsToRemove.Add(i);
			}
		}

		if (itemsToRemove.Count != survivalWeapons.Count)
		{
			// Indexes are collected in ascending order and removed from the end, so each RemoveAt
			// leaves the remaining indexes valid. For example, with indexes 1 and 3, removing 1
			// first would shift the item at 3 down to 2.
			for (int i = itemsToRemove.Count - 1; i >= 0; i--)
			{
				survivalWeapons.RemoveAt(itemsToRemove[i]);
				weaponChanceMultiplier.RemoveAt(itemsToRemove[i]);
			}
		}
		else
		{
			// Example: best equipped power 50, recommended power 40, candidate powers [30, 45].
			// Pass one would remove both, so pass two removes only 30 and 45 stays.
			itemsToRemove.Clear();
			//if there're no other weapons to show remove only if weapon power is less than recommended and item is already bought
			//to avoid empty list
			for (int i = 0; i < survivalWeapons.Count; i++)
			{
				if (survivalWeapons[i].WeaponPower < UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower ||
					PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
				{
					itemsToRemove.Add(i);
				}
			}

			if (itemsToRemove.Count != survivalWeapons.Count)
			{
				for (int i = itemsToRemove.Count - 1; i >= 0; i--)
				{
					survivalWeapons.RemoveAt(itemsToRemove[i]);
					weaponChanceMultiplier.RemoveAt(itemsToRemove[i]);
				}
			}
			else
			{
				//in rare cases this list would be empty (indeed very rare)
				//in this case don't remove already bought weapons
				itemsToRemove.Clear();
				for (int i = 0; i < survivalWeapons.Count; i++)
				{
					if (PersistentDataAccessors.ItemIsBought(survivalWeapons[i]))
					{
						itemsToRemove.Add(i);
					}
				}

				if (itemsToRemove.Count != survivalWeapons.Count)
				{
					for (int i = itemsToRemove.Count - 1; i >= 0; i--)
					{
						survivalWeapons.RemoveAt(itemsToRemove[i]);
						weaponChanceMultiplier.RemoveAt(itemsToRemove[i]);
					}
				}
			}
		}
	}

	private void ChangeWeapon()
	{
		// The deduction comes first, and analytics reports the price just paid before
		// IncrementChangeWeaponPrice raises it.
		UserPreferences.HardCurrency -= weaponChangePrice;

		Evt<bool, int>.Dispatch("GameAnalytics.WeaponTrialWeaponSwitched", false, weaponChangePrice);

		IncrementChangeWeaponPrice();
		// No new weapon is picked here. This only charges, locks the button until
		// UnlockChangeWeaponButton is called and fires the NewWeapon trigger.
		lockChangeWeaponButton = true;
		animator.SetTrigger(newWeaponAnimHash);
	}

	/// <summary>
	/// Prices go 1, then 5, then double with a cap of 100: 1, 5, 10, 20, 40, 80, 100, 100. The
	/// doubling of 80 gives 160, which is capped to 100.
	/// </summary>
	private void IncrementChangeWeaponPrice()
	{
		if (weaponChangePrice == 1)
		{
			weaponChangePrice = 5;
		}
		else
		{
			weaponChangePrice *= 2;
		}

		if (weaponChangePrice > 100)
		{
			weaponChangePrice = 100;
		}
		changePriceLabel.text = weaponChangePrice.ToString();
	}

	private void SetItem(WeaponItem weapon, WeaponSkin skin)
	{
		selectedWeapon = weapon;
		selectedWeaponSkin = skin;

		weaponNameLabel.text = weapon.LocalizedName;
		weaponTierLabel.text = Localization.Get("arsenalTier") + " " + weapon.tier.ToString();
		firepowerLabel.text = weapon.WeaponPower.ToString();
		accuracyLabel.text = weapon.AccuracyProcent(weapon.Accuracy).ToString() + "%";
		firerateLabel.text = weapon.RateOfFire.ToString() + " RPS";
		clipSizeLabel.text = weapon.ClipCapacity.ToString() + " RNDS";
		reloadLabel.text = weapon.Cooldown.ToString() + " SEC";

		weaponIcon.alpha = 0;
        
        Debug.Log("SET_ITEM " + weapon + " " + skin);
      {
        var gPrev = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(weaponIcon.gameObject);
        gPrev.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow,   2.5f, 13);
      }
	}


	public void SetRandomItem()
	{
		// Weighted pick: weights [3, 1] give running totals [3, 4]. Integer Random.Range excludes
		// its upper bound, so the roll falls in 0..4. Rolls 0 to 3 pick index 0 and roll 4 picks
		// index 1. The seedless Aggregate needs at least one weight.
		int summarized = weaponChanceMultiplier.Aggregate((int a, int b) => { return b + a; });
		int[] intervalList = new int[weaponChanceMultiplier.Count];

		WeaponItem weapon;

		// Rerolls while the pick repeats lastRandomedWeapon and some candidate has a different
		// key. If every candidate shares that key, the repeat is accepted instead of looping
		// forever.
		do
		{
			int summarizedrand = UnityEngine.Random.Range(0, summarized + 1);
			int index = 0;
			intervalList[0] = weaponChanceMultiplier[0];

			for (int i = 1; i < weaponChanceMultiplier.Count; ++i)
			{
				intervalList[i] = intervalList[i - 1] + weaponChanceMultiplier[i];
			}

			// Moves to the first running total at or above the roll, stopping at the last index so
			// it cannot run past the list.
			while ((summarizedrand > intervalList[index]) && (index != weaponChanceMultiplier.Count - 1))
			{
				++index;
			}

			weapon = survivalWeapons[index];
		}
		while (weapon.itemKey == lastRandomedWeapon && survivalWeapons.Any(w => w.itemKey != lastRandomedWeapon));

		lastRandomedWeapon = weapon.itemKey;

		WeaponSkin skin = DrawSkin(weapon);

		SetItem(weapon, skin);
	}

	private void SetTutorialItem()
	{
		WeaponItem weapon = UnityHelpers.MonoSingleton<TutorialManager>.instance.GetWeaponToOffer();
		WeaponSkin skin = UnityHelpers.MonoSingleton<TutorialManager>.instance.GetWeaponToOfferSkin();
		lastRandomedWeapon = weapon.itemKey;

		SetItem(weapon, skin);
	}

	private WeaponSkin DrawSkin(GearItem gearItem)
	{
		WeaponSkin skin = null;
		List<WeaponSkin> skins = new List<WeaponSkin>();

		if (!(gearItem is WeaponItem))
			return null;
		
		WeaponItem weapon = gearItem as WeaponItem;
	
		foreach(var weaponSkin in weapon.availableSkins)
		{
			if (!weaponSkin.IsCountryBased())
			{
				skins.Add(weaponSkin);
			}
		}

		// Only non-country-based skins are considered, and index 0 is chosen only when it is the
		// only one. With two skins index 1 is used, and with more, Random.Range(1, Count) picks
		// from 1 to Count - 1, so four skins give index 1, 2 or 3. With no skins the result is
		// null.
		if (skins.Count > 2)
		{
			var index = UnityEngine.Random.Range(1, skins.Count);
			skin = skins[index];
		}
		else if (skins.Count > 1)
		{
			skin = skins[1];
		}
		else if (skins.Count > 0)
		{
			skin = skins[0];
		}

		return skin;
	}

	/// <summary>
	/// Nothing in this class calls this, so the lock set by ChangeWeapon lasts until an outside
	/// caller does.
	/// </summary>
	public void UnlockChangeWeaponButton()
	{
		lockChangeWeaponButton = false;
	}
}
