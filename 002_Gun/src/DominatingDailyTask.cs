/*
 * Counts dominating feats toward a daily goal, using the ShowHeadshotRibbonAwesome event as the
 * signal; each such event adds one step. A goal above one gets the formatted plural description,
 * and any other goal gets the single-feat text.
 */
using UnityEngine;

public sealed class DominatingDailyTask : DailyTask {

  public DominatingDailyTask(int id, TaskReward reward, int dominatingsNeeded = 1) : base(id, reward) {
    StepsToComplete = dominatingsNeeded;

    if(dominatingsNeeded > 1) {
      Description = string.Format(Localization.Get("dailyTaskDominating"), dominatingsNeeded);
    } else {
      Description = Localization.Get("dailyTaskDominatingSingle");
    }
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
    // Progress follows this ribbon event, so anything that raises the ribbon advances the task.
    Evt.Register("ShowHeadshotRibbonAwesome", OnDominating);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt.Unregister("ShowHeadshotRibbonAwesome", OnDominating);
  }
  
  void OnDominating() {
    CurrentStep++;
  }
}
