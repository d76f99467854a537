using System;
using System.Collections.Generic;
using Galnovia.Interfaces;

/// <summary>
/// Regular daily task execution
/// </summary>
public class TutorialTask4PrimaryState : TutorialTaskState
{
	#region Static
    /// <summary>
    /// Persistence key for this state's completion flag.
    /// </summary>
    private const string ID                     = "TasksFourthIteration";
    #endregion
		
	#region Public
    public TutorialTask4PrimaryState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks) : base(coroutinesRunner, stateTask, previousTasks)
	{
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

		EraseCurrTask();
	}
	#endregion
	
	#region Protected
	protected override void MarkStateFinished(bool value)
	{
		SetStateComplete(ID, value);
	}
	protected override void DefineAllSteps()
	{		
		DefineGotoMissionsView();		
		DefineEnterTasks(Localization.Get("tutorialgototasksforfirstreward"));
		DefineClaimReward(Localization.Get("tutorialrewardforfirsttask"), MenuSpeechBubble.BubblePointerDirection.leftBottom, new UnityEngine.Vector2(0.2f, 0.0f));
        // The tooltip points at the Go button of _stateTask, so ArrangeDailyTasks must have run
        // when the first step exited.
        DefineGoForPrimaryMissionTask();		
        DefineGotoMissionsViewAgain();
	}
	
	private void DefineGotoMissionsView()
	{
		TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
		
		// Enter
		gotoMissionsViewStep.OnEnter += delegate ()
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton	= true;
		};
		
		// Exit
		gotoMissionsViewStep.OnExit += delegate ()
		{
			MakeMissionsScreenButtonsVisisble(false);
			// The primary tab is forced before the tasks are arranged, so the daily task list is
			// built for that tab.
			Gun.Map.MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.primary);

			MakeDailyTasksVisible(true);
			MakeWeeklyRewardsButtonVisible(true);

            // Arranges the tasks here, on exit, after the map view is reached, so the Go button
            // exists by the time the task step runs.
            ArrangeDailyTasks();
		};
		
		AddStep(gotoMissionsViewStep);
	}
	private void DefineGoForPrimaryMissionTask()
	{
		TutorialStateStep goForSurvivalMission = new TutorialStateStep();
		
		goForSurvivalMission.OnEnter += delegate()
		{
			TooltipsManagerMainMenu tooltipsManager = UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance;
			tooltipsManager.ShowTooltip(Localization.Get("tutorialpickfifthtask"), tooltipsManager.GetGoButtonForTask(_stateTask),
				false, pointingDirection: MenuSpeechBubble.BubblePointerDirection.leftBottom
				, bubbleOffsetMultiplier: new UnityEngine.Vector2(0.2f, 0.0f), onTooltipClick: delegate {
					goForSurvivalMission.Exit();
				}
			);
		};
		
		AddStep(goForSurvivalMission);
	}
    private void DefineGotoMissionsViewAgain()
    {
        TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        AddStep(gotoMissionsViewStep);
    }
    #endregion
}
