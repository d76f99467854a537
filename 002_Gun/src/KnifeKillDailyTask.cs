/*
 * Counts knife kills toward a daily goal. Each parameterless KnifeCollider.knifeKill event adds
 * one step. A goal above one formats the count into the plural description, and a goal of one or
 * less uses the single-kill text.
 */
using System;

public class KnifeKillDailyTask : DailyTask {

  public KnifeKillDailyTask(int id, TaskReward reward, int enemiesToKill = 1) : base(id, reward) {
    StepsToComplete = enemiesToKill;

    if(enemiesToKill > 1) {
      Description = String.Format(Localization.Get("dailyTaskKnifeKill"), enemiesToKill);
    } else {
      Description = Localization.Get("dailyTaskKnifeKillSingle");
    }
  }
  
  /// <summary>
  /// Changing the goal changes this key, so progress saved under the old goal is no longer read.
  /// </summary>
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
    Evt.Register("KnifeCollider.knifeKill", OnEnemyKilled);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt.Unregister("KnifeCollider.knifeKill", OnEnemyKilled);
  }
  
  void OnEnemyKilled() {
    CurrentStep++;
  }
}
