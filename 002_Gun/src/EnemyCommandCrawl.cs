/*
 * Walk variant that moves at crawlVelocity in the lying posture and estimates its time from
 * waypoint distance.
 */
using System;

[Serializable]
public class EnemyCommandCrawl : EnemyCommandWalk
{
  public float crawlVelocity = 0.4f;

  public static string CommandName()
  {
    return "Crawl";
  }

  public override void StartCommand(Enemy enemy)
  {
    // The velocities are set before base.StartCommand so the walk setup uses crawl speed; the
    // posture is set afterwards.
    this.targetOriginalVelocity = this.crawlVelocity;
    this.targetVelocity = this.crawlVelocity;
    this.targetMovingState = "run";
    base.StartCommand(enemy);
    this.animController.statePosture = "lie";
  }

  public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
  {
    WayPoint currentPoint1 = enemy.GetCurrentPoint(pointOffset);
    WayPoint currentPoint2 = enemy.GetCurrentPoint(1 + pointOffset);
    // Two points 2 units apart at 0.4 give 5 seconds; if either point is missing, the previous
    // estimate is returned.
    if ((UnityEngine.Object) currentPoint1 != (UnityEngine.Object) null && (UnityEngine.Object) currentPoint2 != (UnityEngine.Object) null)
      this.estimatedDuration = (currentPoint2.Position - currentPoint1.Position).magnitude / this.crawlVelocity;
    return this.estimatedDuration;
  }
}
