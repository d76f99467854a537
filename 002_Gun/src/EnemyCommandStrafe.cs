/*
 * Runs the walk command sideways between waypoints, using the enemy's strafe velocity and either
 * the strafe or run moving state. After the base StartCommand, animController's posture is chosen
 * from fromCrouch and toCrouch and its direction from leftSide. When the walk ends, SetIsDone
 * resets posture to stand or crouch and clears the direction.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandStrafe : EnemyCommandWalk
{
    public bool fromCrouch = false;
    public bool toCrouch   = false;
    public bool leftSide   = false;
    public bool strafeRun  = false;

	public static string CommandName()
	{
		return "Strafe";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		EnemyCommandStrafe sCommand = other as EnemyCommandStrafe;
		sCommand.fromCrouch = fromCrouch;
		sCommand.toCrouch = toCrouch;
		sCommand.leftSide = leftSide;
		sCommand.strafeRun = strafeRun;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		// targetOriginalVelocity takes the field velocityRunStrafe and targetVelocity the property
		// VelocityRunStrafe, which may differ.
		targetOriginalVelocity = enemy.velocityRunStrafe;
		targetVelocity = enemy.VelocityRunStrafe;
		// strafeRun picks the strafe moving state; otherwise the plain run state is used.
		targetMovingState = strafeRun ? "strafe" : "run";
		
		base.StartCommand(enemy);

		// Both crouched cases ending in crouch use crouch, crouched to standing uses standing, and
		// standing throughout uses stand.
		if (fromCrouch && toCrouch)
		{
			animController.statePosture = "crouch";
		}
		else if (!fromCrouch && toCrouch)
		{
			animController.statePosture = "crouch";
		}
		else if (fromCrouch && !toCrouch)
		{
			animController.statePosture = "standing";
		}
		else if (!fromCrouch && !toCrouch)
		{
			animController.statePosture = "stand";
		}

		// leftSide selects left, otherwise right.
		animController.stateDirection = (leftSide)?"left":"right";
	}

	/// <summary>
	/// Straight-line estimate: points 10 m apart at a strafe speed of 5 give 2 s; a missing point
	/// keeps the last estimate.
	/// </summary>
	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		//Don't do pathfind, assume linear translation over target velocity..
		WayPoint p0 = enemy.GetCurrentPoint(pointOffset);
		WayPoint p1 = enemy.GetCurrentPoint(1+pointOffset);
		if (p0 != null && p1 != null)
		{
			Vector3 diff = p1.Position-p0.Position;
			estimatedDuration = diff.magnitude / enemy.VelocityRunStrafe;
		}

		return estimatedDuration;
	}

	/// <summary>
	/// Resets posture to the end state from toCrouch and sets the direction to a single space, the
	/// value these commands use as a cleared state.
	/// </summary>
	protected override void SetIsDone()
	{
		base.SetIsDone();
		animController.statePosture = !toCrouch ? "stand" : "crouch";
		animController.stateDirection = " ";
	}
}
