/*
 * Counts headshot kills toward a daily goal. Each parameterless EnemyHeadshotKill event adds one
 * step, and the description is always the formatted text with the goal count.
 */
using System;

public class HeadshotsDailyTask : DailyTask {

  public HeadshotsDailyTask(int id, TaskReward reward, int enemiesToKill = 1) : base(id, reward) {
    StepsToComplete = enemiesToKill;
    Description = String.Format(Localization.Get("dailyTaskHeadshots"), enemiesToKill);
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
    // The event carries no weapon, so a headshot with any weapon counts.
    Evt.Register("EnemyHeadshotKill", OnHeadshot);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt.Unregister("EnemyHeadshotKill", OnHeadshot);
  }
  
  void OnHeadshot() {
    CurrentStep++;
  }
}
