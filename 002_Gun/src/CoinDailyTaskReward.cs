/*
 * Task reward that pays soft currency. Its label is the amount, and Claim reports a pack holding
 * that amount to analytics, then adds the amount to UserPreferences.SoftCurrency.
 */
using UnityEngine;

public class CoinDailyTaskReward : TaskReward
{
	const string atlasIconName = "currency/SoftCurrencyIconSmall";
	int coinsAmount;
	public CoinDailyTaskReward(int coinsAmount) : base(atlasIconName, coinsAmount.ToString())
    {
        this.coinsAmount = coinsAmount;
    }

    public int CoinsAmount
    {
        get
        {
            return coinsAmount;
        }
    }

    public override void Claim(string reason)
    {
        var reward = new VirtualGoodsPack();
        reward.SoftCurrency = coinsAmount;
        Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.DailyTaskRewardClaimed", reason, reward);
		UserPreferences.SoftCurrency += coinsAmount;
    }
}
