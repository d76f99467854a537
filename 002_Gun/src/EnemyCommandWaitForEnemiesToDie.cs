/*
 * An enemy command that finishes once the global kill count has risen by at least `amount` since
 * the command started. It saves the count in StartCommand and checks the difference on every
 * physics step.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandWaitForEnemiesToDie : EnemyCommand
{
	public int amount = 1;
	private Enemy enemy;
	private int enemiesLeft;
	private int startKillCount;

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
		// This baseline leaves out kills made before the start. For example, KillCount 12 at start
		// with amount 3 completes once KillCount reaches 15.
		startKillCount = ScoreManager.Instance.KillCount;
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		// The kill amount itself is reported as the duration estimate.
		estimatedDuration = amount;

		return amount;
	}

	public override void FixedUpdate()
	{
		// Compares the kills made since this command started against the amount.
		if(ScoreManager.Instance.KillCount - startKillCount >= amount)
		{
			isDone = true;
		}
		return;		
	}
}
