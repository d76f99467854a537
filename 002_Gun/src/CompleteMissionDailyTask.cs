/*
 * Counts finished challenge missions of one chosen type toward a daily goal. The type is fixed at
 * construction. It picks the localized description, becomes part of both prefs keys, and filters
 * GameAnalytics.MissionCompleted events: only a mission whose missionType equals the stored one
 * adds a step. GetMissionType exposes the type to other code.
 */
using UnityEngine;

public class CompleteMissionDailyTask : DailyTask {

  /// <summary>
  /// Set once in the constructor and read by the description choice, the prefs keys and the event
  /// filter.
  /// </summary>
  ChallengeMission.Type missionType;

  public CompleteMissionDailyTask(int id, TaskReward reward, ChallengeMission.Type missionType, int missionsToComplete = 1) : base(id, reward) {
    StepsToComplete  = missionsToComplete;
    this.missionType = missionType;

    // A goal above one uses formatted plural text with the count filled in. A goal of one or less
    // uses the fixed single-mission text for the type.
    if(missionsToComplete > 1) {
      if(missionType == ChallengeMission.Type.primary) {
        Description = string.Format(Localization.Get("dailytaskcompleteprimarymissions"), missionsToComplete);
      } else if(missionType == ChallengeMission.Type.survival) {
        Description = string.Format(Localization.Get("dailytaskcompletesurvivalmissions"), missionsToComplete);
      } else {
        Description = string.Format(Localization.Get("dailytaskcompletesnipermissions"), missionsToComplete);
      }
    } else {
      if(missionType == ChallengeMission.Type.primary) {
        Description = Localization.Get("dailytaskcompleteprimarymissionsSingle");
      } else if(missionType == ChallengeMission.Type.survival) {
        Description = Localization.Get("dailytaskcompletesurvivalmissionsSingle");
      } else if (missionType == ChallengeMission.Type.weaponTrial) {
        Description = Localization.Get("dailytaskcompletechallengemissionsSingle");
      } else if (missionType == ChallengeMission.Type.specOp) {
        Description = Localization.Get("dailytaskcompletespecopmissionsSingle");
      } else {
        Description = Localization.Get("dailytaskcompletesnipermissionsSingle");
      }
    }
  }

  public override string CurrentStepPrefsKey {
    get {
      // Appending the type keeps tasks of different mission types with the same Id and step count
      // from sharing saved progress. For example, Id 2 with 3 steps and type primary gives
      // NoSyncDailyTask_CompleteMissionDailyTask23primary.
      return "NoSyncDailyTask_" + GetType().Name + Id + StepsToComplete + missionType.ToString();
    }
  }
  
  public override string IsClaimedPrefsKey {
    get {
      return "NoSyncDailyTask_IsClaimed_" + GetType().Name + Id + StepsToComplete + missionType.ToString();
    }
  }

  public ChallengeMission.Type GetMissionType() {
    return missionType;
  }

  public override void RegisterIncrementEvents() {
    Evt<ChallengeMission, float, float, float, float>.Register("GameAnalytics.MissionCompleted", OnMissionCompleted);
  }

  public override void UnregisterIncrementEvents() {
    Evt<ChallengeMission, float, float, float, float>.Unregister("GameAnalytics.MissionCompleted", OnMissionCompleted);
  }
  
  void OnMissionCompleted(ChallengeMission mission, float rewardForMission, float fps, float frameTimeMin, float frameTimeMax) {
    // The reward, fps and frame-time arguments are ignored; only the mission type decides whether
    // a step is added.
    if(mission.missionType == missionType) {
      CurrentStep++;
    }
  }
}
