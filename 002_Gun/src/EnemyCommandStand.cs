/*
 * Sets the enemy's animation posture to stand and completes immediately, with nothing copied to
 * clones and no per-step work.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandStand : EnemyCommand
{
	public EnemyCommandStand(){}

	public static string CommandName()
	{
		return "Stand";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
    {
		return other;
    }

    public override void StartCommand(Enemy enemy)
    {
		base.StartCommand(enemy);
        // Requires an AnimationStateController on the enemy's own GameObject; the result is used
        // without a check.
        AnimationStateController anim = enemy.GetComponent<AnimationStateController>();
		anim.statePosture = "stand";
		isDone = true;
    }

	public override void FixedUpdate()
	{
	}

}
