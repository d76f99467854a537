/*
 * Plays the constructor's mission as a tutorial sequence. The sequence returns to the world view
 * with the screen and back button blocked, then shows a play-mission tooltip. After that, the base
 * class's mission load, completion wait and next-mission wait run. Erase clears only this state's
 * completion flag.
 */
using Galnovia.Interfaces;
using UnityEngine;

public class TutorialPlayLastPrimaryMissionState : TutorialStatePlayMission
{
	private const string ID = "PlayLastTaskPrimaryMission";
	private ChallengeMission _mission;
	private WeaponItem _wepon;

	public TutorialPlayLastPrimaryMissionState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem primaryWeapon) : base(coroutinesRunner)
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
		// Once the world view is reached, hides the mission screen buttons and shows the daily
		// tasks and the weekly rewards button.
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
				Localization.Get ("tutorialplaymissionafterupgrade"),
				false,
				MenuSpeechBubble.BubblePointerDirection.bottomRight,
				new Vector2 (-0.3f,0.1f),
				onCloseAction: () => {


					// Closing the play tooltip is the only thing that moves this step on to the
					// mission load.
					step.Exit ();
				});
		};
		AddStep (step);
	}
}
