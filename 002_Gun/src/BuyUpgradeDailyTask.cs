/*
 * Counts bought upgrades toward a daily goal. Every UserUpgradeItem event adds one step whatever
 * item, upgrade or level it carries, so upgrading the same weapon twice counts twice. The goal
 * count chooses between plural and single description text.
 */
using UnityEngine;

public sealed class BuyUpgradeDailyTask : DailyTask {

  public BuyUpgradeDailyTask(int id, TaskReward reward, int upgradesToBuy = 1) : base(id, reward) {
    StepsToComplete = upgradesToBuy;

    if(upgradesToBuy > 1) {
      Description = string.Format(Localization.Get("dailyTaskBuyUpgrade"), upgradesToBuy);
    } else {
      Description = Localization.Get("dailyTaskBuySingleUpgrade");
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
    Evt<GearItem, string, GearItemUpgrade, int>.Register("UserUpgradeItem", OnWeaponUpgraded);
  }

  public override void UnregisterIncrementEvents() {
    Evt<GearItem, string, GearItemUpgrade, int>.Unregister("UserUpgradeItem", OnWeaponUpgraded);
  }
  
  /// <summary>
  /// The four arguments only match the Evt signature; none of them affects the count.
  /// </summary>
  void OnWeaponUpgraded(GearItem item, string name, GearItemUpgrade upgrade, int upgradeLevel) {
    CurrentStep++;
  }
}
