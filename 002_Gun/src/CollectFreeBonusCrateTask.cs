/*
 * One-step daily task finished by collecting the free bonus crate. The
 * BuyCrateButton.FREE_BONUS_COLLECTED event adds one to CurrentStep, and with StepsToComplete
 * fixed at 1 the first collection meets the goal.
 */
using UnityEngine;

public sealed class CollectFreeBonusCrateTask : DailyTask {

  public CollectFreeBonusCrateTask(int id, TaskReward reward) : base(id, reward) {
    StepsToComplete = 1;
    Description = Localization.Get("dailyTaskCollectFreeBonus");
  }

  public override string CurrentStepPrefsKey {
    get {
      // With the step count fixed at 1, this key is the type name followed by the Id and then 1.
      return "NoSyncDailyTask_" + GetType().Name + Id + StepsToComplete;
    }
  }
  
  public override string IsClaimedPrefsKey {
    get {
      return "NoSyncDailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override void RegisterIncrementEvents() {
    Evt.Register("BuyCrateButton.FREE_BONUS_COLLECTED", OnFreeBonusCrateCollected);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt.Unregister("BuyCrateButton.FREE_BONUS_COLLECTED", OnFreeBonusCrateCollected);
  }
  
  void OnFreeBonusCrateCollected() {
    CurrentStep++;
  }
}
