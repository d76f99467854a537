/*
 * Plays a taunt animation of a chosen variant through EnemyHitting, then finishes after a fixed
 * one-second delay and clears the action animation state.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandTaunt : EnemyCommand
{
    /// <summary>
    /// Written to EnemyHitting.CurrentAttackVariant before the taunt animation is played, and
    /// copied onto clones.
    /// </summary>
    public int variant              = 1;

	const float duration            = 1f;
	Enemy enemy                     = null;

	#region implemented abstract members of EnemyCommand
	public static string CommandName()
    {
        return "Taunt"; 
    }

	public override bool cloneable
	{
		get
		{
			return true;
		}
	}

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
		(other as EnemyCommandTaunt).clone = true;
        (other as EnemyCommandTaunt).variant = this.variant;
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        EnemyHitting enemyHitting = enemy.GetComponent<EnemyHitting>();
		this.enemy = enemy;

        // Without EnemyHitting no animation is started, but the timed completion below still runs.
        if (enemyHitting != null)
        {
            enemyHitting.CurrentAttackVariant = variant;
			enemyHitting.PlayTauntAnimation(false);
        }
		
		// The sequence is started with no GameObject; after 1 s the delegate sets isDone and sets
		// stateAction to a single space on the enemy passed in.
		new Sequence(
			new DelayTime(duration),
			new Call( delegate()
				{
                    isDone = true;
                    enemy.anim.stateAction = " "; // Stop animation
				})
			).Start(null);
    }

	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		estimatedDuration = variant;
		return variant;
	}

    public override void FixedUpdate()
    {
    }

    #endregion

}
