/*
 * Toggles scope flashing through the SniperScopeFlashingController on the enemy or its children,
 * completing immediately with zero estimated duration.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleSniperScopeFlashing : EnemyCommand
{
	public override bool cloneable
	{
		get { return true; }
	}

	public static string CommandName()
	{
		return "ToggleSniperScopeFlashing";
	}
	
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleSniperScopeFlashing).clone = true;
		
		return other;
	}
	
	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);
		// Marked done before the lookup; a SniperScopeFlashingController must exist under the
		// enemy, since ToggleFlashing is called on the result directly.
		isDone = true;
		
		//Searches in all the childs, might be better to create an special sight gameobject
		SniperScopeFlashingController sniperScopeFlashing = enemy.GetComponentInChildren<SniperScopeFlashingController>();
		sniperScopeFlashing.ToggleFlashing();
	}
	
	public override float EstimateDuration(Enemy enemy,int pointOffset, float accumulatedDuration)
	{
		return 0;
	}

	public override void FixedUpdate()
	{}
}
