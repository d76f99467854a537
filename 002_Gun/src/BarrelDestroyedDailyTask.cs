/*
 * Counts exploded barrels toward a daily goal. Each parameterless BarrelExploded event received
 * while registered adds one to CurrentStep. A goal above one uses the formatted plural
 * description, and a goal of one or less uses the single-barrel text.
 */
using UnityEngine;

public sealed class BarrelDestroyedDailyTask : DailyTask {

  public BarrelDestroyedDailyTask (int id, TaskReward reward, int barrelsToDestroy = 1) : base(id, reward) {
    StepsToComplete = barrelsToDestroy;

    if(barrelsToDestroy > 1) {
      Description = string.Format(Localization.Get("dailyTaskDestroyBarrel"), barrelsToDestroy);
    } else {
      Description = Localization.Get("dailyTaskDestroyBarrelSingle");
    }
  }

  public override string CurrentStepPrefsKey {
    get {
      // Because StepsToComplete is part of the key, a goal of 3 and a goal of 5 for the same Id
      // keep separate saved progress.
      return "NoSyncDailyTask_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override string IsClaimedPrefsKey {
    get {
      return "NoSyncDailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete;
    }
  }

  public override void RegisterIncrementEvents() {
    Evt.Register("BarrelExploded", OnBarrelDestroyed);
  }

  public override void UnregisterIncrementEvents() {
    Evt.Unregister("BarrelExploded", OnBarrelDestroyed);
  }
  
  void OnBarrelDestroyed() {
    CurrentStep++;
  }
}
