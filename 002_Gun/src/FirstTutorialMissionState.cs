/*
 * Runs the first tutorial mission as ordered steps: load the mission, wait for the tutorial enemy,
 * teach a tap-to-shoot kill, run two rounds of wave waiting and aim hints, then wait for the
 * mission result and the next-mission click. Each step-definition method builds a step, registers
 * global-event listeners on enter, removes them on exit and appends the step with AddStep.
 * ResetToBasicState grants and equips the two weapons passed to the constructor.
 */
using Galnovia;
using Galnovia.Interfaces;
using Gun;
using UnityEngine;

public class FirstTutorialMissionState : TutorialStatePlayMission
{
    /// <summary>
    /// Key of the completion flag that IsFinished reads and MarkStateFinished writes.
    /// </summary>
    private const string ID = "FirstMission";

    private ChallengeMission _mission;
	WeaponItem _primaryWeapon;
	WeaponItem _secondaryWeapon;

    public FirstTutorialMissionState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem primaryWeapon, WeaponItem secondaryWeapon)
        : base(coroutinesRunner)
    {
        _mission = mission;
		_primaryWeapon = primaryWeapon;
		_secondaryWeapon = secondaryWeapon;

        // The fields are set first because the steps defined from here read them.
        DefineAndVerifyAllSteps();
    }

    public override void ResetToBasicState()
    {
    	// initialize required weapons
		PersistentData.SetInt(_primaryWeapon.itemKey, 1, true);
		PersistentData.SetInt(_secondaryWeapon.itemKey, 1, true);
		// equip the weapons
		PersistentDataAccessors.EquipItemToSlot("weapon", _primaryWeapon.itemKey);
		PersistentDataAccessors.EquipItemToSlot("pistol", _secondaryWeapon.itemKey);
    }

    public override bool IsFinished()
    {
        return GetStateComplete(ID);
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
        DefineWaitingForEnemy();
        DefineTapToShoot();
        DefineWaitingForNextWave();
        // The wave-wait and aim-helper pair is added twice, which gives two rounds of guidance.
        DefineAimAndShootHelpers();
        DefineWaitingForNextWave();
        DefineAimAndShootHelpers();
        DefineWaitForMissionComplete();
        DefineWaitForNextMissionClick();
    }

    private void DefineWaitingForEnemy()
    {
        TutorialStateStep waitingForEnemy = new TutorialStateStep();

        EvtDelegate onEnemyShown = delegate
        {
            waitingForEnemy.Exit();
        };

        waitingForEnemy.OnEnter += delegate
        {
            // Shooting stays off until the tap-to-shoot step turns it on.
            Evt.Dispatch("PlayerWeapon.DisableShooting");

			Evt.Dispatch("showHud");

            Evt.Register("TutorialEnemyOnScene", onEnemyShown);
        };

        waitingForEnemy.OnExit += delegate
        {
            Evt.Unregister("TutorialEnemyOnScene", onEnemyShown);
        };

        AddStep(waitingForEnemy);
    }

    private void DefineTapToShoot()
    {
        TutorialStateStep tapToShoot = new TutorialStateStep();

        // Any kill reported by TaskKillEvent ends the step, and the arguments are ignored. The
        // camera lock and zoom set on enter are undone before exiting.
        EvtDelegate<WeaponItem, Enemy, bool, bool> onEnemyKilled = delegate(WeaponItem data, Enemy enemy, bool headshot, bool barrel)
        {
            Evt.Dispatch("TutorialHideTapToShootEvent");
            PlayerManager.instance.LockCameraOnTarget(null);
            PlayerManager.instance.playerWeapon.ZoomCameraWithoutAiming(false);
            tapToShoot.Exit();
        };

        tapToShoot.OnEnter += delegate
        {
            // Needs an active object named "TutorialEnemyHead", which the previous step waits for.
            Transform head = GameObject.Find("TutorialEnemyHead").transform;
            Evt.Dispatch("PlayerWeapon.EnableShooting");
            Evt.Dispatch("TutorialShowTapToShootEvent");
            PlayerManager.instance.LockCameraOnTarget(head);
            PlayerManager.instance.playerWeapon.ZoomCameraWithoutAiming(true, false);
            Evt<WeaponItem, Enemy, bool, bool>.Register("TaskKillEvent", onEnemyKilled);
        };

        tapToShoot.OnExit += delegate
        {
            Evt<WeaponItem, Enemy, bool, bool>.Unregister("TaskKillEvent", onEnemyKilled);
        };

        AddStep(tapToShoot);
    }
}
