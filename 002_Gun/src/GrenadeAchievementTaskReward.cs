/*
 * Reward that adds grenades to the player's stock, labelled with the count followed by " x"; its
 * Claim sends no analytics event.
 */
using UnityEngine;

public class GrenadeAchievementTaskReward : TaskReward 
{
    private const string atlasIconName = "granade";

    private int grenadesAmount;

    public GrenadeAchievementTaskReward(int grenadesAmount) : base(atlasIconName, grenadesAmount.ToString() + " x")
    {
        this.grenadesAmount = grenadesAmount;
    }

    public override void Claim(string reason)
    {
        UserPreferences.Grenades += grenadesAmount;
    }
}
