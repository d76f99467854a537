/*
 * Daily task that counts survival missions played. Each ChallengeStarted event is checked against
 * the current mission's type, and only SURVIVE missions add a step. The description is always the
 * formatted text, even for a target of one. Keys combine type name, id and target.
 */
using UnityHelpers;

public class SurvivalPlayedDailyTask : DailyTask
{
	public SurvivalPlayedDailyTask(int id, TaskReward reward, int missionsToPlay = 1) : base(id, reward)
	{
		base.StepsToComplete = missionsToPlay;
		base.Description = string.Format(Localization.Get("dailyTaskPlaySurvival"), missionsToPlay);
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
		Evt.Register("ChallengeStarted", OnMissionStarted);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt.Unregister("ChallengeStarted", OnMissionStarted);
	}

	private void OnMissionStarted()
	{
		// A step is counted when the mission starts, whether or not the player finishes it.
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeType.SURVIVE)
		{
			base.CurrentStep++;
		}
	}
}
