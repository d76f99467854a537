/*
 * Has the player play a given mission. The player returns to the world view and is shown the
 * play-mission button, and then the base class's load, wait-for-completion and next-mission steps
 * run. The mission and weapon are set in the constructor, and completion is stored under the ID
 * key.
 */
using Galnovia.Interfaces;
using UnityEngine;

public class TutorialMissionAfterUpgradeState : TutorialStatePlayMission
{
	private const string ID = "AfterUpgradeID";
	private ChallengeMission _mission;
	private WeaponItem _wepon;

	public TutorialMissionAfterUpgradeState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem wepon) : base(coroutinesRunner)
	{
		_mission = mission;
		_wepon = wepon;
		DefineAndVerifyAllSteps();
	}

	public override bool IsFinished()
	{
		return GetStateComplete(ID);
	}

	/// <summary>
	/// If the equipped secondary weapon has the stored weapon's item key, it is upgraded to the
	/// mission's recommended power; any other weapon is left as it is.
	/// </summary>
	public override void ResetToBasicState()
	{
		var currwep = EquipmentManager.Instance.GetSecondaryWeapon();
		if (currwep.itemKey == _wepon.itemKey)
		{
			UpgradeWeaponToTotalPower(_wepon, _mission.RecommendedWeaponPower);
		}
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
		DefineGotoMissionsView();
		DefinePlayNextMission();
		DefineLoadMission(_mission, false);
		DefineWaitForMissionComplete();
		DefineWaitForNextMissionClick();
	}

	void DefineGotoMissionsView()
	{
		var step = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView", null, false);
		step.OnEnter += () =>
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
		};
		step.OnExit += () =>
		{
			// On reaching the world view, hides the missions screen buttons and shows the daily
			// tasks and the weekly rewards button.
			MakeMissionsScreenButtonsVisisble(false);
			MakeDailyTasksVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
		};
		AddStep(step);
	}

	void DefineSelectPrimaryMissions()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () =>
		{
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.primarySelect,
				Localization.Get("tutorialselectprimarymissions"),
				true,
				MenuSpeechBubble.BubblePointerDirection.topLeft,
				new Vector2(0.1f, -0.1f),
				onCloseAction: () =>
				{
					step.Exit();
				});
		};
		AddStep(step);
	}

	void DefinePlayNextMission()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () =>
		{
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.playMission,
				Localization.Get("tutorialplaymissionafterupgrade"),
				false,
				MenuSpeechBubble.BubblePointerDirection.bottomRight,
				new Vector2(-0.1f, 0.1f),
				onCloseAction: () =>
				{
					step.Exit();
				});
			// Sets the back-button block again when this step starts, on top of the one set on
			// entering the world view step.
			MenuHubController.BlockSystemBackbutton = true;
		};
		step.OnExit += () =>
		{
		};
		AddStep(step);
	}

}
