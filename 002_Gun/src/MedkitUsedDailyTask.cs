/*
 * Daily task that counts medkit uses. Each consumeItem event whose item key is "medkit" advances
 * one step. Progress and claim state are stored under keys built from the type name, id and step
 * target, so the same id with a different target keeps separate progress.
 */
using UnityEngine;

public class MedkitUsedDailyTask : DailyTask
{
	public MedkitUsedDailyTask(int id, TaskReward reward, int itemsToUse = 1) : base(id, reward)
	{
		base.StepsToComplete = itemsToUse;
		// A target above one uses the formatted text, and one or less uses the singular string.
		if (itemsToUse > 1)
		{
			base.Description = string.Format(Localization.Get("dailyTaskUseMedkit"), itemsToUse);
		}
		else
		{
			base.Description = Localization.Get("dailyTaskUseMedkitSingle");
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
		Evt<GearItem>.Register("consumeItem", OnItemConsumed);
	}

	public override void UnregisterIncrementEvents()
	{
		Evt<GearItem>.Unregister("consumeItem", OnItemConsumed);
	}

	private void OnItemConsumed(GearItem item)
	{
		if (item.itemKey == "medkit")
		{
			base.CurrentStep++;
		}
	}
}
