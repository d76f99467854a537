/*
 * Meta task that mirrors how many daily tasks are done. When another task raises
 * DailyTask.TaskStatusChanged, CurrentStep is copied from DailyTaskManager.TasksCompleted rather
 * than incremented. Claiming its reward also marks the day complete and advances the weekly-reward
 * day counter.
 */
using UnityEngine;
using System;

public sealed class CompleteAllTasksDailyTask : DailyTask {

  public CompleteAllTasksDailyTask(int id, TaskReward reward, int tasksToComplete) : base(id, reward) {
    StepsToComplete = tasksToComplete;
    Description = String.Format(Localization.Get("dailyTaskCompleteAll"));
  }

  public override string CurrentStepPrefsKey {
    get {
      return "NoSyncDailyTask_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override string IsClaimedPrefsKey {
    get {
      return "NoSyncDailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete;
    }
  }
  
  public override void RegisterIncrementEvents() {
    Evt<DailyTask>.Register("DailyTask.TaskStatusChanged", OnTaskChanged);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt<DailyTask>.Unregister("DailyTask.TaskStatusChanged", OnTaskChanged);
  }

  void OnTaskChanged(DailyTask task) {
    // Changes raised by this task itself are ignored, so only updates from other tasks refresh the
    // copied count.
    if(task != this) {
      CurrentStep = DailyTaskManager.Instance.TasksCompleted;
    }
  }

  public override void ClaimReward() {
    // The guard keeps a repeated claim from counting the same day twice toward the weekly reward.
    if(IsCompleted && !IsClaimed) {
      base.ClaimReward();
      DailyTaskManager.IsCurrentDayComplete = true;
      DailyTaskManager.DaysCompletedForWeeklyReward++;
    }
  }
}
