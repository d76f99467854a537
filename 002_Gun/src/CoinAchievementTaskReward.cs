/*
 * Achievement reward that pays soft currency: the base gets the small soft currency icon and the
 * amount as its label, and Claim sends an analytics event before adding the coins.
 */
using UnityEngine;

public class CoinAchievementTaskReward : TaskReward 
{
    private const string atlasIconName = "currency/SoftCurrencyIconSmall";

    private int coinsAmount;

    public CoinAchievementTaskReward(int coinsAmount) : base(atlasIconName, coinsAmount.ToString())
    {
        this.coinsAmount = coinsAmount;
    }

    public int CoinsAmount { get { return coinsAmount; } }

    public override void Claim(string reason)
    {
        Evt<string, int, int>.Dispatch("GameAnalytics.AchievementRewardClaimed", reason, 0, coinsAmount);
        UserPreferences.SoftCurrency += coinsAmount;
    }
}
