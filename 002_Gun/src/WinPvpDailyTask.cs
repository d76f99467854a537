/// <summary>
/// Daily task that counts PvP wins. Each PvpWon event received while registered adds one step. A
/// target above one uses the formatted description, and otherwise the singular text is used.
/// Progress and claim keys combine the type name, id and win target. The go-button delegate is
/// passed to the base.
/// </summary>
public class WinPvpDailyTask : DailyTask
{
	public WinPvpDailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked, int winsRequired = 1) : base(id, reward, onGoButtonClicked)
	{
		base.StepsToComplete = winsRequired;
		if (winsRequired > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskWinPvp"), winsRequired);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskWinPvpSingle");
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
		Evt.Register("PvpWon", OnPvpWon);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("PvpWon", OnPvpWon);
	}

	private void OnPvpWon()
	{
		base.CurrentStep++;
	}
}
