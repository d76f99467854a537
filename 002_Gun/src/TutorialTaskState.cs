/*
 * Base class for tutorial states tied to daily tasks. GetTutorialTasks builds a static list of
 * five tasks that every state shares, and each state holds its own task plus the tasks that come
 * before it. ArrangeDailyTasks sets the completed and claimed flags of the shared tasks to match
 * the point the tutorial has reached. The Define helpers add the common steps for opening the
 * daily tasks screen and claiming a reward. GetTutorialTasks must run before ResetAllTasks or
 * ArrangeDailyTasks, because they index the static list without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Galnovia.Interfaces;
using Galnovia;

public abstract class TutorialTaskState : TutorialState
{
    /// <summary>
    /// Shared by all instances and set only by GetTutorialTasks; it stays null until then.
    /// </summary>
    private static List<DailyTask> s_tutorialTasks = null;

    private List<DailyTask> _previousTasks;
    protected DailyTask _stateTask;


    public TutorialTaskState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks) : base(coroutinesRunner)
    {
        _previousTasks = previousTasks;
        _stateTask = stateTask;
    }

    /// <summary>
    /// Each task's first argument is initIndex, incremented before use. Starting from initIndex =
    /// 10, the tasks get 11 to 15 and the caller's variable is left at 15. A second call logs an
    /// error but still builds a new list that replaces the old one. All five tasks share the same
    /// reward object.
    /// </summary>
    public static List<DailyTask> GetTutorialTasks(ref int initIndex, TaskReward reward)
    {
        if (s_tutorialTasks != null)
            DDebug.LogError("Trying to get tutorial tasks while they've already been initialized");

        s_tutorialTasks = new List<DailyTask>();

        DailyTask firstTask = new BuyUpgradeDailyTask(++initIndex, reward, 1);
        s_tutorialTasks.Add(firstTask);

        DailyTask secondTask = new CompleteMissionDailyTask(++initIndex, reward, ChallengeMission.Type.primary, 4);
        s_tutorialTasks.Add(secondTask);

        DailyTask thirdTask = new CompleteMissionDailyTask(++initIndex, reward, ChallengeMission.Type.survival, 1);
        s_tutorialTasks.Add(thirdTask);

        DailyTask fourthTask = new CollectFreeBonusCrateTask(++initIndex, reward);
        s_tutorialTasks.Add(fourthTask);

        DailyTask lastTask = new CompleteMissionDailyTask(++initIndex, reward, ChallengeMission.Type.primary, 5);
        s_tutorialTasks.Add(lastTask);

        return s_tutorialTasks;
    }

    /// <summary>
    /// Only reports whether GetTutorialTasks has been called.
    /// </summary>
    public static bool ValidateTasks()
    {
        if (s_tutorialTasks == null)
            return false;

        return true;
    }

    /// <summary>
    /// Logs and returns null when the list is missing or the index is outside 0..Count-1.
    /// </summary>
    public static DailyTask GetTaskByIndex(int index)
    {
        if (s_tutorialTasks == null || index < 0 || index >= s_tutorialTasks.Count)
        {
            DDebug.LogError("Cant get task for tutorial!");
            return null;
        }

        return s_tutorialTasks[index];
    }

    public DailyTask GetStateTask()
    {
        return _stateTask;
    }


    /// <summary>
    /// Returns every shared task to unclaimed and not completed, changing only the flags that need
    /// it.
    /// </summary>
    protected void ResetAllTasks()
    {
        for (int i = 0; i < s_tutorialTasks.Count; ++i)
        {
            DailyTask task = s_tutorialTasks[i];

            if (task.IsClaimed)
                task.IsClaimed = false;

            if (task.IsCompleted)
                task.ForceComplete(false);
        }
    }

    /// <summary>
    /// Clears only this task's claim flag and progress; completion is left as it is.
    /// </summary>
    protected void EraseCurrTask()
    {
        if (_stateTask == null)
            return;

        _stateTask.IsClaimed = false;
        _stateTask.CurrentStep = 0;
    }

    /// <summary>
    /// Positions in _previousTasks are matched to positions in the shared list. With three previous
    /// tasks, indices 0 and 1 end completed and claimed, and index 2 ends completed but unclaimed
    /// so the claim-reward step has something to claim. Indices 3 and 4 are reset to neither.
    /// Entries of _previousTasks beyond the shared list's count are ignored.
    /// </summary>
    protected void ArrangeDailyTasks()
    {
        if (_stateTask == null)
        {
            // With no task to arrange, the safety mechanism is triggered and no task is changed.
            TriggerSafetyMechanism();
            DDebug.LogError(GetType().Name + "contains a nulled task. Probably at the moment of creation of this state daily tasks were not available yet"
                + " (not requested by tasks manager)");
            return;
        }

        int prevTasksCount = _previousTasks.Count;

        for (int i = 0; i < s_tutorialTasks.Count; ++i)
        {
            // the rest of tasks need to be reset, so we can go back and claim next 
            // when the moment comes 

            DailyTask currentTask;

            // the last task do not have to be claimed
            if (i < prevTasksCount)
            {
                currentTask = _previousTasks[i];

                if (!currentTask.IsCompleted)
                    currentTask.ForceComplete(true);

                if (i == (prevTasksCount - 1))
                {
                    if (currentTask.IsClaimed)
                        currentTask.IsClaimed = false;
                }
                else
                {
                    if (!currentTask.IsClaimed)
                        currentTask.IsClaimed = true;
                }
            }
            else
            {
                currentTask = s_tutorialTasks[i];

                if (currentTask.IsClaimed)
                    currentTask.IsClaimed = false;

                if (currentTask.IsCompleted)
                    currentTask.ForceComplete(false);
            }
        }
    }


    /// <summary>
    /// Adds a step that highlights the claimable task card and ends when that card is tapped.
    /// </summary>
    protected void DefineClaimReward(string labelText, MenuSpeechBubble.BubblePointerDirection bubbleAlignment, Vector2 offset)
    {
        TutorialStateStep claimReward = new TutorialStateStep();
        claimReward.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.taskToClaim, labelText, true, bubbleAlignment, offset,
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
                {
                    claimReward.Exit();
                });
        };
        AddStep(claimReward);
    }

    /// <summary>
    /// Adds two steps: a tooltip on the daily tasks button, then the move to the tasks screen.
    /// </summary>
    protected void DefineEnterTasks(string labelText)
    {
        TutorialStateStep enterTasks = new TutorialStateStep();
        enterTasks.OnEnter += delegate ()
        {
            TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.dailyTasks, labelText, false,
                MenuSpeechBubble.BubblePointerDirection.bottomLeft, new Vector2(0.1f, 0.1f),
                MenuTutorialStep.ExtraParams.ParticlesAtMenu, delegate ()
                {
                    enterTasks.Exit();
                });
        };
        AddStep(enterTasks);

        DefineGotoTasks();
    }

    /// <summary>
    /// The move to the dailyTasks view ends only when the screen raises its cards-arranged event.
    /// The listener is attached only while the step is active, and subclasses may replace this
    /// step.
    /// </summary>
    protected virtual void DefineGotoTasks()
    {
        TutorialStepGotoMenuView gotoTasks = new TutorialStepGotoMenuView(_coroutinesRunner, "dailyTasks", null, true);
        EvtDelegate onCardsPositionsInitialized = () =>
        {
            gotoTasks.Exit();
        };
        gotoTasks.OnEnter += () =>
        {
            EvtBase<EvtDelegate>.Register("DailyTasksScreen.CARDS_ARRANGED", onCardsPositionsInitialized);
        };
        gotoTasks.OnExit += () =>
        {
            EvtBase<EvtDelegate>.Unregister("DailyTasksScreen.CARDS_ARRANGED", onCardsPositionsInitialized);
        };
        AddStep(gotoTasks);
    }
}
