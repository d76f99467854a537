/*
 * A tutorial state that teaches buying and delivering a weapon upgrade. The steps are: world view,
 * a tooltip on the briefing upgrade button, buying an upgrade, skipping its delivery time, a
 * tooltip back to missions, and the world view again. The buy step checks the weapon, tops up soft
 * currency and waits for the purchase event. Its exit marks the state finished, so completion is
 * recorded before the delivery and return steps run. ResetToBasicState and Erase reset the
 * weapon's persisted data.
 */
using System.Collections.Generic;
using UnityEngine;
using Galnovia;
using Galnovia.Interfaces;

#region Tutorial Weapon Upgrades 
public class TutorialWeaponUpgradeState : TutorialTaskState
{
    /// <summary>
    /// Key of the persisted completion flag.
    /// </summary>
    private const string ID = "WeaponUpgrade";

    private WeaponItem _weaponToUpgrade;

    public TutorialWeaponUpgradeState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks, WeaponItem weaponToUpgrade) :
        base(coroutinesRunner, stateTask, previousTasks)
    {
        _weaponToUpgrade = weaponToUpgrade;

        DefineAndVerifyAllSteps();
    }


    public override bool IsFinished()
    {
        return GetStateComplete(ID);
    }

    public override void ResetToBasicState()
    {
        PersistentData.SetInt(_weaponToUpgrade.itemKey, 1);
        PersistentDataAccessors.EquipItemToSlot("weapon", _weaponToUpgrade.itemKey);
    }

    public override void Erase()
    {
        MarkStateFinished(false);
        // Clears every upgrade on the weapon, so the buy step's no-upgrades check passes when the
        // tutorial is run again.
        PersistentDataAccessors.ResetAllUpgrades(_weaponToUpgrade);
    }


    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }

    protected override void DefineAllSteps()
    {
        DefineGotoMissionsView();
        DefineUpgradeBubble();
        DefineBuyWeaponUpgrade();
        DefineDeliverUpgrade();
        DefinePlayBubble();
        DefineGoBackToMissionsView();
    }


    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView gotoMissions = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        gotoMissions.OnEnter += () =>
        {
            MenuHubController.BlockSystemBackbutton = true;
            TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
        };
        gotoMissions.OnExit += () =>
        {
            MakeMissionsScreenButtonsVisisble(false);
            MakeWeeklyRewardsButtonVisible(true);
        };
        AddStep(gotoMissions);
    }

    private void DefineUpgradeBubble()
    {
        TutorialStateStep upgardeBubble = new TutorialStateStep();
        upgardeBubble.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.briefingUpgrade, Localization.Get("tutorialgotoupgrades"), true,
                MenuSpeechBubble.BubblePointerDirection.rightTop, new Vector2(-0.2f, 0f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
                {
                    upgardeBubble.Exit();
                });
        };
        AddStep(upgardeBubble);
    }

    private void DefineBuyWeaponUpgrade()
    {
        TutorialStateStep buyWeaponUpgrade = new TutorialStateStep();
        // Any purchase event ends the step; its item and upgrade arguments are not checked.
        EvtDelegate<GearItem, GearItemUpgrade, int> onUserBoughtUpgrade = (item, upgrade, upgradeLevel) =>
        {
            buyWeaponUpgrade.Exit();
        };
        buyWeaponUpgrade.OnEnter += () =>
        {
            // Both checks run and log before the decision, so one pass reports every mismatch.
            bool wrongPassState = false;
            if (_weaponToUpgrade.itemKey != EquipmentManager.Instance.GetSecondaryWeapon().itemKey)
            {
                DDebug.LogError("Trying to upgrade wrong weapon in tutorial: \"" + EquipmentManager.Instance.GetSecondaryWeapon().itemKey + "\"");
                wrongPassState = true;
            }

            int upgradesCount = 0;
            // The int results for every upgrade type are summed, and a total above zero counts as
            // already upgraded.
            for (int i = 0; i < EquipmentManager.ALL_UPGRADES.Length; ++i)
            {
                upgradesCount += PersistentDataAccessors.IsItemUpgraded(_weaponToUpgrade, EquipmentManager.ALL_UPGRADES[i]);
            }
            if (upgradesCount > 0)
            {
                DDebug.LogError("Tutorial weapon has already been upgraded. Weapon: " + _weaponToUpgrade.itemKey + ", num upgrades: " + upgradesCount);
                wrongPassState = true;
            }


            if (wrongPassState)
            {
                // In a bad state the listener and the tooltip are skipped, and the step is left to
                // the started coroutine.
                _coroutinesRunner.StartCoroutine(DelayedNotifySthWrong(buyWeaponUpgrade));
                return;
            }

            // Runs before the tooltip appears, so the player can afford at least the cheapest
            // upgrade.
            AddCurrencyIfNecessary();

            EvtBase<EvtDelegate<GearItem, GearItemUpgrade, int>>.Register("ArsenalWeaponParameters_UpgradePurchased", onUserBoughtUpgrade);

            // No tap callback is given, so only the purchase event ends this step.
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.arsenalUpgrade, Localization.Get("tutorialupgradeyourweapon"), true,
                MenuSpeechBubble.BubblePointerDirection.bottomLeft, new Vector2(0.1f, 0.1f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu);
        };
        buyWeaponUpgrade.OnExit += () =>
        {
            EvtBase<EvtDelegate<GearItem, GearItemUpgrade, int>>.Unregister("ArsenalWeaponParameters_UpgradePurchased", onUserBoughtUpgrade);
            // The state is marked finished here, at the purchase, not at the end of the step
            // sequence.
            MarkStateFinished(true);
        };
        AddStep(buyWeaponUpgrade);
    }

    private void DefineDeliverUpgrade()
    {
        TutorialStateStep deliverUpgrade = new TutorialStateStep();
        // Ends the step when any item upgrade is reported, whatever item or stat it names.
        EvtDelegate<GearItem, string, GearItemUpgrade, int> onWeaponUpgraded = (item, statName, upgrade, upgradeLevel) =>
        {
            deliverUpgrade.Exit();
        };
        deliverUpgrade.OnEnter += () =>
        {
            EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Register("UserUpgradeItem", onWeaponUpgraded);

            // As in the buy step, the tooltip has no tap callback; only the upgrade event moves
            // on.
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.arsenalSkipDeliveryTime, Localization.Get("tutorialdeliverupgrade"), true,
                MenuSpeechBubble.BubblePointerDirection.bottomLeft, new Vector2(0.1f, 0.1f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu);
        };
        deliverUpgrade.OnExit += () =>
        {
            EvtBase<EvtDelegate<GearItem, string, GearItemUpgrade, int>>.Unregister("UserUpgradeItem", onWeaponUpgraded);
        };
        AddStep(deliverUpgrade);
    }

    private void DefinePlayBubble()
    {
        TutorialStateStep playBubble = new TutorialStateStep();
        playBubble.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.arsenalBackToMissions, Localization.Get("tutorialbackfromupgradetomissions"), false,
                MenuSpeechBubble.BubblePointerDirection.bottomRight, new Vector2(-0.1f, 0.1f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
                {
                    playBubble.Exit();
                });
        };
        AddStep(playBubble);
    }

    private void DefineGoBackToMissionsView()
    {
        TutorialStepGotoMenuView gotoMissions = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        AddStep(gotoMissions);
    }


    /// <summary>
    /// Sets the balance rather than adding to it. If the cheapest price is 500 and the balance is
    /// 120, the balance becomes 500; a balance of 800 is left unchanged.
    /// </summary>
    private void AddCurrencyIfNecessary()
    {
        var upgradeData = GetCheapestUpgradeFor(_weaponToUpgrade);
        if (upgradeData.upgrade.Price > UserPreferences.SoftCurrency)
        {
            UserPreferences.SoftCurrency = upgradeData.upgrade.Price;
        }
    }
}
#endregion
