/*
 * Moves an enemy between waypoints through the walk command's machinery at a fixed slide speed and
 * with the slideOver moving state, both set before the base StartCommand runs. TranslateEnemyTo
 * offers a straight-line move that sets isDone when it ends, and EstimateDuration uses the
 * straight distance between the next two points over the same speed.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandSlideOver : EnemyCommandWalk
{
   	public static readonly float   slideVelocity                           = 4.0f;

	public static string CommandName()
	{
		return "SlideOver";
	}

	public override void StartCommand(Enemy enemy)
    {
		targetOriginalVelocity =
		targetVelocity = slideVelocity;
		targetMovingState = "slideOver";

        base.StartCommand(enemy);
    }

	protected void TranslateEnemyTo(Vector3 point)
	{
		Vector3 diff = point-target.transform.position;
		// Duration is distance over velocity: a 6 m gap at 4 m/s gives a 1.5 s move.
		MoveBy move = new MoveBy(diff, diff.magnitude / targetVelocity, null, null, null);
		Call doneCommand = new Call( delegate() 
			{
				isDone = true;
			});

		Sequence s = new Sequence(move,doneCommand);
		s.Start(target.gameObject);
	}

	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		//Don't do pathfind, assume linear translation over target velocity..
		WayPoint p0 = enemy.GetCurrentPoint(pointOffset);
		WayPoint p1 = enemy.GetCurrentPoint(1+pointOffset);
		// If either waypoint is missing, the previous estimatedDuration is returned unchanged.
		if (p0 != null && p1 != null)
		{
			Vector3 diff = p1.Position-p0.Position;
			estimatedDuration = diff.magnitude / slideVelocity;
		}

		return estimatedDuration;
	}
}
