/*
 * Toggles the enemy's action animation state between lans and a single space, with bosses playing
 * their intro sound first, and completes at once.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleLans : EnemyCommand
{
	public EnemyCommandToggleLans(){}

	public static string CommandName()
	{
		return "ToggleLans"; 
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		return other;
	}

	public override void StartCommand(Enemy enemy)
    {
		base.StartCommand(enemy);
		if(enemy.boss)
		{
			enemy.BossIntroSound();
		}
		AnimationStateController anim = enemy.GetComponent<AnimationStateController>();
		// Any state other than lans, including the cleared single space, switches to lans;
		// stateAction must be non-null for Equals.
		if (anim.stateAction.Equals("lans"))
        {
			anim.stateAction = " ";
		} 
        else
        {
			anim.stateAction = "lans";
		}
		isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
