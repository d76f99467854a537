/*
 * Daily task for finishing missions with gyroscope controls, plus a once-per-day check of whether
 * the task may be offered. A completed mission of any type adds a step, but only if the controls
 * setting is GYRO when the completion event arrives.
 */
using System;
using Galnovia;
using UnityEngine;

public class CompleteMissionUsingGyroscopeDailyTask : DailyTask {

  const string dateFormat = "dd-MM-yyy";
  
  ChallengeMission.Type missionType;

  /// <summary>
  /// The first call each day decides the answer and stores it under one of two date keys. Later
  /// calls that day return the stored answer, so changing controls mid-day does not change it.
  /// Example: a device with a gyroscope on non-gyro controls gets true and stores today's date in
  /// AddedToList; switching to gyro afterwards still reads true that day.
  /// </summary>
  public static bool CanBeRandomedToday {
    get {
      string addedToListDate = PersistentData.GetString("GyroscopeDailyTask.AddedToList", string.Empty);

      if(addedToListDate == DateTime.Now.ToString(dateFormat)) {
        return true;
      }

      string notAddedToListDate = PersistentData.GetString("GyroscopeDailyTask.NotAddedToList", string.Empty);

      if(notAddedToListDate == DateTime.Now.ToString(dateFormat)) {
        return false;
      } else {
        bool result = SystemInfo.supportsGyroscope && UserPreferences.currentControlsType != ControlsType.GYRO;

        // Writing today's date to one key and clearing the other keeps both keys from matching the
        // same day.
        PersistentData.SetString("GyroscopeDailyTask.AddedToList", result ? DateTime.Now.ToString(dateFormat) : string.Empty);
        PersistentData.SetString("GyroscopeDailyTask.NotAddedToList", result ? string.Empty : DateTime.Now.ToString(dateFormat));

        return result;
      }
    }
  }

  public CompleteMissionUsingGyroscopeDailyTask(int id, TaskReward reward, int missionsToComplete = 1) : base(id, reward) {
    StepsToComplete = missionsToComplete;

    if(missionsToComplete > 1) {
      Description = string.Format(Localization.Get("dailyTaskGyro"), missionsToComplete);
    } else {
      Description = Localization.Get("dailyTaskGyroSingle");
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
    Evt<ChallengeMission, float, float, float, float>.Register("GameAnalytics.MissionCompleted", OnMissionCompleted);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt<ChallengeMission, float, float, float, float>.Unregister("GameAnalytics.MissionCompleted", OnMissionCompleted);
  }
  
  void OnMissionCompleted(ChallengeMission mission, float rewardForMission, float fps, float frameTimeMin, float frameTimeMax) {
    if(UserPreferences.currentControlsType == ControlsType.GYRO) {
      CurrentStep++;
    }
  }
}
