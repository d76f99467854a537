/// <summary>
/// Daily task that counts PvP enemy kills. Each PvpEnemyKilled event received between
/// RegisterIncrementEvents and UnregisterIncrementEvents adds one step. A target above one gets the
/// formatted description, and otherwise the singular text is used. Stored progress and claim keys
/// combine the type name, id and kill target. The go-button delegate is passed to the base.
/// </summary>
public class PvpKillsDailyTask : DailyTask
{
	public PvpKillsDailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked, int killsRequired = 1) : base(id, reward, onGoButtonClicked)
	{
		base.StepsToComplete = killsRequired;
		if (killsRequired > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskKillEnemyPvp"), killsRequired);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskKillEnemyPvpSingle");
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
		Evt.Register("PvpEnemyKilled", OnPvpEnemyKilled);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("PvpEnemyKilled", OnPvpEnemyKilled);
	}

	private void OnPvpEnemyKilled()
	{
		base.CurrentStep++;
	}
}
