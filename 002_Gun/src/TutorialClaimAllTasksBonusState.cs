/*
 * Walks the player to the claim-all-tasks reward. The steps return to the world view with the
 * screen and back button blocked, open the daily tasks, claim one task reward, claim the all-tasks
 * bonus, and then return to the world view. Task entry and single-reward claiming come from the
 * TutorialTaskState base, which also receives the state task and the earlier tasks. Erase clears
 * the "ClaimAllTasks" flag and the current task.
 */
using System.Collections.Generic;
using Galnovia.Interfaces;
using UnityEngine;
using UnityHelpers;

public class TutorialClaimAllTasksBonusState : TutorialTaskState
{
    private const string ID = "ClaimAllTasks";

    public TutorialClaimAllTasksBonusState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks)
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
        DefineEnterTasks(Localization.Get("tutorialgototasksforfifthreward"));
        DefineClaimReward(Localization.Get("tutorialrewardforfifthtask"), MenuSpeechBubble.BubblePointerDirection.rightBottom, new Vector2(-0.2f, 0));
        DefineGoForAllTasksReward();
        DefineGotoMissionsViewAgain();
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
            // On reaching the world view, the missions screen buttons are hidden. The daily tasks,
            // star crate and weekly rewards button are shown, and the tasks are arranged.
            MakeMissionsScreenButtonsVisisble(false);
            MakeDailyTasksVisible(true);
            MakeStarsCrateVisible(true);
            MakeWeeklyRewardsButtonVisible(true);
            ArrangeDailyTasks();
        };
        AddStep(stepGotoMissionsView);
    }

    private void DefineGoForAllTasksReward()
    {
        TutorialStateStep goForAllTasksReward = new TutorialStateStep();

        goForAllTasksReward.OnEnter += delegate
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.claimAllTasks,
                Localization.Get("tutorialrewardforalltasks"), true, MenuSpeechBubble.BubblePointerDirection.rightBottom, new Vector2(-0.2f, 0.2f),
                (MenuTutorialStep.ExtraParams)0, delegate ()
                {
                    // The state is marked finished as soon as the tooltip callback fires, while
                    // the step itself exits one second later.
                    MarkStateFinished(true);
                    UnityHelpers.Delayed.Call(1f, delegate ()
                    {
                        goForAllTasksReward.Exit();
                    });
                });
        };

        AddStep(goForAllTasksReward);
    }

    /// <summary>
    /// Uses the default "worldView" target with no extra handlers.
    /// </summary>
    private void DefineGotoMissionsViewAgain()
    {
        TutorialStepGotoMenuView stepGotoMissionsView = new TutorialStepGotoMenuView(_coroutinesRunner);        
        AddStep(stepGotoMissionsView);
    }
}
