/*
 * Counts grenade uses toward a daily goal. It listens to the shared consumeItem event and adds one
 * step only when the consumed item's key is exactly "grenade". The goal count chooses between
 * plural and single description text.
 */
using UnityEngine;

public class GrenadeUsedDailyTask : DailyTask {

  public GrenadeUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1) : base(id, reward) {
    StepsToComplete = itemsToUse;

    if(itemsToUse > 1) {
      Description = string.Format(Localization.Get("dailyTaskUseGrenade"), itemsToUse);
    } else {
      Description = Localization.Get("dailyTaskUseGrenadeSingle");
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
    Evt<GearItem>.Register("consumeItem", OnItemConsumed);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt<GearItem>.Unregister("consumeItem", OnItemConsumed);
  }
  
  void OnItemConsumed(GearItem item) {
    // The comparison is exact and case-sensitive, so other consumables sent on the same event are
    // ignored.
    if(item.itemKey == "grenade") {
      CurrentStep++;
    }
  }
}
