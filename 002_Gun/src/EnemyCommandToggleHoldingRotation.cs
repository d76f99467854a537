/*
 * Adds or removes a HoldingRotationToCamera component on the enemy, so each run flips its
 * presence; forceRotate reaches the component only when it is added.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleHoldingRotation : EnemyCommand
{
	public bool forceRotate = false;

	public EnemyCommandToggleHoldingRotation(){}

	public static string CommandName()
	{
		return "ToggleHoldingRotation"; 
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandToggleHoldingRotation).forceRotate = forceRotate;
		return other;
	}

	public override void StartCommand(Enemy enemy)
    {
		base.StartCommand(enemy);
		HoldingRotationToCamera hrot = enemy.GetComponent<HoldingRotationToCamera>();
		if(hrot == null)
		{
			// The component is looked up again after AddComponent to set forceRotate on the new
			// instance.
			enemy.gameObject.AddComponent<HoldingRotationToCamera>();
			enemy.GetComponent<HoldingRotationToCamera>().forceRotate = forceRotate;
		}
		else
		{
			// Unity defers Destroy to the end of the frame, so a lookup later in the same frame
			// still finds the component.
			GameObject.Destroy(enemy.GetComponent<HoldingRotationToCamera>());
		}
		isDone = true;
    }

    public override void FixedUpdate()
    {
    }
}
