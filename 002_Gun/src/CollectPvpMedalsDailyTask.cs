/*
 * Tracks PvP medals claimed toward a goal that defaults to ten. Each MedalsClaimed event adds its
 * whole medal count rather than one step. The go-button delegate passed in is handed on to the
 * base constructor.
 */
using System;
using UnityEngine;

public class CollectPvpMedalsDailyTask : DailyTask {

  public CollectPvpMedalsDailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked, int medalsRequred = 10)
      : base(id, reward, onGoButtonClicked) {
    StepsToComplete = medalsRequred;
    Description = String.Format(Localization.Get("collectPvpMedals"), medalsRequred);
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
    Evt<int>.Register("MedalsClaimed", OnMedalsClaimed);
  }

  public override void UnregisterIncrementEvents() {
    Evt<int>.Unregister("MedalsClaimed", OnMedalsClaimed);
  }

  void OnMedalsClaimed(int medals) {
    // Example: with a goal of 10, claims of 4 and then 7 bring CurrentStep to 11.
    CurrentStep += medals;
  }
}
