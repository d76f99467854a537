/*
 * Drives the tutorial that leads the player into a sniper mission. The constructor stores the
 * mission and the three weapons, then defines the steps. The steps are added in order, and each
 * one ends when its tooltip is tapped or when an event it waits for fires. The player goes to the
 * world view, taps the sniper missions button and then the play button. The warning popup that
 * follows is used to make them equip the sniper weapon, and the base steps then load the mission,
 * wait for it to complete and wait for the next-mission click.
 */
using UnityEngine;
using Galnovia.Interfaces;

public class TutorialTaskSniperMissoinState : TutorialStatePlayMission
{
    /// <summary>
    /// Key of the persisted completion flag. MarkStateFinished writes it, IsFinished reads it and
    /// Erase clears it.
    /// </summary>
    private const string ID = "TaskSniperMission";

    private ChallengeMission _mission;
    private WeaponItem _primaryWeapon;
    private WeaponItem _secondaryWeapon;
    private WeaponItem _sniperWeapon;


    public TutorialTaskSniperMissoinState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem primaryWeapon, 
        WeaponItem secondaryWeapon, WeaponItem sniperWeapon) : base(coroutinesRunner)
    {
        _mission = mission;
        _primaryWeapon = primaryWeapon;
        _secondaryWeapon = secondaryWeapon;
        _sniperWeapon = sniperWeapon;
        // Runs last, so every field that the step lambdas capture is already set.
        DefineAndVerifyAllSteps();
    }


    public override bool IsFinished()
    {
        return GetStateComplete(ID);
    }

    public override void ResetToBasicState()
    {
    }

    public override void Erase()
    {
        MarkStateFinished(false);
    }

    public override ChallengeMission GetMissionToBePlayed()
    {
        return _mission;
    }


    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }

    protected override void DefineAllSteps()
    {
        // Steps run in the order they are added, so the sniper weapon is equipped before the
        // mission is loaded.
        DefineGotoMissionsView();
        DefineSelectSniperMissions();
        DefineTryToPlaySniperMission();
        DefineEquipSniperRiffle();
        DefineLoadMission(_mission, false);
        DefineWaitForMissionComplete();
        DefineWaitForNextMissionClick();
    }


    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView gotoMissions = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        gotoMissions.OnEnter += () =>
        {
            // Locks general screen input and the system back button from this point; this step
            // does not release them.
            TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
            MenuHubController.BlockSystemBackbutton = true;
        };
        gotoMissions.OnExit += () =>
        {
            MakeMissionsScreenButtonsVisisble(false);
            MakeDailyTasksVisible(true);
        };
        AddStep(gotoMissions);
    }

    private void DefineSelectSniperMissions()
    {
        TutorialStateStep selectSniperMissions = new TutorialStateStep();
        selectSniperMissions.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.sniperSelect,
                Localization.Get("tutorialselectsnipermissions"), true, MenuSpeechBubble.BubblePointerDirection.bottomRight,
                new Vector2(-0.1f, 0.1f), MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
                {
                    // This tap callback is the only way the step ends.
                    selectSniperMissions.Exit();
                });
        };
        selectSniperMissions.OnExit += delegate ()
        {
            // Puts the secondary weapon in the "pistol" slot and the primary in the "weapon" slot,
            // each only if it is not already there. The equip step later overwrites the "pistol"
            // slot with the sniper weapon.
            if (!PersistentDataAccessors.ItemIsEquippedInSlot("pistol", _secondaryWeapon.itemKey))
                PersistentDataAccessors.EquipItemToSlot("pistol", _secondaryWeapon.itemKey);
            if (!PersistentDataAccessors.ItemIsEquippedInSlot("weapon", _primaryWeapon.itemKey))
                PersistentDataAccessors.EquipItemToSlot("weapon", _primaryWeapon.itemKey);
        };
        AddStep(selectSniperMissions);
    }

    private void DefineTryToPlaySniperMission()
    {
        TutorialStateStep playNextMission = new TutorialStateStep();
        playNextMission.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.playMission,
                Localization.Get("tutorialplaysecondtaskmission"), true, MenuSpeechBubble.BubblePointerDirection.bottomRight,
                new Vector2(-0.3f, 0.1f), MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
            {
                playNextMission.Exit();
            });
        };
        AddStep(playNextMission);
    }

    private void DefineEquipSniperRiffle()
    {
        TutorialStateStep equipSniperRiffle = new TutorialStateStep();
        // Runs each time the warning popup raises its show event while this step is active. The
        // tutorial tooltip object is moved onto the Popups layer, under the popup's parent and to
        // the popup's position, so it draws with the popup. It then points at the popup's equip
        // button.
        EvtDelegate<MissionWarningPopup> onWarningPopupShown = (warningPopup) =>
        {
            GameObject menuTutorialStep = TooltipsManagerMainMenu.instance.MenuTutorialStep.gameObject;
            SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("Popups"));
            // Captured separately for each popup, so the tap callback can put the tooltip back
            // under its earlier parent.
            Transform tooltipsOriginalParent = menuTutorialStep.transform.parent;
            menuTutorialStep.transform.parent = warningPopup.transform.parent;
            menuTutorialStep.transform.position = warningPopup.transform.position;
            TooltipsManagerMainMenu.instance.ShowTooltip(Localization.Get("tutorialequipsniperriffle"), warningPopup.equipButton, 
                false, MenuSpeechBubble.BubblePointerDirection.bottomLeft, new Vector2(0.3f, 0.05f), MenuTutorialStep.ExtraParams.ParticlesAtMenu, 
                default(Vector3), delegate ()
            {
                // Undoes the move: Default layer, original parent, then zero position (not the
                // earlier position), and finally hides the tooltip.
                SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("Default"));
                menuTutorialStep.transform.parent = tooltipsOriginalParent;
                menuTutorialStep.transform.position = Vector3.zero;
                menuTutorialStep.GetComponent<MenuTutorialStep>().Hide();

                // The sniper weapon replaces whatever the "pistol" slot held, including the
                // secondary weapon equipped in the select step. The popup is then closed and the
                // step ended.
                PersistentDataAccessors.EquipItemToSlot("pistol", _sniperWeapon.itemKey);
                warningPopup.Hide();
                equipSniperRiffle.Exit();
            });
        };
        equipSniperRiffle.OnEnter += () =>
        {
            // The listener is attached only while this step is active. The same delegate instance
            // is passed to Unregister on exit so that it matches.
            EvtBase<EvtDelegate<MissionWarningPopup>>.Register(MissionWarningPopup.WARNING_POPUP_SHOW_EVENT, onWarningPopupShown);
        };
        equipSniperRiffle.OnExit += () =>
        {
            EvtBase<EvtDelegate<MissionWarningPopup>>.Unregister(MissionWarningPopup.WARNING_POPUP_SHOW_EVENT, onWarningPopupShown);
        };
        AddStep(equipSniperRiffle);
    }
}
