/*
 * Moves the enemy's target transform toward the enemy's next waypoint on each physics step, at
 * targetVelocity, while the "walk" moving state plays at a speed scaled by the velocity ratio. It
 * finishes on arrival, or at once when there is no next waypoint. EstimateDuration predicts the
 * time for one path segment as its length divided by the enemy's walk velocity.
 */
using System;
using UnityEngine;

[System.Serializable]
public class EnemyCommandWalk : EnemyCommand
{
	protected AnimationStateController animController;
	protected float targetVelocity;
	protected float targetOriginalVelocity;
	protected string targetMovingState;
	private Enemy enemy;

	public static string CommandName()
	{
		return "Walk";
	}

	public override void Destroy()
	{
		this.animController = null;
		base.Destroy();
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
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

		// The velocities are read from target only while targetOriginalVelocity is still near
		// zero, so a repeated start keeps the first values.
		if (targetOriginalVelocity <= 0.001f)
		{
			targetOriginalVelocity = this.target.velocityWalk;
			targetVelocity = this.target.VelocityWalk;
			targetMovingState = "walk";
		}
		
		WayPoint nextPoint = enemy.GetNextPoint();

		if (nextPoint != null)
		{
			animController.stateMoving = targetMovingState;
			// Animation speed is VelocityWalk divided by velocityWalk. For example, 3 over 2 plays
			// at 1.5.
			animController.SetCurrentSpeed(this.targetVelocity / (targetOriginalVelocity));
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
			this.target.transform.position = Vector3.MoveTowards(this.target.transform.position, enemy.GetNextPoint().Position, this.targetVelocity * Time.deltaTime);
			// Squared distance 0.01 means arrival within 0.1 units.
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
			// pointOffset shifts which segment is measured. If either waypoint is missing, the
			// previous estimatedDuration is returned unchanged.
			estimatedDuration = (nextPoint.Position - currentPoint.Position).magnitude / enemy.VelocityWalk;
		}

		return estimatedDuration;
	}

	protected virtual void SetIsDone()
	{
	    // Sets the animator back to idle only when one was found.
	    this.isDone = true;
	    if (this.animController)
	        this.animController.stateMoving = "idle";
	}
}
