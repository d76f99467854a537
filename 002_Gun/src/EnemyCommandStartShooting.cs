/*
 * Starts the enemy's EnemyShooting component and completes at once.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandStartShooting : EnemyCommand
{
	public EnemyCommandStartShooting(){}

	public static string CommandName()
	{
		return "StartShooting";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
    {
		return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        EnemyShooting shooting = enemy.GetComponent<EnemyShooting>();
        // A missing or disabled shooting component is skipped; the command finishes either way, so
        // it never holds up the script.
        if (shooting != null && shooting.enabled)
        {
			shooting.StartShooting();
		}
		isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
