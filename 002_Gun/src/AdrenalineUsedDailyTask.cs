/*
 * Counts adrenaline uses toward a daily goal. While registered, each consumeItem event whose item
 * key is exactly "adrenaline" adds one to CurrentStep, and other consumed items are ignored. The
 * goal count chooses between plural and single-use description text.
 */
using UnityEngine;

public sealed class AdrenalineUsedDailyTask : DailyTask {

  public AdrenalineUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1) : base (id, reward) {
    StepsToComplete = itemsToUse;

    if(itemsToUse > 1) {
      Description = string.Format(Localization.Get("dailyTaskUseAdrenaline"), itemsToUse);
    } else {
      Description = Localization.Get("dailyTaskUseAdrenalineSingle");
    }
  }

  public override string CurrentStepPrefsKey {
    get {
      // The key joins the type name, Id and StepsToComplete, so Id 3 with 5 steps reads
      // NoSyncDailyTask_AdrenalineUsedDailyTask35.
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
    if(item.itemKey == "adrenaline") {
      CurrentStep++;
    }
  }
}
