/*
 * Counts enemy kills toward a daily goal. Every EnemyKilled event adds one step, whatever weapon
 * it reports.
 */
using System;
using UnityEngine;

public class KillEnemiesDailyTask : DailyTask {

  public KillEnemiesDailyTask(int id, TaskReward reward, int enemiesToKill = 1) : base(id, reward) {
    StepsToComplete = enemiesToKill;
    Description = String.Format(Localization.Get("dailyTaskKills"), enemiesToKill);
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
    Evt<WeaponItem, bool>.Register("EnemyKilled", OnEnemyKilled);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt<WeaponItem, bool>.Unregister("EnemyKilled", OnEnemyKilled);
  }
  
  void OnEnemyKilled(WeaponItem weapon, bool headshot) {
    // The headshot flag is ignored, so headshot kills count here like any other kill.
    CurrentStep++;
  }
}
