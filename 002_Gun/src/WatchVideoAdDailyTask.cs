/// <summary>
/// Daily task that counts rewarded video ads watched. Each AdvertPopup.videoAdWatched event adds
/// one step. Its go action, WatchVideo, loads the advert popup and shows a rewarded ad whose
/// completion callback adds one hard currency and dispatches a GameAnalytics bonus event. Task
/// progress still comes only from the watched-video event. Keys combine type name, id and target.
/// </summary>
public class WatchVideoAdDailyTask : DailyTask
{
	public WatchVideoAdDailyTask(int id, TaskReward reward, int videosToWatch = 1) : base(id, reward, WatchVideo)
	{
		base.StepsToComplete = videosToWatch;
	}

	public override string CurrentStepPrefsKey
	{
		get
		{
			return "NoSyncDailyTask_" + GetType().Name + base.Id + base.StepsToComplete;
		}
	}

	public override string IsClaimedPrefsKey
	{
		get
		{
			return "NoSyncDailyTask_IsClaimed_" + GetType().Name + base.Id + base.StepsToComplete;
		}
	}

	public override void RegisterIncrementEvents()
	{
		Evt.Register("AdvertPopup.videoAdWatched", OnVideoAdWatched);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("AdvertPopup.videoAdWatched", OnVideoAdWatched);
	}

	private void OnVideoAdWatched()
	{
		base.CurrentStep++;
	}

	private static void WatchVideo()
	{
		PopupLoader.Instance.GetPopup<AdvertPopup>((AdvertPopup advert) =>
		{
			advert.Show(Adverts.Type.rewarded, "YOUR_REWARDED_AD_UNIT_ID", () =>
			{
				UserPreferences.HardCurrency++;
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "eaglesForVideoBonus", 0, 1);
			}, null, null, true);
		}, null);
	}
}
