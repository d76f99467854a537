/*
 * Branching command that chooses the enemy's next path by health: it finishes at once and hands
 * the enemy to one of two custom commands.
 */
using UnityEngine;

public class EnemyCommandCheckHealth : EnemyCommand
{
  public EnemyCommandCustom commandWhenTrue;
  public EnemyCommandCustom commandWhenFalse;
  [Range(0.0f, 1f)]
  public float amount = 1f;
  private Enemy enemy;

  public override bool cloneable => true;

  public static string CommandName()
  {
    return "EnemyCommandCheckHealth";
  }

  public override void FixedUpdate()
  {
  }

  public override void StartCommand(Enemy enemy)
  {
    base.StartCommand(enemy);
    this.enemy = enemy;
    enemy.currentCommand.isDone = true;
    // With amount 0.5, an enemy at 70% health takes commandWhenTrue, and one at exactly 50% takes
    // commandWhenFalse, because the test is strictly greater.
    if ((double) enemy.GetHpPercentage() > (double) this.amount)
    {
      Debug.Log((object) "====> BiggerHP");
      enemy.ResetPath(this.commandWhenTrue);
    }
    else
    {
      Debug.Log((object) "====> LowerHP");
      enemy.ResetPath(this.commandWhenFalse);
    }
  }

  /// <summary>
  /// The branch commands are copied by reference, not cloned.
  /// </summary>
  protected override EnemyCommand InitClone(EnemyCommand other)
  {
    (other as EnemyCommandCheckHealth).amount = this.amount;
    (other as EnemyCommandCheckHealth).commandWhenFalse = this.commandWhenFalse;
    (other as EnemyCommandCheckHealth).commandWhenTrue = this.commandWhenTrue;
    return other;
  }
}
