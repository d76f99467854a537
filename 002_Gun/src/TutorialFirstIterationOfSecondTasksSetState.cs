/*
 * Introduces the second set of daily tasks. The player is taken to the world view with the screen
 * and back button blocked, then into the tasks screen with a new-set hint. On reaching the world
 * view, the challenge button and star crate are hidden and the task list is arranged and
 * refreshed. The overridden DefineGotoTasks shows them again once the task cards are arranged.
 * Erase clears the "TasksFirstIterationOf2ndSet" flag and the current task.
 */
using System.Collections.Generic;
using Galnovia.Interfaces;
using UnityEngine;
using UnityHelpers;

public class TutorialFirstIterationOfSecondTasksSetState : TutorialTaskState
{
    private const string ID = "TasksFirstIterationOf2ndSet";

    public TutorialFirstIterationOfSecondTasksSetState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks)
        : base(coroutinesRunner, stateTask, previousTasks)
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
        DefineEnterTasks(Localization.Get("tutorialnewtasksset"));
    }

    private void DefineGotoMissionsView()
    {

        TutorialStepGotoMenuView stepGotoMissionsView = new TutorialStepGotoMenuView(_coroutinesRunner);
        stepGotoMissionsView.OnEnter += delegate
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
		};
        stepGotoMissionsView.OnExit += delegate
        {
            // Hidden here and restored when the goto-tasks step exits.
            MakeChallengeButtonActive(false);
            MakeStarsCrateVisible(false);
            ArrangeDailyTasks();
            Evt.Dispatch("DailyTaskManager.FORCE_REFRESH");
        };
        AddStep(stepGotoMissionsView);
    }

    /// <summary>
    /// Replaces the base DefineGotoTasks. blockExit is true, so the menu step does not end on
    /// reaching the "dailyTasks" view. It ends only when DailyTasksScreen.CARDS_ARRANGED is
    /// dispatched.
    /// </summary>
    protected override void DefineGotoTasks()
    {
        TutorialStepGotoMenuView gotoTasks = new TutorialStepGotoMenuView(_coroutinesRunner, "dailyTasks", null, true);

        EvtDelegate onCardsPositionsInitialized = delegate
        {
            gotoTasks.Exit();
        };

        gotoTasks.OnEnter += delegate
        {
            Evt.Register("DailyTasksScreen.CARDS_ARRANGED", onCardsPositionsInitialized);
        };

        gotoTasks.OnExit += delegate
        {
            Evt.Unregister("DailyTasksScreen.CARDS_ARRANGED", onCardsPositionsInitialized);
            MakeChallengeButtonActive(true);
            MakeStarsCrateVisible(true);
            // Hides any tooltip still showing once the tasks screen is ready.
            TooltipsManagerMainMenu.instance.Hide();
        };

        AddStep(gotoTasks);
    }

    private void DefineGoForChallengeMissionTask()
    {
        TutorialStateStep goForChallengeMission = new TutorialStateStep();

        goForChallengeMission.OnEnter += delegate
        {
            TooltipsManagerMainMenu manager = TooltipsManagerMainMenu.instance;
            manager.ShowTooltip(Localization.Get("tutorialpickfirsttasksecondset"),
                manager.GetGoButtonForTask(_stateTask), false, MenuSpeechBubble.BubblePointerDirection.leftBottom, new Vector2(0.2f, 0), (MenuTutorialStep.ExtraParams)0, default(Vector3), delegate {
                    goForChallengeMission.Exit();
                }
            );
        };

        AddStep(goForChallengeMission);
    }
}
