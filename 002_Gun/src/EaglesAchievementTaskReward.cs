/*
 * Achievement reward that pays hard currency: the base gets the small hard currency icon and the
 * amount as its label, and Claim reports the amount in the first analytics slot.
 */
using UnityEngine;

public class EaglesAchievementTaskReward : TaskReward
{
    private const string atlasIconName = "currency/HardCurrencyIconSmall";

    private int eaglesAmount;

    public EaglesAchievementTaskReward(int eaglesAmount) : base(atlasIconName, eaglesAmount.ToString())
    {
        this.eaglesAmount = eaglesAmount;
    }

    public int EaglesAmount { get { return eaglesAmount; } }

    public override void Claim(string reason)
    {
        Evt<string, int, int>.Dispatch("GameAnalytics.AchievementRewardClaimed", reason, eaglesAmount, 0);
        UserPreferences.HardCurrency += eaglesAmount;
    }
}
