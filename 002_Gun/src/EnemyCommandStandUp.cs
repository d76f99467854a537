/*
 * Sets the enemy's moving animation state to standUp and completes in the same call; the posture
 * state is left untouched.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandStandUp : EnemyCommand
{
	public EnemyCommandStandUp(){}

	public static string CommandName()
	{
		return "StandUp";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
    {
		return other;
    }

    public override void StartCommand(Enemy enemy)
    {
		base.StartCommand(enemy);
        // Requires an AnimationStateController on the enemy's GameObject; isDone is set without
        // waiting for the animation to play.
        AnimationStateController anim = enemy.GetComponent<AnimationStateController>();
        anim.stateMoving = "standUp";
		isDone = true;
    }

	public override void FixedUpdate()
	{
	}

}
