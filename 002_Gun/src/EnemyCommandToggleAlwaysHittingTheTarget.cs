/*
 * Flips the enemy's EnemyShooting.AlwaysHitTheTarget flag and completes immediately, reporting
 * zero estimated duration.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleAlwaysHittingTheTarget : EnemyCommand
{
	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ToggleAlwaysHittingTheTarget";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleAlwaysHittingTheTarget).clone = true;
		
		return other;
	}
	
	public override void StartCommand(Enemy enemy)
	{
		// Requires EnemyShooting on the enemy's GameObject; it is fetched before the base call and
		// used without a check.
		EnemyShooting eShooting = enemy.GetComponent<EnemyShooting>();

		base.StartCommand(enemy);
		
		// Toggles rather than sets, so running the command twice restores the earlier value.
		eShooting.AlwaysHitTheTarget = !eShooting.AlwaysHitTheTarget;
		isDone = true;
	}
	
	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		return 0;
	}

	public override void FixedUpdate()
	{}
}
