/*
 * Unlocks the configured achievement through AchievementManager when the command starts and
 * finishes at once; the key is copied to clones.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandUnlockAchievement : EnemyCommand
{
    /// <summary>
    /// Enum key chosen per command and handed to AchievementManager.UnlockAchievement together with
    /// false.
    /// </summary>
    public AchievementManager.AchievementKeys achievement;

    public EnemyCommandUnlockAchievement()
    {

    } 

    public static string CommandName()
    {
        return "Unlock Achievement";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandUnlockAchievement).clone = true;
        (other as EnemyCommandUnlockAchievement).achievement = achievement;

        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        AchievementManager.UnlockAchievement(achievement, false);

        isDone = true;
        
    }

    public override void FixedUpdate()
    {

    }
}
