/*
 * Walks the enemy's target transform toward its next waypoint while playing a custom action state,
 * chosen by customWalkActionStateName, through the "specialAction" moving state. It finishes
 * within 0.1 units of the waypoint, or at once if there is none. Movement uses walkVelocity, but
 * the animation playback speed uses the ratio of the target's VelocityWalk to velocityWalk. The
 * duration estimate uses the enemy's VelocityWalk.
 */
using System;
using UnityEngine;

[System.Serializable]
public class EnemyCommandWalkWithCustomAnimation : EnemyCommand
{
	private Enemy enemy;
    /// <summary>
    /// Copied to clones along with walkVelocity in InitClone.
    /// </summary>
    public string customWalkActionStateName;
    public float walkVelocity = 1f;
    protected AnimationStateController animController;
    protected float targetVelocity;
    protected float targetOriginalVelocity;


	public static string CommandName()
	{
		return "WalkWithCustomAnimation";
	}

	public override void Destroy()
	{
		this.animController = null;
		base.Destroy();
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWalkWithCustomAnimation).clone = true;
		(other as EnemyCommandWalkWithCustomAnimation).customWalkActionStateName = this.customWalkActionStateName;
		(other as EnemyCommandWalkWithCustomAnimation).walkVelocity = this.walkVelocity;
	    return other;
	}

	public override void StartCommand(Enemy enemy)
	{
	    StartCommand(enemy, null);
	}

	public void StartCommand(Enemy enemy, UnityHelpers.Action action)
	{
		base.StartCommand(enemy);
		this.enemy = enemy;
		this.animController = enemy.gameObject.GetComponent<AnimationStateController>();

		if (animController == null)
			animController = enemy.gameObject.GetComponentInChildren<AnimationStateController>();

		// The velocities are read from target on the first start only, while
		// targetOriginalVelocity is still about zero.
		if (targetOriginalVelocity <= 0.001f)
		{
			targetOriginalVelocity = this.target.velocityWalk;
			targetVelocity = this.target.VelocityWalk;
		}
		
		WayPoint nextPoint = enemy.GetNextPoint();

		if (nextPoint != null)
		{
			// The "specialAction" moving state plays the action state named in the next line.
			this.animController.stateMoving = "specialAction";
			this.animController.stateAction = this.customWalkActionStateName;
			// Playback speed follows the velocity ratio, not walkVelocity. For example, 4 over 2
			// plays at double speed.
			this.animController.SetCurrentSpeed(this.targetVelocity / (targetOriginalVelocity));
		}
		else
		{
			SetIsDone();
		}
	}

	public override void FixedUpdate()
	{
		if (enemy.GetNextPoint() != null)
		{
			// The target advances walkVelocity units per second, so walkVelocity 2 covers a 6-unit
			// segment in 3 seconds.
			this.target.transform.position = Vector3.MoveTowards(this.target.transform.position, enemy.GetNextPoint().Position, this.walkVelocity * Time.deltaTime);
			if ((this.target.transform.position - enemy.GetNextPoint().Position).sqrMagnitude < 0.01f)
			{
				this.SetIsDone();
			}
		}
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		WayPoint currentPoint = enemy.GetCurrentPoint( pointOffset );
		WayPoint nextPoint = enemy.GetCurrentPoint( 1 + pointOffset );

		if (currentPoint != null && nextPoint != null)
		{
			// The estimate divides by the enemy's VelocityWalk, not by walkVelocity.
			estimatedDuration = (nextPoint.Position - currentPoint.Position).magnitude / enemy.VelocityWalk;
		}

		return estimatedDuration;
	}

	protected virtual void SetIsDone()
	{
	    // On finishing, the animator goes back to idle and the action state is set to a single
	    // space.
	    this.isDone = true;
	    if (this.animController)
	    {
	        this.animController.stateMoving = "idle";
            this.animController.stateAction = " ";
	    }
	}
}
