/*
 * Walks the same path as the five-primary-missions state, but for the survival task. The player
 * goes to the world view, opens the daily tasks, claims the previous task's reward, taps this
 * task's Go button and returns to the world view. The first step's exit arranges the shared tasks,
 * but unlike that state it does not preselect a mission type on the map. Erase also clears this
 * task's claim and progress.
 */
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Interfaces;
using Galnovia;

#region Tutorial forced mission tasks 
public class TutorialTasksSurvivalState : TutorialTaskState
{
    /// <summary>
    /// Key of the persisted completion flag, separate from the other task states.
    /// </summary>
    private const string ID = "TasksSurvival";


    public TutorialTasksSurvivalState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks) :
        base(coroutinesRunner, stateTask, previousTasks)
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


    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }

    protected override void DefineAllSteps()
    {
        DefineGotoMissionsView();
        DefineEnterTasks(Localization.Get("tutorialgototasksforsecondreward"));
        DefineClaimReward(Localization.Get("tutorialrewardforsecondtask"), MenuSpeechBubble.BubblePointerDirection.leftBottom, new Vector2(0.2f, 0f));
        DefineGoForSurvivalMissionTask();
        DefineGotoMissionsViewAgain();
    }

    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView gotoMissions = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        gotoMissions.OnEnter += () =>
        {
            TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
            MenuHubController.BlockSystemBackbutton = true;
        };
        gotoMissions.OnExit += () =>
        {
            MakeMissionsScreenButtonsVisisble(false);
            MakeDailyTasksVisible(true);
            MakeWeeklyRewardsButtonVisible(true);
            // Must run before the claim step is entered, so the previous task is already completed
            // and unclaimed when its card is highlighted.
            ArrangeDailyTasks();
        };
        AddStep(gotoMissions);
    }

    private void DefineGoForSurvivalMissionTask()
    {
        TutorialStateStep goForSurvivalMission = new TutorialStateStep();
        goForSurvivalMission.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu tooltipsManager = TooltipsManagerMainMenu.instance;
            // Points at the Go button of this state's own task; tapping it ends the step.
            tooltipsManager.ShowTooltip(Localization.Get("tutorialpickthirdtask"), tooltipsManager.GetGoButtonForTask(_stateTask), false,
                MenuSpeechBubble.BubblePointerDirection.leftBottom, new Vector2(0.2f, 0f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, default(Vector3), delegate ()
                {
                    goForSurvivalMission.Exit();
                });
        };
        AddStep(goForSurvivalMission);
    }

    private void DefineGotoMissionsViewAgain()
    {
        // Closing navigation step with no callbacks of its own.
        TutorialStepGotoMenuView missionsViewGoto = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        AddStep(missionsViewGoto);
    }
}
#endregion
