using UnityEngine;

/// <summary>
/// Ends whatever the enemy was doing and plays its death; made fresh for every kill.
/// </summary>
[System.Serializable]
public class EnemyCommandDie : EnemyCommand
{
    public static string CommandName()
    {
        return "Die";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

        EnemyShooting shooting = enemy.GetComponent<EnemyShooting>();
        if (shooting != null)
        {
            shooting.StopShooting();
        }
        enemy.isStrafeing = false;

        AnimationStateController anim = enemy.anim;
        if (anim != null)
        {
            anim.stateAction = " ";
            anim.stateMoving = AnimState.Moving.die;
        }
        isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
