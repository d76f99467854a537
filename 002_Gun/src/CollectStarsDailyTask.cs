/*
 * Tracks stars gathered toward a daily goal. Each StarBonusManager.StarsCollected event adds its
 * reported amount, so one event can cover several steps. The description is always the formatted
 * text, even for a goal of one.
 */
using System;

public sealed class CollectStarsDailyTask : DailyTask {

  public CollectStarsDailyTask(int id, TaskReward reward, int starsToCollect = 1) : base(id, reward) {
    StepsToComplete = starsToCollect;
    Description = String.Format(Localization.Get("dailyTaskCollectStars"), starsToCollect);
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
    Evt<int>.Register("StarBonusManager.StarsCollected", OnStarsCollected);
  }

  public override void UnregisterIncrementEvents() {
    Evt<int>.Unregister("StarBonusManager.StarsCollected", OnStarsCollected);
  }
  
  void OnStarsCollected(int amount) {
    // Events of 2 and then 3 against a goal of 5 bring CurrentStep to 5.
    CurrentStep += amount;
  }
}
