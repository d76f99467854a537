/*
 * Counts EnergyConsumed events toward a daily goal, one step per event however much energy the
 * event stood for. The description is always the formatted text with the goal count.
 */
using System;
using UnityEngine;

public class ConsumeEnergyDailyTask : DailyTask {

  public ConsumeEnergyDailyTask(int id, TaskReward reward, int energyToConsume = 1) : base(id, reward) {
    StepsToComplete = energyToConsume;
    Description = String.Format(Localization.Get("dailyTaskEnergy"), energyToConsume);
  }

  public override string CurrentStepPrefsKey {
    get {
      // Key example: Id 4 with a goal of 20 gives NoSyncDailyTask_ConsumeEnergyDailyTask420.
      return "NoSyncDailyTask_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override string IsClaimedPrefsKey {
    get {
      return "NoSyncDailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override void RegisterIncrementEvents() {
    Evt.Register("EnergyConsumed", OnEnergyConsumed);
  }

  public override void UnregisterIncrementEvents() {
    Evt.Unregister("EnergyConsumed", OnEnergyConsumed);
  }
  
  void OnEnergyConsumed() {
    CurrentStep++;
  }
}
