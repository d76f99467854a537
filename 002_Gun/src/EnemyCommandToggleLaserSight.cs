/*
 * Flips the LineRenderer on the LaserSight found on the enemy or its children; cloneable, with
 * zero estimated duration.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleLaserSight : EnemyCommand
{
	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ToggleLaserSight";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleLaserSight).clone = true;
		
		return other;
	}
	
	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);
		// isDone is set before the search, so the command completes whether or not a sight is
		// found.
		isDone = true;
		
		//Searches in all the childs, might be better to create an special sight gameobject
		LaserSight laserSight = enemy.GetComponentInChildren<LaserSight>();
		// GetComponentInChildren also checks the enemy's own object and by default skips inactive
		// children; with no sight nothing changes.
		if(laserSight != null)
		{
			// The LineRenderer must sit on the same GameObject as the LaserSight.
			LineRenderer laser = laserSight.GetComponent<LineRenderer >();
			laser.enabled = !laser.enabled;
		}
	}
	
	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		return 0;
	}

	public override void FixedUpdate()
	{}
}
