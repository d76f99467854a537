/*
 * Kills the first living enemy that the knife trigger touches after each enable, hitting it with
 * 10000 damage just above its position. It then dispatches a knife-kill event when that enemy is a
 * Terrorist.
 */
using UnityEngine;

public class KnifeCollider : MonoBehaviour
{
	private const float damage = 10000f;

	private bool enemyKilled;

	private void OnEnable()
	{
		// Re-arms the knife so each enable allows one kill.
		enemyKilled = false;
	}

	public void OnTriggerEnter(Collider collider)
	{
		if (enemyKilled)
		{
			return;
		}
		EnemyPointer component = collider.GetComponent<EnemyPointer>();
		if (component != null)
		{
			Enemy enemyPointer = component.enemyPointer;
			if (enemyPointer != null && enemyPointer.alive)
			{
				EnemyHitHelpers.HitEnemyLogic(enemyPointer, 10000f, enemyPointer.transform.position + Vector3.up);
				enemyKilled = true;
				if (enemyPointer.type == EnemyTypes.Terrorist)
				{
					Evt.Dispatch("KnifeCollider.knifeKill");
				}
			}
		}
	}
}
