/*
 * Base for enemy behaviour commands stored as ScriptableObject assets. StartCommand binds the
 * command to an enemy, subclasses drive it in FixedUpdate, and shared assets are copied through
 * Clone and InitClone. Destroy removes only clones, so the shared asset survives.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EnemyCommand : ScriptableObject
{
  protected static List<string> commandNames = new List<string>();
  protected static List<float> estimatedTime = new List<float>();
  /// <summary>
  /// Seconds between consecutive StartCommand calls of non-custom commands, shared across all
  /// enemies.
  /// </summary>
  private static List<float> realTime = new List<float>();
  private static float lastStartTime = -1f;
  protected bool clone;
  protected float estimatedDuration;

  public virtual bool cloneable => false;

  public bool isClone
  {
    get => this.clone;
    set => this.clone = value;
  }

  public bool isDone { get; set; }

  public Enemy target { get; protected set; }

  public static string CommandName()
  {
    return "Base Command";
  }

  public virtual void StartCommand(Enemy enemy)
  {
    if ((Object) enemy == (Object) null)
      DDebug.LogError("ERROR: enemy is null", LogTags.defaultTag);
    this.target = enemy;
    this.isDone = false;
    if ((Object) (this as EnemyCommandCustom) != (Object) null)
      return;
    // The -1 sentinel marks the first start, which only records a time because there is no earlier
    // start to measure from.
    if ((double) EnemyCommand.lastStartTime == -1.0)
    {
      EnemyCommand.lastStartTime = Time.time;
    }
    else
    {
      EnemyCommand.realTime.Add(Time.time - EnemyCommand.lastStartTime);
      EnemyCommand.lastStartTime = Time.time;
    }
  }

  public abstract void FixedUpdate();

  public virtual bool Equals(EnemyCommand other)
  {
    if (other == (Object) null)
      return false;
    // Two commands are equal when they have the same runtime type and asset name, whatever their
    // other fields hold.
    if ((object) other.GetType() == (object) this.GetType())
      return other.name.Equals(this.name);
    return false;
  }

  protected abstract EnemyCommand InitClone(EnemyCommand other);

  public EnemyCommand Clone()
  {
    EnemyCommand cloneable = this.InitClone(ScriptableObject.CreateInstance(this.GetType()) as EnemyCommand);
    cloneable.name = this.name;
    cloneable.clone = true;
    return cloneable;
  }

  public virtual float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
  {
    return this.estimatedDuration;
  }

  public float EstimatedDuration()
  {
    return this.estimatedDuration;
  }

  public virtual void Destroy()
  {
    if (!this.isClone)
      return;
    this.target = (Enemy) null;
    Object.Destroy((Object) this);
  }
}
