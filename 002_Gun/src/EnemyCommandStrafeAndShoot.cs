/*
 * Strafes like its base while firing: StartCommand runs the strafe setup, flags the enemy as
 * strafing and starts its EnemyShooting. SetIsDone clears the flag and stops shooting before the
 * base end-of-walk posture and direction reset.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandStrafeAndShoot : EnemyCommandStrafe
{
	public static string CommandName()
	{
		return "StrafeAndShoot";
	}

	public override void StartCommand(Enemy enemy)
	{			
		base.StartCommand(enemy);
		target.isStrafeing = true;

		EnemyShooting shooting = target.GetComponent<EnemyShooting>();
		// Without a shooting component this is a plain strafe; the same check in SetIsDone keeps
		// start and stop paired.
		if (shooting != null) 
		{
			shooting.StartShooting();
		}
	}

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
	/// Shooting is stopped and the strafing flag cleared before base.SetIsDone resets posture and
	/// direction.
	/// </summary>
	protected override void SetIsDone()
	{
		target.isStrafeing = false;

		EnemyShooting shooting = target.GetComponent<EnemyShooting>();
		if (shooting != null) 
		{
			shooting.StopShooting();
		}
		base.SetIsDone();
	}
}
