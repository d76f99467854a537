/*
 * Task reward that adds grenades to UserPreferences on Claim. Its label is 'x' followed by the
 * amount, and it sends no analytics event.
 */
using UnityEngine;

public class GrenadeDailyTaskReward : TaskReward
{
	const string atlasIconName = "granade_small";
	int grenadesAmount;
	public GrenadeDailyTaskReward(int grenadesAmount) : base(atlasIconName, "x" + grenadesAmount.ToString())
	{
		this.grenadesAmount = grenadesAmount;
	}

	public override void Claim(string reason)
	{
		UserPreferences.Grenades += grenadesAmount;
	}
}
