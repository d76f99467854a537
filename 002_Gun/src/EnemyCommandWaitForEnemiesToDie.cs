using UnityEngine;

[System.Serializable]
public class EnemyCommandWaitForEnemiesToDie : EnemyCommand
{
	public int amount = 1;
	private Enemy enemy;
	private int enemiesLeft;

	public override bool cloneable
	{
		get
		{
			return true;
		}
	}

	public static string CommandName()
	{
		return "WaitEnemiesToDie";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForEnemiesToDie).clone = true;
		(other as EnemyCommandWaitForEnemiesToDie).amount = amount;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		this.enemy = enemy;

		enemiesLeft = amount;
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		// Uses the kill amount directly as seconds, so amount 3 estimates 3 seconds.
		estimatedDuration = amount;

		return amount;
	}

	public override void FixedUpdate()
	{
		// Compares against the global kill count, not kills since this command started, so it can
		// finish on its first tick.
		if(ScoreManager.Instance.KillCount >= amount)
		{
			isDone = true;
		}
		return;		
	}
}
