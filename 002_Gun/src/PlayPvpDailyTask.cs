/// <summary>
/// Daily task that needs a number of PvP matches. Each PvpPlayed event received while registered
/// adds one step. A target above one gets a formatted description, and otherwise the singular text
/// is used. Progress and claim keys combine type name, id and target. The go-button delegate is
/// passed to the base.
/// </summary>
public class PlayPvpDailyTask : DailyTask
{
	public PlayPvpDailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked, int playsRequired = 1) : base(id, reward, onGoButtonClicked)
	{
		base.StepsToComplete = playsRequired;
		if (playsRequired > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskPlayPvp"), playsRequired);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskPlayPvpSingle");
		}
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
		Evt.Register("PvpPlayed", OnPvpPlayed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("PvpPlayed", OnPvpPlayed);
	}

	private void OnPvpPlayed()
	{
		base.CurrentStep++;
	}
}
