/*
 * An enemy command that finishes when the enemy's current health, divided by its Hp, falls below
 * `amount`. The check runs on every physics step.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandWaitForHealthToDropBelow : EnemyCommand
{
	public float amount = 1f;
	
	private Enemy enemy;

	public override bool cloneable
	{
		get
		{
			return true;
		}
	}

	public static string CommandName()
	{
		return "WaitForHealthToDropBelow";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForHealthToDropBelow).clone = true;
		(other as EnemyCommandWaitForHealthToDropBelow).amount = amount;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// The enemy is kept so that FixedUpdate can read its health on each step.
		this.enemy = enemy;
		
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		// The estimate is fixed at 10, whatever the enemy or the path.
		estimatedDuration = 10f;

		return estimatedDuration;
	}

	public override void FixedUpdate()
	{
			if(enemy.currentHp / enemy.Hp < amount)
			{
				isDone = true;
			}
		return;		
	}
}
