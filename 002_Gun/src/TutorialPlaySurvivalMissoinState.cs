/*
 * Introduces survival missions. The state goes to the world view and unlocks the survival game
 * type there, then waits for the map's button animation. The player is then asked to select
 * survival missions and press play, after which the base class loads the mission and waits for its
 * completion and the next-mission click. Erase clears the completion flag and sets
 * UserPreferences.SurvivalUnlocked back to false.
 */
using UnityEngine;
using Galnovia.Interfaces;

public class TutorialPlaySurvivalMissoinState : TutorialStatePlayMission
{
	const string ID = "PlaySurvivalMission";
	private ChallengeMission _mission;


	public TutorialPlaySurvivalMissoinState(ICoroutable coroutinesRunner, ChallengeMission mission) : base(coroutinesRunner)
	{
		_mission = mission;
		DefineAndVerifyAllSteps();
	}

	public override bool IsFinished()
	{
		return GetStateComplete(ID);
	}

	public override void ResetToBasicState()
	{
	}



	public override void Erase ()
	{
		MarkStateFinished(false);
		UserPreferences.SurvivalUnlocked = false;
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
		// The animation wait sits between the unlock done in the world view step's OnExit and the
		// survival selection tooltip, so that tooltip appears only after the wait step finishes.
		DefineWaitForButtonAnimation();
		DefineSelectSurvivalMissions();
		DefinePlaySurvivalMission();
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
		step.OnExit += () =>
		{
			MakeMissionsScreenButtonsVisisble (false);
			// Deletes the stored survival map-button entry from ObscuredPrefs before calling
			// UnlockGameType for survival.
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("MapButtonView.Survival");
			Gun.Map.MapView.Instance.UnlockGameType(ChallengeMission.Type.survival);
			MakeDailyTasksVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
		};
		AddStep (step);
	}
	
    protected void DefineWaitForButtonAnimation()
    {
        var step = new TutorialStepWaitForMapAnimation(_coroutinesRunner);
        AddStep(step);
    }

	void DefineSelectSurvivalMissions ()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () => {
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton (TooltipsManagerMainMenu.GUIButton.survivalSelect,
				Localization.Get ("tutorialselectsurvivalmissions"),
				true,
				MenuSpeechBubble.BubblePointerDirection.bottomRight,
				new Vector2 (-0.1f,0.1f),
				onCloseAction: () => {
					// The selection step ends when its tooltip is closed, and the play-mission
					// step follows.
					step.Exit ();
				});
		};
		AddStep (step);
	}
	void DefinePlaySurvivalMission ()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () => {

			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton (TooltipsManagerMainMenu.GUIButton.playMission,
				Localization.Get ("tutorialplaythirdtaskmission"),
				false,
				MenuSpeechBubble.BubblePointerDirection.bottomRight, 
				new UnityEngine.Vector2 (-0.3f,0.1f),
				onCloseAction: () => {
					step.Exit ();
				});
		};
		AddStep (step);


	}

	
}
