/*
 * Walks the player from the world view to the play-mission button, and then through the base
 * class's steps that load the given mission, wait for it to finish and wait for the next-mission
 * click. Completion is kept under its own ID key, and Erase resets only that key.
 */
using UnityEngine;
using Galnovia.Interfaces;

public class TutorialPlayPrimaryMissionState : TutorialStatePlayMission
{
	const string ID = "Task4PrimaryMissions";
	private ChallengeMission _mission;
	private WeaponItem _wepon;

	public TutorialPlayPrimaryMissionState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem primaryWeapon) : base(coroutinesRunner)
	{
		_mission = mission;
		_wepon = primaryWeapon;
		DefineAndVerifyAllSteps();
	}

	public override bool IsFinished()
	{
		return GetStateComplete(ID);
	}

	public override void ResetToBasicState()
	{
		var currwep = EquipmentManager.Instance.GetSecondaryWeapon();
		if (currwep.itemKey == _wepon.itemKey)
		{
			UpgradeWeaponToTotalPower(_wepon, _mission.RecommendedWeaponPower);
		}
	}



	public override void Erase ()
	{
		MarkStateFinished(false);
	}

	public override ChallengeMission GetMissionToBePlayed ()
	{
		return _mission;
	}
	protected override void MarkStateFinished (bool value)
	{
		SetStateComplete(ID, value);
	}

	protected override void DefineAllSteps()
	{
		DefineGotoMissionsView();
		DefinePlayPrimaryMission();
		DefineLoadMission(_mission, false);
		DefineWaitForMissionComplete();
		DefineWaitForNextMissionClick();
	}

	

	void DefineGotoMissionsView ()
	{
		var step = new TutorialStepGotoMenuView (_coroutinesRunner, "worldView", null, false);
		step.OnEnter += () =>
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible ();
			MenuHubController.BlockSystemBackbutton = true;
		};
		// Runs after the world view is reached: the missions screen buttons are hidden, and the
		// daily tasks and weekly rewards button are shown.
		step.OnExit += () =>
		{
			MakeMissionsScreenButtonsVisisble (false);
			MakeDailyTasksVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
		};
		AddStep (step);
	}
	void DefinePlayPrimaryMission ()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () => {

			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton (TooltipsManagerMainMenu.GUIButton.playMission,
				Localization.Get ("tutorialplayfiftstaskmission"),
				false,
				MenuSpeechBubble.BubblePointerDirection.bottomRight,
				new Vector2 (-0.3f,0.1f),
				onCloseAction: () => {
					// The step advances to loading the mission only when this tooltip is closed.
					step.Exit ();
				});
		};
		AddStep (step);
	}
}
