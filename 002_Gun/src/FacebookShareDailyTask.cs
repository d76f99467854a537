/*
 * Daily task for sharing on Facebook. The base constructor receives Share as the go-button action.
 * Each GameAnalytics.FacebookShare event adds one step, whatever action name or eagle count it
 * carries.
 */
using System;
using Galnovia;
using UnityEngine;

public class FacebookShareDailyTask : DailyTask {

  static UIButtonDelegate.UIDelegate OnGoButtonClicked;
  static Action OnHaveInternetConnection;
  static PopupLoader.PopupDelegate<ConfirmMonit> onHasNoInternetConnection;

  public FacebookShareDailyTask(int id, TaskReward reward, int sharesToDo = 1) : base(id, reward, Share) {
    StepsToComplete = sharesToDo;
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
    Evt<string, int>.Register("GameAnalytics.FacebookShare", OnShared);
  }
  
  public override void UnregisterIncrementEvents() {
    Evt<string, int>.Unregister("GameAnalytics.FacebookShare", OnShared);
  }
  
  void OnShared(string actionName, int eagles) {
    CurrentStep++;
  }

  /// <summary>
  /// Shares only while DailyChallengeController reports sync. Otherwise it requests a no-internet
  /// confirm popup from PopupLoader and shares nothing.
  /// </summary>
  static void Share() {
    if(DailyChallengeController.isSync) {

      // The callback checks isSync again when it runs. It stores server time if still synced and
      // local time if not.
      FacebookManager.Instance.Share(() => PersistentData.SetLong("facebookShareLastTime", DailyChallengeController.isSync ? DailyChallengeController.serverTime : DailyChallengeController.localTime));

    } else {
      PopupLoader.PopupDelegate<ConfirmMonit> onGoButtonClicked = confirmMonit => {
          confirmMonit.Show(Localization.Get("popupNoInternetHeader"), Localization.Get("popupNoInternetDsc"), false);
      };
      PopupLoader.Instance.GetPopup(onGoButtonClicked);
    }
  }
}
