/*
 * A mission warning popup that opens when the player's weapons look too weak for a challenge
 * mission, and steers them to upgrade, buy, equip or play anyway. Show resets every panel, then
 * picks a layout by PopupType: each Show*Panel helper fills and activates its own panel and
 * returns the weapon it found, or null, and Show places the panels at left, right or centre from
 * those results. Click handlers are rebound on every Show and capture the mission and set passed
 * in. Purchases go through BuyWeapon into slot selection, and PlayMission checks downloads and
 * energy before loading the scene. Hide plays the outro, and OnIntroFinish and OnOutroFinish
 * handle analytics and the canvas blocker.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Gun;
using Galnovia.AnimEngine;
using UnityHelpers;
using Action = System.Action;

public class MissionWarningPopup : AbstractPopup
{
    /// <summary>
    /// Path.AltDirectorySeparatorChar is '/' on every .NET platform, so pathToNametags becomes
    /// "Prefabs/GUI/items/".
    /// </summary>
    public static char sep = Path.AltDirectorySeparatorChar;
    public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;
    /// <summary>
    /// Event key that Show dispatches as its last step, with this popup as the payload.
    /// </summary>
    public static string WARNING_POPUP_SHOW_EVENT = "warningPopupShowEvent";

    public int weaponIconMaxWidth = 560;
    public int weaponIconMaxHeight = 290;

    /// <summary>
    /// The three layouts Show can build: canPlay_upgrade and canPlay_armory keep the play-anyway
    /// button, and cannotPlay_armory swaps it for the arsenal button.
    /// </summary>
    public enum PopupType
    {
        canPlay_upgrade = 0,
        canPlay_armory,
        cannotPlay_armory
    }
    
    /// <summary>
    /// Local x positions for the panels: left at 0, centre at 260 and right at 530. Every placement
    /// in Show takes y and z from upgradePanel.
    /// </summary>
    private const float rightPanelPosition = 530f;
    private const float leftPanelPosition = 0f;
    private const float centerPanelPosition = 260f;

    /// <summary>
    /// Stored by Show so that PlayMission can later load this mission from this set.
    /// </summary>
    [UnityEngine.HideInInspector]
    public ChallengeMission mission;
    [UnityEngine.HideInInspector]
    public ChallengeMissionSet set;

    public UnityEngine.GameObject backButton;
    public UIWeaponUpgradeMapButton upgradeButton;
    public UIWeaponUpgradeMapButton secondaryUpgradeButton;

    public UnityEngine.GameObject buyButtonNormal;
    public UnityEngine.GameObject buyButtonSniperRequired;
    public UnityEngine.GameObject buyButtonBasic;
    public UnityEngine.GameObject playButton;
    public UnityEngine.GameObject arsenalButton;
    public UnityEngine.GameObject equipButton;

    public UnityEngine.GameObject weakWeaponLabel;
    public UnityEngine.GameObject orLabel;

    public UnityEngine.GameObject upgradePanel;
    public UILabel upgradePanelTotalPower;
    public UILabel upgradePanelTotalPowerMax;
    public UILabel upgradePanelTotalPowerRequired;
    public UILabel upgradePanelWeaponName;
    public UITexture upgradePanelWeaponIcon;

    public UnityEngine.GameObject buyPanel;
    public UILabel buyPanelTotalPower;
    public UILabel buyPanelTotalPowerMax;
    public UILabel buyPanelWeaponName;
    public UILabel buyPanelWorldName;
    public UILabel buyPanelWeaponPrice;
    public UnityEngine.GameObject buyPanelSoftIcon;
    public UnityEngine.GameObject buyPanelHardIcon;
    public UITexture buyPanelWeaponIcon;

    public UnityEngine.GameObject sniperRequiredPanel;
    public UILabel sniperRequiredTotalPower;
    public UILabel sniperRequiredTotalPowerMax;
    public UILabel sniperRequiredWeaponName;
    public UILabel sniperRequiredWeaponPrice;
    public UnityEngine.GameObject sniperRequiredSoftIcon;
    public UnityEngine.GameObject sniperRequiredHardIcon;
    public UITexture sniperRequiredWeaponIcon;

    public UnityEngine.GameObject buyBasicPanel;
    public UILabel buyBasicPanelTotalPower;
    public UILabel buyBasicPanelTotalPowerMax;
    public UILabel buyBasicPanelTotalPowerRequired;
    public UILabel buyBasicPanelWeaponName;
    public UILabel buyBasicPanelWeaponPrice;
    public UnityEngine.GameObject buyBasicPanelSoftIcon;
    public UnityEngine.GameObject buyBasicPanelHardIcon;
    public UITexture buyBasicPanelWeaponIcon;

    public UnityEngine.GameObject equipPanel;
    public UILabel equipPanelTotalPower;
    public UILabel equipPanelTotalPowerMax;
    public UILabel equipPanelTotalPowerRequired;
    public UILabel equipPanelWeaponName;
    public UITexture equipPanelWeaponIcon;

    public UnityEngine.AnimationClip animationClip;
    /// <summary>
    /// Analytics name that Show sets for the chosen layout. OnIntroFinish and OnOutroFinish both
    /// report it, so opening and closing are logged under the same name.
    /// </summary>
    string _currPopupName = "MissionWarningPopupNoName";
    /// <summary>
    /// Handle to the pending icon-hiding coroutine, kept so that Hide can stop an earlier one
    /// before it starts another.
    /// </summary>
    IEnumerator HidingWeaponsCoroutine;
    
    /// <summary>
    /// Gates the play-anyway button in both canPlay layouts. It starts true and nothing in this
    /// class changes it.
    /// </summary>
    bool allowToRiskIt = true;
    
    public void Show(PopupType popupType, ChallengeMission mission, ChallengeMissionSet set, Action playMissionAction = null, bool queue = false)
    {
        UnityEngine.Debug.Log("+++ MissionWarningPopup.Show : " + popupType);
        // The three values after queue are the ones ShowDequeuedPopup casts back in the same
        // order, so the two must stay in step. playMissionAction is not among them, so a queued
        // show runs without it. When base.Show reports false, nothing below runs.
        if (!base.Show(queue, popupType, mission, set)) {
            return;
        }

        this.mission = mission;
        this.set = set;

        // Every panel and optional button is reset first. The switch then turns on only what its
        // layout needs, and each Show*Panel helper activates its own panel only when it finds a
        // weapon.
        upgradePanel.SetActive(false);
        buyPanel.SetActive(false);
        buyBasicPanel.SetActive(false);
        sniperRequiredPanel.SetActive(false);
        equipPanel.SetActive(false);
        playButton.SetActive(false);
        arsenalButton.SetActive(false);
        weakWeaponLabel.SetActive(true);
        secondaryUpgradeButton.gameObject.SetActive(true);

        switch (popupType)
        {
            case PopupType.canPlay_upgrade:
                // The buy panel goes up first because its result decides the layout. With no
                // next-tier weapon, the upgrade panel sits alone at the centre. Otherwise upgrade
                // goes left and buy right, with the "or" label between them.
                WeaponItem buyWeapon = ShowWeaponBuyPanel(mission, set);
                ShowWeaponUpgradePanel(mission, set);

                if (buyWeapon == null)
                {
                    upgradePanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    orLabel.SetActive(false);
                }
                else 
                {
                    upgradePanel.transform.localPosition = new UnityEngine.Vector3(leftPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    buyPanel.transform.localPosition = new UnityEngine.Vector3(rightPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    orLabel.SetActive(true);
                }

                if (allowToRiskIt) playButton.SetActive(true);

                _currPopupName = "MissionWarningCanPlay_upgrade";

                break;
            case PopupType.canPlay_armory:

                // When there is no next-tier weapon, the upgrade panel is shown in its place. When
                // there is one, the cheapest locked weapon that meets the recommended power may be
                // offered beside it.
                WeaponItem bestWeapon = ShowWeaponBuyPanel(mission, set);
                orLabel.SetActive(false);

                if (bestWeapon == null)
                {
                    ShowWeaponUpgradePanel(mission, set);
                    upgradePanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                }
                else
                {
                    WeaponItem basicWeapon = ShowBasicBuyPanel(mission, set);
                    // When the basic pick is missing, or is the same item as the next-tier pick
                    // (for example both have the same itemKey), the basic panel is switched off
                    // again so the weapon is not offered twice, and the buy panel moves to the
                    // centre.
                    if (basicWeapon == null || basicWeapon.itemKey == bestWeapon.itemKey)
                    {
                        buyBasicPanel.SetActive(false);
                        buyPanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    }
                    else
                    {
                        orLabel.SetActive(true);
                        buyPanel.transform.localPosition = new UnityEngine.Vector3(rightPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                        buyBasicPanel.transform.localPosition = new UnityEngine.Vector3(leftPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                    }
                }

                if (allowToRiskIt) playButton.SetActive(true);

                _currPopupName = "MissionWarningCanPlay_armory";

                // This runs after any ShowWeaponUpgradePanel call in this case, so it replaces
                // that method's blink-then-hide handler on the secondary button with a plain Hide.
                secondaryUpgradeButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () => Hide();


                break;

            case PopupType.cannotPlay_armory:

                    // The best unlocked sniper rifle counts only if its maximum power reaches the
                    // recommended power. For example, a max of 80 against 100 recommended falls
                    // through to the sniper-required panel, while a max of 120 gives the equip
                    // panel.
                    WeaponItem playWeapon = EquipmentManager.Instance.BestUnlockedSniperRifle();

                    if (playWeapon == null || (playWeapon.MaxWeaponPower < mission.RecommendedWeaponPower))
                    {
                        // Offers a sniper rifle to buy. When none is available, the player is
                        // pointed at upgrading the current weapon instead.
                        playWeapon = ShowWeaponSniperRequiredPanel(mission, set);

                        if (playWeapon == null)
                        {
                            ShowWeaponUpgradePanel(mission, set);

                            upgradePanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);
                        }
                        else
                        {
                            sniperRequiredPanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);

                        }
                    }
                    else
                    {
                        // Reached only when BestUnlockedSniperRifle returned a weapon, and
                        // ShowWeaponEquipPanel relies on that because it does not check for null
                        // itself.
                        ShowWeaponEquipPanel(mission, set, playMissionAction);

                        equipPanel.transform.localPosition = new UnityEngine.Vector3(centerPanelPosition, upgradePanel.transform.localPosition.y, upgradePanel.transform.localPosition.z);

                    }

                    orLabel.SetActive(false);
                    arsenalButton.SetActive(true);
                    // The secondary upgrade button and the weak-weapon label are hidden for this
                    // layout even when ShowWeaponUpgradePanel ran above, because this line comes
                    // after that call.
                    secondaryUpgradeButton.gameObject.SetActive(false);
                    weakWeaponLabel.SetActive(false);
                    _currPopupName = "MissionWarningCannotPlay_armory";

                break;

            default:
                _currPopupName = "MissionWarningPopupNoName";
                break;
        }

        // The intro passes true as the last flag and Hide passes false. OnIntroFinish is reached
        // through this clip's OnFinished.
        if (animationClip)
        {
			UIClipAnimation clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
			clipAnimation.SetAnimationParams(animationClip, gameObject, 0f, 1.2f, true);
			clipAnimation.OnFinished = () => OnIntroFinish();
			clipAnimation.Play();
        }

        // Each button first plays its blink, and the real action runs only in the blink's
        // OnFinished, so the popup stays on screen until the blink ends.
        backButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var effect = backButton.SafeComponent<UISpriteBlink>();
            effect.SetAnimationParams(null);
            effect.OnFinished = () => Hide();
            effect.Play();
        };

        playButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var effect = playButton.SafeComponent<UISpriteBlink>();
            effect.SetAnimationParams(null);
            effect.OnFinished = () =>
            {
                // This calls the map's MissionView.PlayMission, not PlayMission on this popup.
                var missionView = Gun.Map.MissionView.instance;
                missionView.PlayMission();
                Hide();
            };
            effect.Play();

        };

        arsenalButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            var effect = arsenalButton.SafeComponent<UISpriteBlink>();
            effect.SetAnimationParams(null);
            effect.OnFinished = () =>
            {
                Hide();
                // The armory opens after Hide and is handed the mission's recommended power.
                ShowArmoryTabButton.ShowFirstSniperRifleWithPower(mission.RecommendedWeaponPower);
            };
            effect.Play();
        };

        // The object is activated only after all handlers are bound, and the show event fires
        // last, so listeners see a fully built popup.
        gameObject.SetActive(true);

        Evt<MissionWarningPopup>.Dispatch(WARNING_POPUP_SHOW_EVENT, this);
    }

    public void ShowWeaponUpgradePanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        UnityEngine.Debug.Log("+++ MissionWarningPopup.ShowWeaponUpgradePanel  ");

        // Shows the delay icon of the mission type every time the upgrade panel is built.
        AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.mission);

        WeaponItem weapon;

        // Picks which equipped weapon to offer for upgrade. On every branch, upgradePistol on both
        // buttons ends up true exactly when the chosen weapon is the primary weapon.
        if (mission.missionType == ChallengeMission.Type.sniper ||
            mission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            // For a sniper mission the current sniper rifle is used, whichever slot it is in.
            weapon = EquipmentManager.Instance.CurrentSniperRifle();
            upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = (weapon == EquipmentManager.Instance.GetPrimaryWeapon());
        }
        else if(EquipmentManager.Instance.GetPrimaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            if (EquipmentManager.Instance.GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
            {
                // With sniper rifles in both slots, the one with more WeaponPower wins, and a tie
                // goes to the primary.
                if (EquipmentManager.Instance.GetSecondaryWeapon().WeaponPower > EquipmentManager.Instance.GetPrimaryWeapon().WeaponPower)
                {
                    weapon = EquipmentManager.Instance.GetSecondaryWeapon();
                    upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
                }
                else
                {
                    weapon = EquipmentManager.Instance.GetPrimaryWeapon();
                    upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
                }
            }
            else
            {
                // Outside sniper missions, a sniper rifle in one slot makes the other slot's
                // weapon the one to upgrade.
                weapon = EquipmentManager.Instance.GetSecondaryWeapon();
                upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
            }
        }
        else if (EquipmentManager.Instance.GetSecondaryWeapon().category == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            weapon = EquipmentManager.Instance.GetPrimaryWeapon();
            upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
        }
        else if ((EquipmentManager.Instance.GetSecondaryWeapon().MaxWeaponPower > mission.RecommendedWeaponPower && 
            EquipmentManager.Instance.GetSecondaryWeaponPower() >= EquipmentManager.Instance.GetPrimaryWeaponPower()) || EquipmentManager.Instance.GetPrimaryWeapon().category == GearItem.GearItemCategory.PISTOL)
		{
			weapon = EquipmentManager.Instance.GetSecondaryWeapon();
			upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = false;
        }
        else
        {
            weapon = EquipmentManager.Instance.GetPrimaryWeapon();
            upgradeButton.upgradePistol = secondaryUpgradeButton.upgradePistol = true;
        }
        // The icon uses the skin equipped on this weapon, whereas the buy panels use each weapon's
        // defaultSkin.
        var skin = PersistentDataAccessors.GetEquippedSkinItem(weapon);

        upgradePanel.SetActive(true);
        upgradePanelTotalPower.text = weapon.WeaponPower.ToString();
        upgradePanelTotalPowerMax.text = "/ " + weapon.MaxWeaponPower.ToString();
        upgradePanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
        upgradePanelWeaponName.text = weapon.gearName;
        upgradePanelWeaponIcon.alpha = 1;
		UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(upgradePanelWeaponIcon.gameObject).Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 3.3f, 13);

        // Both upgrade buttons share one handler, and it always blinks upgradeButton, even when
        // the secondary button was clicked.
        upgradeButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler
            = secondaryUpgradeButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler
            = () =>
        {
            var effect = upgradeButton.gameObject.SafeComponent<UISpriteBlink>();
            effect.SetAnimationParams(null);
            effect.OnFinished = () => Hide();
            effect.Play();

        };
    }

    /// <summary>
    /// Shows the best unlocked sniper rifle and lets the player equip it into the slot named "pistol".
    /// After the blink, the popup hides and playMissionAction runs if one was given.
    /// </summary>
    public void ShowWeaponEquipPanel(ChallengeMission mission, ChallengeMissionSet set, Action playMissionAction = null)
	{
		WeaponItem weapon = EquipmentManager.Instance.BestUnlockedSniperRifle();
        var skin = PersistentDataAccessors.GetEquippedSkinItem(weapon);

        equipPanel.SetActive(true);
        equipPanelTotalPower.text = weapon.WeaponPower.ToString();
        equipPanelTotalPowerMax.text = "/ " + weapon.MaxWeaponPower.ToString();
        equipPanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
        equipPanelWeaponName.text = weapon.gearName;
        equipPanelWeaponIcon.alpha = 1;
		var gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(equipPanelWeaponIcon.gameObject);
		gearPreview.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 3.3f, 13);

        equipButton.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            // The weapon is equipped as soon as the button is clicked, before the blink plays. The
            // weapon is the one captured when the panel was built.
            PersistentDataAccessors.EquipItemToSlot("pistol", weapon.itemKey);

            var effect = equipButton.SafeComponent<UISpriteBlink>();
            effect.SetAnimationParams(null);
            effect.OnFinished = () =>
            {
				Hide();
				if (playMissionAction != null) {
					playMissionAction.Invoke();
				}
            };
            effect.Play();
        };
    }

    public WeaponItem ShowWeaponSniperRequiredPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        // The "as" cast yields null for a result that is not a WeaponItem, so null covers both
        // "none found" and "wrong type". In that case the panel stays hidden and Show falls back
        // to the upgrade panel.
        var weapon = EquipmentManager.Instance.GetWeakestWithTotalPower(mission.RecommendedWeaponPower, GearItem.GearItemCategory.SNIPER_RIFLE) as WeaponItem;
        if (weapon != null)
        {
            sniperRequiredPanel.SetActive(true);
            sniperRequiredWeaponIcon.alpha = 1;

			var gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(sniperRequiredWeaponIcon.gameObject);
			gearPreview.Display2DIcon(weapon, weapon.defaultSkin, GearIconMode.BigResolution | GearIconMode.Glow, 3.3f, 13);

            sniperRequiredTotalPower.text = weapon.WeaponPower.ToString();
            sniperRequiredTotalPowerMax.text = "/ " + weapon.MaxWeaponPower.ToString();
            sniperRequiredWeaponName.text = weapon.gearName;
            sniperRequiredWeaponPrice.text = weapon.Price.ToString();
            sniperRequiredSoftIcon.SetActive(weapon.CurrencyTypeIsSoft);
            sniperRequiredHardIcon.SetActive(!weapon.CurrencyTypeIsSoft);

            // Rebinding the handler on each call means a click always buys the weapon currently on
            // display.
            buyButtonSniperRequired.SafeComponent<UIButtonDelegate>().onClickHandler = () => BuyWeapon(weapon);
        }
    
        return weapon;
    }

    public WeaponItem ShowBasicBuyPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        WeaponItem weapon = null;

        if (mission.missionType == ChallengeMission.Type.sniper || 
            mission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            // Looks only at locked weapons, so this offers a weapon the player does not own yet.
            // Sniper missions limit the search to sniper rifles.
            weapon = EquipmentManager.Instance.GetWeakestLockedSniperRifleWithTotalPower(mission.RecommendedWeaponPower) as WeaponItem;
        }
        else
        {
            weapon = EquipmentManager.Instance.GetWeakestLockedWeaponWithTotalPower(mission.RecommendedWeaponPower) as WeaponItem;
        }

        if (weapon != null)
        {
            buyBasicPanel.SetActive(true);
            buyBasicPanelTotalPower.text = weapon.WeaponPower.ToString();
            buyBasicPanelTotalPowerMax.text = "/ " + weapon.MaxWeaponPower.ToString();
            buyBasicPanelTotalPowerRequired.text = mission.RecommendedWeaponPower.ToString();
            buyBasicPanelWeaponName.text = weapon.gearName;
            buyBasicPanelWeaponIcon.alpha = 1;
			var gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(buyBasicPanelWeaponIcon.gameObject);
			gearPreview.Display2DIcon(weapon, weapon.defaultSkin, GearIconMode.BigResolution | GearIconMode.Glow, 3.3f, 13);

            buyBasicPanelWeaponPrice.text = weapon.Price.ToString();
            buyBasicPanelSoftIcon.SetActive(weapon.CurrencyTypeIsSoft);
            buyBasicPanelHardIcon.SetActive(!weapon.CurrencyTypeIsSoft);

            buyButtonBasic.SafeComponent<UIButtonDelegate>().onClickHandler = () => BuyWeapon(weapon);
        }


        return weapon;
    }

    /// <summary>
    /// The weapon is drawn at random from the tier above the set's tier (a set of tier 2 asks for
    /// tier 3), so two Shows of the same popup can offer different weapons.
    /// </summary>
    public WeaponItem ShowWeaponBuyPanel(ChallengeMission mission, ChallengeMissionSet set)
    {
        WeaponItem weapon = null;

        if (mission.missionType == ChallengeMission.Type.sniper ||
            mission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE)
        {
            weapon = EquipmentManager.Instance.GetRandomWeaponWithTier(set.weaponTier + 1, GearItem.GearItemCategory.SNIPER_RIFLE) as WeaponItem;
        }
        else
        {
            weapon = EquipmentManager.Instance.GetRandomWeaponWithTier(set.weaponTier + 1) as WeaponItem;
        }

        if (weapon != null)
        {
            buyPanel.SetActive(true);
            buyPanelWeaponIcon.alpha = 1;
			var gearPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(buyPanelWeaponIcon.gameObject);
			gearPreview.Display2DIcon(weapon, weapon.defaultSkin, GearIconMode.BigResolution | GearIconMode.Glow, 3.3f, 13);

            buyPanelTotalPower.text = weapon.WeaponPower.ToString();
            buyPanelTotalPowerMax.text = "/ " + weapon.MaxWeaponPower.ToString();
            buyPanelWeaponName.text = weapon.gearName;
            // The world name comes from the set's localization key, not from the weapon.
            buyPanelWorldName.text = Localization.Get(set.missionNameLocalizationKey);
            buyPanelWeaponPrice.text = weapon.Price.ToString();
            buyPanelSoftIcon.SetActive(weapon.CurrencyTypeIsSoft);
            buyPanelHardIcon.SetActive(!weapon.CurrencyTypeIsSoft);

            buyButtonNormal.SafeComponent<UIButtonDelegate>().onClickHandler = () => BuyWeapon(weapon);
        }

        return weapon;
    }


    public void PlayMission()
    {
        // Any progress value above -1 is treated as a download already running, and the mission
        // does not start. Progress is shown rounded, so 0.456 becomes RoundToInt(45.6) = 46 and
        // displays as "46%".
        if(AssetBundles.AssetBundleManager.CheckProgress() > -1f )
        {
            PopupLoader.Instance.GetPopup<ConfirmMonit>(confirmMonit =>
            {
                string progressValue = (UnityEngine.Mathf.RoundToInt(AssetBundles.AssetBundleManager.CheckProgress() * 100)) + "%";

                confirmMonit.Show(Localization.Get("downloadInProgressHeader"), string.Format(Localization.Get("downloadInProgressDsc"), progressValue), Localization.Get("okbutton"), false);
                confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
            });
        }
        else
        { 

			// The start is wrapped in a delegate so that it runs only after the energy check below
			// and after the delay, once this popup has begun hiding.
			var starPlayingMission = new UnityHelpers.Call.Delegate(()=>{
				UnityHelpers.MonoSingleton<ChallengeBalance>.instance.LoadChallenge(mission, set);

				if (ScoreManager.Instance != null) {
					ScoreManager.Instance.Reset(false);
				}
                UserPreferences.SelectedCheckpointName = mission.CheckpointName;
				UserPreferences.ChallengeMissionLevelName = mission.SceneName;

                UserPreferences.UseAssetBundle = true;

                // The bundle cache is looked up by the lowercased scene name, and the same name is
                // used to preload the bundle.
                var bundleName = mission.SceneName.ToLower();
                // A bundled world that is not cached needs the player to agree to download it.
                // Energy is not spent on that path, and the scene is not loaded on that path.
                if (!AssetBundles.AssetBundleManager.IsBundleCached(bundleName) && set.IsBundled)
                {
                    PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(confirm =>
                                                             {
                                                                 confirm.onConfirmClick = go => {
                                                                     AssetBundles.AssetBundleManager.PreLoadAssetBundle(bundleName);
                                                                     BundleDownloadManager.Instance.PreloadWorld(set);
                                                                     Gun.SimpleComponents.DownloadProgressBar.StartDownload();
                                                                 };
                                                                 confirm.Show(Localization.Get("popupDownloadMissionHeader"), Localization.Get("popupDownloadMissionDsc"));
                                                             });
                    
                }
                else
                {
                    DailyChallengeController.UseEnergy(mission.energyRequired);
                    SceneLoader.Instance.LoadScene(mission.SceneName);
                }

			});

			// Energy is checked here before anything is scheduled, but it is spent inside the
			// delegate and only on the path that loads the scene.
			if (DailyChallengeController.GetCurrentEnergy () < mission.energyRequired) {
				PopupLoader.Instance.GetPopup<NotEnoughEnergyPopup>(energy =>
				{
					energy.Show(mission.energyRequired);
				});
			} else {
				// The menu is blocked before the delayed call so that no other input gets in while
				// the popup hides and the mission starts.
				MenuScreenBlocker.Block();
				UnityHelpers.Delayed.Call(1, starPlayingMission);
				Hide();
			}
		}
    }

    #region Weapon_Panel
    private void ShowSlotSelection(WeaponItem weapon)
    {
        // Both slot-selection callbacks call the base Show overload that takes a bool, passing
        // weapon != null. This popup hides while the selection is open.
        MenuPopups.SlotSelection.Show(weapon, () => Show(weapon != null), () => Show(weapon != null));
        Hide();
    }

    private void BuyWeapon(WeaponItem weapon)
    {
        // With enough money, only a confirmation is needed. Otherwise a purchase popup comes
        // first, and on its confirmation the same confirmation step follows. In both paths slot
        // selection opens only if BuyItem returns true.
        if (UserPreferences.HasMoneyForItem(weapon))
        {
            PopupLoader.Instance.GetPopup<ConfirmationPopup>(
            popup =>
            {
                popup.Show(weapon, delegate
                {
                    if (PersistentDataAccessors.BuyItem(weapon))
                    {
                        ShowSlotSelection(weapon);
                    }
                });
            });
        }
        else
        {
            PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup =>
            {
                var onPurchaseConfirmed = new EvtDelegate(delegate
                {
                    EvtDelegate onSuccess = new EvtDelegate(delegate
                    {
                        if (PersistentDataAccessors.BuyItem(weapon))
                        {
                            ShowSlotSelection(weapon);
                        }
                    });
                    PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup => popup.Show(weapon, onSuccess));
                });

                // The purchase popup gets the weapon's price and currency type, so the amount
                // offered matches what the item costs.
                purchasePopup.Show(weapon.Price, weapon.CurrencyTypeIsSoft, "SPECIAL_OFFER", onPurchaseConfirmed);
            });
        }
    }
    #endregion


    #region Hiding
    /// <summary>
    /// Used by Hide with 0.1 seconds, so the 3D weapon icons disappear just after the outro starts,
    /// not at the end of it.
    /// </summary>
    IEnumerator HideForAWhileWeapons(float time)
    {
        yield return new UnityEngine.WaitForSeconds(time);
        ShowOrHideWeapons(false);
    }

    IEnumerator ResetRotationForWeapons()
    {
        yield return new UnityEngine.WaitForSeconds(0.5f);

        // GetChild(0) throws on an object with no children, so each reset is guarded by a child
        // count.
        if(upgradePanel.gameObject.transform.childCount != 0)
            upgradePanel.gameObject.transform.GetChild(0).transform.rotation = UnityEngine.Quaternion.identity;

        if (sniperRequiredWeaponIcon.gameObject.transform.childCount != 0)
            sniperRequiredWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = UnityEngine.Quaternion.identity;


        if (equipPanelWeaponIcon.gameObject.transform.childCount != 0)
            equipPanelWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = UnityEngine.Quaternion.identity;


        if (buyPanelWeaponIcon.gameObject.transform.childCount != 0)
            buyPanelWeaponIcon.gameObject.transform.GetChild(0).transform.rotation = UnityEngine.Quaternion.identity;
        
    }

    /// <summary>
    /// Switches four icon objects together. Hide's outro turns them back on after the popup is
    /// deactivated, so they are ready for the next Show.
    /// </summary>
    void ShowOrHideWeapons(bool show)
    {
        buyPanelWeaponIcon.gameObject.SetActive(show);
        equipPanelWeaponIcon.gameObject.SetActive(show);
        sniperRequiredWeaponIcon.gameObject.SetActive(show);
        upgradePanelWeaponIcon.gameObject.SetActive(show);
    }
    #endregion

    #region HIDE/SHOW
    public override void Hide()
    {
        if (animationClip)
        {
            var clipAnimation = gameObject.SafeComponent<UIClipAnimation>();
            clipAnimation.SetAnimationParams(animationClip, gameObject, 0f, 1.2f , false);
            clipAnimation.OnFinished = () => 
            {
                gameObject.SetActive(false);
                ShowOrHideWeapons(true);
                OnOutroFinish();
            };

            clipAnimation.Play();
            // Stops any earlier pending hide, so at most one icon-hiding coroutine is waiting at a
            // time.
            if (HidingWeaponsCoroutine != null)
                StopCoroutine(HidingWeaponsCoroutine);
            HidingWeaponsCoroutine = HideForAWhileWeapons(0.1f);
            StartCoroutine(HidingWeaponsCoroutine);
        }
        else
        {
            // Without a clip the popup closes at once, and the icon-hiding coroutine is not
            // started.
            gameObject.SetActive(false);
            OnOutroFinish();
        }
    }

    #endregion


    #region Evts_Delegates

    protected override void OnIntroFinish()
    {
        ShowOrHideWeapons(true);

        ReportPopupToAnalytics(_currPopupName);

        // The canvas is blocked and then locked here. OnOutroFinish undoes these in reverse order,
        // unlocking and then unblocking.
        PopupCanvasBlocker.Block();
        PopupCanvasBlocker.Lock();
    }

    protected override void OnOutroFinish()
    {
        ReportPopupClosedToAnalytics(_currPopupName);
        // The popup is unregistered before the queue is checked, so a queued popup can open as
        // this one closes.
        UnregisterThisPopupDisplayed();

        ShowQueuedPopupIfNeeded();

        PopupCanvasBlocker.Unlock();
        PopupCanvasBlocker.Unblock();
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Anything other than exactly three parameters is ignored. The casts expect the PopupType,
        // mission and set order that Show passes to base.Show, and wrong types there throw.
        if (showParams != null && showParams.Length == 3) {

            var popupTypeToShow = (PopupType)showParams[0];
            var missionToShow = (ChallengeMission)showParams[1];
            var missionSetToShow = (ChallengeMissionSet)showParams[2];
            Show(popupTypeToShow, missionToShow, missionSetToShow, null, false);
        }
    }
    #endregion
}
