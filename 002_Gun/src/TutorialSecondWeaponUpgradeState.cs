/*
 * Runs the tutorial sequence that takes the player from the world view into a mission, through the
 * mission warning popup, into buying and delivering an upgrade for a given weapon, and back to the
 * world view. The constructor stores the weapon and mission and then defines the steps. Each step
 * hooks its OnEnter and OnExit, shows a tooltip or registers an event handler, and calls its own
 * Exit when the player acts. Completion is stored under the ID key and is set when the upgrade
 * purchase step exits, so it does not wait for the later delivery and navigation steps.
 * ResetToBasicState forces the unlocks the sequence relies on, and Erase clears the completion
 * flag and the weapon's upgrades.
 */
using UnityEngine;
using Galnovia.Aspects;
using Galnovia.Interfaces;

/// <summary>
/// Upgrade some weapon
/// </summary>
public class TutorialSecondWeaponUpgradeState : TutorialState
{
    #region Static		
    /// <summary>
    /// Key under which IsFinished and MarkStateFinished read and write this state's completion.
    /// </summary>
    private const string ID						= "SecondWeaponUpgrade";
    #endregion

    #region Private Variables
    /// <summary>
    /// Weapon the player is steered to upgrade; its power, key and upgrade price drive the checks
    /// below, and Erase resets its upgrades.
    /// </summary>
    private WeaponItem _weaponToUpgrade			= null;
    /// <summary>
    /// Mission whose recommended weapon power has to be above the weapon's power for the play step
    /// to go on normally.
    /// </summary>
    private ChallengeMission _missionToUpgrtadeWeaponTo	= null;
    #endregion

    #region Public
    /// <summary>
    /// Both fields are assigned before DefineAndVerifyAllSteps, so the step closures defined there
    /// read the supplied weapon and mission.
    /// </summary>
    public TutorialSecondWeaponUpgradeState(ICoroutable coroutinesRunner, WeaponItem weaponToUpgrade, ChallengeMission missionToUpgrtadeWeaponTo) : base(coroutinesRunner)
    {
        _weaponToUpgrade				= weaponToUpgrade;
        _missionToUpgrtadeWeaponTo		= missionToUpgrtadeWeaponTo;
        DefineAndVerifyAllSteps();
    }
    public override bool IsFinished()
    {
        return GetStateComplete(ID);
    }
    /// <summary>
    /// Sets the weapon's key to 1 in persistent data, equips it in the "weapon" slot, marks
    /// survival unlocked and sets the survival map button pref to true.
    /// </summary>
    public override void ResetToBasicState()
    {
        // Force stuff unlocked 
        Galnovia.PersistentData.SetInt(_weaponToUpgrade.itemKey, 1, true);
        PersistentDataAccessors.EquipItemToSlot("weapon", _weaponToUpgrade.itemKey);
        UserPreferences.SurvivalUnlocked								= true;

        // Make visible map buttons
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("MapButtonView.Survival", true);
    }
    /// <summary>
    /// Clearing the completion flag lets IsFinished report false again, and the weapon's upgrades
    /// are then reset through ResetAllUpgrades.
    /// </summary>
    public override void Erase()
    {
        MarkStateFinished(false);

        PersistentDataAccessors.ResetAllUpgrades(_weaponToUpgrade);
    }
    #endregion

    #region Protected
    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }
    /// <summary>
    /// Adds eight steps in this order: world view, primary-select tooltip, play tooltip, warning
    /// popup bubble, upgrade purchase, delivery, back-to-missions tooltip, and world view again.
    /// </summary>
    protected override void DefineAllSteps()
    {
        DefineGotoMissionsView();
        DefineSelectPrimaryMissions();
        DefinePlayNextMission();
        DefineNotEnoughPowerPopup();
        DefineBuyWeaponUpgrade();
        DefineDeliverUpgrade();
        DefinePlayBubble();
        DefineGoBackToMissionsView();
    }

    /// <summary>
    /// On entry this step blocks the system back button and the screen. On exit it hides the
    /// mission screen buttons, selects the survival mission type on the map, and shows daily tasks
    /// and the weekly rewards button.
    /// </summary>
    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");

        // Enter
        gotoMissionsViewStep.OnEnter += delegate ()
        {
            MenuHubController.BlockSystemBackbutton = true;
            TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
        };

        // Exit
        gotoMissionsViewStep.OnExit += delegate ()
        {
            MakeMissionsScreenButtonsVisisble(false);
            Gun.Map.MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.survival);

            MakeDailyTasksVisible(true);
            MakeWeeklyRewardsButtonVisible(true);
        };

        AddStep(gotoMissionsViewStep);
    }
    /// <summary>
    /// The step ends only through the tooltip's onCloseAction, when the primarySelect tooltip is
    /// closed.
    /// </summary>
    private void DefineSelectPrimaryMissions()
    {
        TutorialStateStep selectSniperMissions = new TutorialStateStep();

        selectSniperMissions.OnEnter += delegate()
        {
            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(
                TooltipsManagerMainMenu.GUIButton.primarySelect, Localization.Get("tutorialselectprimarymissions", true), true
                , alignment: MenuSpeechBubble.BubblePointerDirection.topLeft
                , offset: new Vector2(0.1f, -0.1f)
                , onCloseAction: delegate {
                    selectSniperMissions.Exit();
                }
            );
        };

        AddStep(selectSniperMissions);
    }
    private void DefinePlayNextMission()
    {
        TutorialStateStep playNextMission = new TutorialStateStep();

        playNextMission.OnEnter += delegate ()
        {
            // Make sure we didnt fucked up and have the power needed
            if ( _weaponToUpgrade.WeaponPower >= _missionToUpgrtadeWeaponTo.RecommendedWeaponPower )
            {                
                // This branch is reached when the weapon already meets the mission's recommended
                // power. For example, power 50 against a recommendation of 50 lands here, while
                // power 40 goes on to the play tooltip. In this branch no tooltip is shown, and
                // DelayedNotifySthWrong takes over through a coroutine.
                DDebug.LogError("Tutorial broken. Weapon power too high for the mission", LogTags.defaultTag);
                _coroutinesRunner.StartCoroutine(DelayedNotifySthWrong(playNextMission));
                return;
            }

            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(
                  TooltipsManagerMainMenu.GUIButton.playMission, Localization.Get("tutorialplaymissionafterupgrade", true), true
                , alignment: MenuSpeechBubble.BubblePointerDirection.bottomRight
                , offset: new Vector2(-0.1f, 0.1f)
                , onCloseAction: delegate {
                    playNextMission.Exit();
                }
            );

            MenuHubController.BlockSystemBackbutton = true;
        };

        AddStep(playNextMission);
    }
    /// <summary>
    /// The step waits for the mission warning popup and then shows the upgrade bubble inside it.
    /// The handler is registered on entry and removed on exit, so it only reacts while this step is
    /// active.
    /// </summary>
    private void DefineNotEnoughPowerPopup()
    {
        TutorialStateStep equipSniperRiffle = new TutorialStateStep();

        // Popup cmd
        EvtDelegate<MissionWarningPopup> onWarningPopupShown = delegate (MissionWarningPopup warningPopup)
        {
            // Hack! We let the Tootlips manager handle the tutorial. 
            // To do so, we concede it it's own object
            GameObject menuTutorialStep = UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.MenuTutorialStep.gameObject;
            // The shared tooltip object is moved to the Popups layer and placed under the parent
            // of the popup's secondary upgrade button, at the popup's position. Its original
            // parent is captured for the close action.
            SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("Popups"));

            // This fucker needs parent to properly render. Save the current one and assign another temporarily
            Transform tooltipsOriginalParent = menuTutorialStep.transform.parent;
            menuTutorialStep.transform.parent = warningPopup.secondaryUpgradeButton.transform.parent;
            menuTutorialStep.transform.position = warningPopup.transform.position;

            //      Display bubble
            //          Upgrade
            //          Play when enough credits
            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltip(Localization.Get("tutorialupgradepopupbubble", true),
                  warningPopup.secondaryUpgradeButton.gameObject, true, MenuSpeechBubble.BubblePointerDirection.bottomRight,
                  new Vector2(-0.3f, 0.05f),
                  onCloseAction: delegate {
                      // Hack! Undo all the hacks
                      SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("Default"));
                      // The close action puts the object back under the saved parent, on the
                      // Default layer and at Vector3.zero. It then hides its MenuTutorialStep
                      // component and only after that ends the step.
                      menuTutorialStep.transform.parent = tooltipsOriginalParent;
                      menuTutorialStep.transform.position = Vector3.zero;
                      menuTutorialStep.GetComponent<MenuTutorialStep>().Hide();

                      equipSniperRiffle.Exit();
                  }
            );
        };

        // Enter
        equipSniperRiffle.OnEnter += delegate ()
        {
            EvtBase<EvtDelegate<MissionWarningPopup>>.Register(MissionWarningPopup.WARNING_POPUP_SHOW_EVENT, onWarningPopupShown);
        };

        // Exit
        equipSniperRiffle.OnExit += delegate ()
        {
            EvtBase<EvtDelegate<MissionWarningPopup>>.Unregister(MissionWarningPopup.WARNING_POPUP_SHOW_EVENT, onWarningPopupShown);
        };

        AddStep(equipSniperRiffle);
    }
    /// <summary>
    /// The step ends when the upgrade purchased event fires. Its exit unregisters the listener and
    /// marks the whole state finished.
    /// </summary>
    private void DefineBuyWeaponUpgrade()
    {
        TutorialStateStep buyWeaponUpgrade = new TutorialStateStep();

        // Purchase cmd
        EvtDelegate<GearItem, GearItemUpgrade, int> onUserBoughtUpgrade = delegate (GearItem item, GearItemUpgrade itemUpgrade, int upgradeLevel)
        {
            buyWeaponUpgrade.Exit();
        };

        // Enter
        buyWeaponUpgrade.OnEnter += delegate ()
        {
            // Make sure we didnt fucked up and we have the correct weapon selected for upgrade
            if (_weaponToUpgrade.itemKey != EquipmentManager.Instance.GetSecondaryWeapon().itemKey)
            {
                // This branch is reached when the equipped secondary weapon's key differs from
                // this state's weapon. The purchase listener is not registered, no tooltip is
                // shown, and DelayedNotifySthWrong takes over through a coroutine.
                DDebug.LogError("Trying to upgrade wrong weapon in tutorial: \"" + EquipmentManager.Instance.GetSecondaryWeapon().itemKey + "\"", LogTags.defaultTag);
                _coroutinesRunner.StartCoroutine(DelayedNotifySthWrong(buyWeaponUpgrade));
                return;
            }

            // Add currency if needed so the player can buy the upgrade
            AddCurrencyIfNecessary();

            // Listen for upgrade
            EvtBase<EvtDelegate<GearItem, GearItemUpgrade, int>>.Register("ArsenalWeaponParameters_UpgradePurchased", onUserBoughtUpgrade);

            // Show cmd
            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.arsenalUpgrade, Localization.Get("tutorialupgradeyourweapon", true), true
                , alignment: MenuSpeechBubble.BubblePointerDirection.bottomLeft
                , offset: new Vector2(0.1f, 0.1f)
            );
        };

        // Exit
        buyWeaponUpgrade.OnExit += delegate ()
        {
            EvtBase<EvtDelegate<GearItem, GearItemUpgrade, int>>.Unregister("ArsenalWeaponParameters_UpgradePurchased", onUserBoughtUpgrade);
            MarkStateFinished(true);
        };

        AddStep(buyWeaponUpgrade);
    }
    /// <summary>
    /// On entry the step registers for the UserUpgradeItem event and points a tooltip at the
    /// skip-delivery button. It ends when that event fires; the handler ignores the item, stat and
    /// level it receives.
    /// </summary>
    private void DefineDeliverUpgrade()
    {
        TutorialStateStep deliverUpgrade = new TutorialStateStep();

        // Delivery cmd
        EvtDelegate<GearItem, string, GearItemUpgrade, int> onWeaponUpgraded = delegate (GearItem item, string statName, GearItemUpgrade upgrade, int upgradeLevel)
        {
            deliverUpgrade.Exit();

        };

        // Enter
        deliverUpgrade.OnEnter += delegate ()
        {
            EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Register("UserUpgradeItem", onWeaponUpgraded);

            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.arsenalSkipDeliveryTime
                , labelText: Localization.Get("tutorialdeliverupgrade", true), triggerDefaultClick: true
                , alignment: MenuSpeechBubble.BubblePointerDirection.bottomLeft
                , offset: new Vector2(0.1f, 0.1f)
            );
        };

        // Exit
        deliverUpgrade.OnExit += delegate ()
        {
            EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Unregister("UserUpgradeItem", onWeaponUpgraded);
        };

        AddStep(deliverUpgrade);
    }
    /// <summary>
    /// The step ends when the back-to-missions tooltip is closed; unlike the tooltips before it,
    /// this one passes false as the third argument.
    /// </summary>
    private void DefinePlayBubble()
    {
        TutorialStateStep playBubble = new TutorialStateStep();

        playBubble.OnEnter += delegate ()
        {
            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(
                TooltipsManagerMainMenu.GUIButton.arsenalBackToMissions, Localization.Get("tutorialbackfromupgradetomissions", true), false,
                alignment:              MenuSpeechBubble.BubblePointerDirection.bottomRight,                  
                offset:         new Vector2(-0.1f, 0.1f),
                onCloseAction:                 delegate {
                    playBubble.Exit();
                }
            );
        };

        AddStep(playBubble);
    }
    /// <summary>
    /// A second world view step with no handlers, which closes the sequence.
    /// </summary>
    private void DefineGoBackToMissionsView()
    {
        TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        AddStep(gotoMissionsViewStep);
    }
    #endregion

    /// <summary>
    /// Raises soft currency to exactly the price of the weapon's cheapest upgrade when the player
    /// has less. For example, a price of 500 and a balance of 120 leave a balance of 500, while a
    /// balance of 800 is left untouched. The value is set, not added, so the player ends with just
    /// enough.
    /// </summary>
    void AddCurrencyIfNecessary()
    {
        GearUpgradeData upgrade = GetCheapestUpgradeFor(_weaponToUpgrade);
        if (upgrade.upgrade.Price > UserPreferences.SoftCurrency)
        {            
            UserPreferences.SoftCurrency = upgrade.upgrade.Price;            
        }
    }
}
