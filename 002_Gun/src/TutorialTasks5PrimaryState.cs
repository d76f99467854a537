/*
 * A tutorial state that takes the player to the daily tasks screen and has them claim the previous
 * task's reward. It then points at the Go button of this state's own task and returns to the world
 * view. Leaving the first world-view step hides the mission buttons, selects the survival mission
 * type on the map, shows the daily tasks and weekly rewards buttons, and arranges the shared
 * tasks. Erase clears the persisted flag and this task's claim and progress.
 */
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Interfaces;
using Galnovia;

#region Tutorial forced mission tasks 
public class TutorialTasks5PrimaryState : TutorialTaskState
{
    /// <summary>
    /// Key of the persisted completion flag for this state.
    /// </summary>
    private const string ID = "Tasks5PrimaryMissions";


    public TutorialTasks5PrimaryState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks) :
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
        DefineEnterTasks(Localization.Get("tutorialgototasksforfourthreward"));
        DefineClaimReward(Localization.Get("tutorialrewardforfourthtask"), MenuSpeechBubble.BubblePointerDirection.rightBottom, new Vector2(-0.2f, 0f));
        DefineGoForPrimaryMissionTask();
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
            Gun.Map.MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.survival);
            MakeDailyTasksVisible(true);
            MakeWeeklyRewardsButtonVisible(true);
            // Runs before the claim step is entered, so the previous task is already completed and
            // unclaimed when its card is highlighted.
            ArrangeDailyTasks();
        };
        AddStep(gotoMissions);
    }

    private void DefineGoForPrimaryMissionTask()
    {
        TutorialStateStep goForPrimaryMission = new TutorialStateStep();
        goForPrimaryMission.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu tooltipsManager = TooltipsManagerMainMenu.instance;
            // The target is the Go button of this state's own task, looked up each time the step
            // is entered.
            tooltipsManager.ShowTooltip(Localization.Get("tutorialpicksecondtask"), tooltipsManager.GetGoButtonForTask(_stateTask), false, MenuSpeechBubble.BubblePointerDirection.rightBottom, new Vector2(-0.2f, 0f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, default(Vector3), delegate () 
                {
                    goForPrimaryMission.Exit();
                });
        };
        goForPrimaryMission.OnExit += delegate ()
        {
        };
        AddStep(goForPrimaryMission);
    }

    private void DefineGotoMissionsViewAgain()
    {
        // Closing navigation step with no callbacks of its own.
        TutorialStepGotoMenuView missionsViewGoto = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
        AddStep(missionsViewGoto);
    }
}
#endregion
