/*
 * Task reward that pays hard currency. Its label is the amount, and Claim reports a hard-currency
 * pack to analytics before adding the amount to UserPreferences.HardCurrency.
 */
using UnityEngine;

public class EaglesDailyTaskReward : TaskReward
{
	const string atlasIconName = "currency/HardCurrencyIconSmall";
	int eaglesAmount;
	public EaglesDailyTaskReward(int eaglesAmount) : base(atlasIconName, eaglesAmount.ToString())
    {
        this.eaglesAmount = eaglesAmount;
    }

    public int EaglesAmount
    {
        get
        {
            return eaglesAmount;
        }
    }

    public override void Claim(string reason)
    {
        var reward = new VirtualGoodsPack();
        reward.HardCurrency = eaglesAmount;
        Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.DailyTaskRewardClaimed", reason, reward);
		UserPreferences.HardCurrency += eaglesAmount;
    }
}
