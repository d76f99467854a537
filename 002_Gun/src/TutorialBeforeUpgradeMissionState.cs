/*
 * Plays a mission that shows one aiming hint: load the mission, wait until the tutorial UI reports
 * the first-mission swipe hint as initialized, show the hint, then wait for the mission result and
 * the next-mission click. Weapons are equipped when the load step is entered rather than in
 * ResetToBasicState, which does nothing here. Completion is kept under the "BeforeUpgrade" key.
 */
using Galnovia;
using Galnovia.Interfaces;
using Gun;
using UnityEngine;

public class TutorialBeforeUpgradeMissionState : TutorialStatePlayMission
{
    private const string ID = "BeforeUpgrade";

    private ChallengeMission _mission;
	WeaponItem _primaryWeapon;
	WeaponItem _secondaryWeapon;


    public TutorialBeforeUpgradeMissionState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem primaryWeapon, WeaponItem secondaryWeapon)
        : base(coroutinesRunner)
    {
        _mission = mission;
		_primaryWeapon = primaryWeapon;
		_secondaryWeapon = secondaryWeapon;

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
        DefineLoadMission(_mission);
        DefineWaitForAimHintToInitialize();
        DefineSingleAimingHint();
        DefineWaitForMissionComplete();
        DefineWaitForNextMissionClick();
    }

    /// <summary>
    /// Replaces the base loader so that entering the step equips the primary weapon into "weapon"
    /// and the secondary into "pistol". isChallenge is not passed on, so the loader keeps its
    /// default of false.
    /// </summary>
    protected override void DefineLoadMission(ChallengeMission mission, bool isChallenge = false){
		TutorialStepLoadMission missionLoader = new TutorialStepLoadMission(mission);
        missionLoader.OnEnter += delegate
        {
        	PersistentDataAccessors.EquipItemToSlot("weapon", _primaryWeapon.itemKey);
			PersistentDataAccessors.EquipItemToSlot("pistol", _secondaryWeapon.itemKey);
        };
        AddStep(missionLoader);
    }

    private void DefineWaitForAimHintToInitialize()
    {
        TutorialStateStep waitForAimHintToInitialize = new TutorialStateStep();

        EvtDelegate<TutorialUiEventListener.EventsToRegister> onAimHintInitialized = delegate (TutorialUiEventListener.EventsToRegister type)
        {
            // Other UI elements also raise INITIALIZED, but only the first-mission aiming swipe
            // ends the step.
            if (type == TutorialUiEventListener.EventsToRegister.firstMissionAimingTutorialSwipe)
            {
                waitForAimHintToInitialize.Exit();
            }
        };

        waitForAimHintToInitialize.OnEnter += delegate
        {
            Evt<TutorialUiEventListener.EventsToRegister>.Register("TutorialUiEventListener.INITIALIZED", onAimHintInitialized);
        };

        // Removing the listener on exit stops later INITIALIZED events from reaching this finished
        // step.
        waitForAimHintToInitialize.OnExit += delegate
        {
            Evt<TutorialUiEventListener.EventsToRegister>.Unregister("TutorialUiEventListener.INITIALIZED", onAimHintInitialized);
        };

        AddStep(waitForAimHintToInitialize);
    }
}
