/*
 * Stops an enemy's shooting but waits while it is reloading or throwing. StartCommand caches the
 * enemy and its EnemyShooting and tries once; FixedUpdate retries each step until the stop goes
 * through. Boss enemies play their taunt sound as they stop.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandStopShooting : EnemyCommand
{
	EnemyShooting shooting                          = null;
	Enemy enemy                                     = null;

	public EnemyCommandStopShooting(){}

	public static string CommandName()
	{
		return "StopShooting";
	}

	/// <summary>
	/// Only clones release their cached references and reach base.Destroy; on a non-clone the
	/// method returns at once.
	/// </summary>
	public override void Destroy()
	{
		if(!isClone)
			return;

		shooting = null;
		enemy = null;

		base.Destroy();
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
    {
		return other;
    }

    public override void StartCommand(Enemy e)
    {
		enemy = e;
        base.StartCommand(enemy);
		shooting = enemy.GetComponent<EnemyShooting>();
		TryStopShooting();
    }

    public override void FixedUpdate()
    {
		if (isDone)
			return;

		TryStopShooting();
	}
	
	private void TryStopShooting()
	{
		// Unity's bool conversion on the component is false for a missing or destroyed component;
		// then there is nothing to stop and the command ends.
		if (shooting && shooting.enabled)
		{
			// Keep waiting while reloading or throwing; FixedUpdate calls back here on the next
			// step.
			if (shooting.isReloading || shooting.isThrowing)
			{
			}
			else
			{
				if(enemy.boss)
				{
					enemy.BossTauntSound();
				}
				shooting.StopShooting();
				isDone = true;
			}
		}
		else
		{
			isDone = true;
		}
	}
}
