/*
 * In survival or weapon trial missions, spawns the coin emitter prefab at a stopwatch enemy's
 * position plus offset on each "EnemyGotHit" event. In any other mission, the object destroys
 * itself in Start.
 */
using UnityEngine;
using UnityHelpers;

public class SurvivalCoinEmitter : MonoBehaviour
{
	public GameObject coinEmitterPrefab;
	public Vector3 offset;
	
	void Start()
	{
		if(MonoSingleton<ChallengeBalance>.instance.currentMission != null &&
		   MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			Evt.Register("EnemyGotHit", (EvtDelegate<WeaponItem, Enemy, bool, bool>)OnEnemyKilled);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		// Repeats the Start condition so that only a handler that was actually registered gets
		// unregistered.
		if(MonoSingleton<ChallengeBalance>.instance.currentMission != null &&
		   MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			Evt.Unregister("EnemyGotHit", (EvtDelegate<WeaponItem, Enemy, bool, bool>)OnEnemyKilled);
		}
	}

	private void OnEnemyKilled(WeaponItem weapon, Enemy enemy, bool headshot, bool barrel)
	{
		// Only stopwatch enemies spawn coins, and each hit event on one spawns a new emitter.
		if (enemy.type == Enemy.Type.stopwatch)
		{
			Instantiate(coinEmitterPrefab, (enemy.transform.position + offset), Quaternion.identity);
		}
	}
}
