/*
 * Registers on the player's shot event when started and marks itself done at once. The first
 * qualifying shot triggers a delayed swap of commands, in the enemy's list and in a copied
 * waypoint list, followed by a path reset with instantCommand. A shot qualifies in one of two
 * ways. With angle -1 it must land within maxDistance. Otherwise it must land inside a cone of
 * `angle` degrees around the enemy's forward direction and within maxDistance, or hit an object
 * whose EnemyPointer refers to this enemy. The listener is removed after triggering, when the
 * enemy is null or dead on a hitting shot, or on disable while still registered.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW : EnemyCommand
{
	public float delay = 1f;
	public float maxDistance = 10f;
	[Tooltip("If angle == -1 then only circular distance is taken")]
	public int angle = -1;
	public List<EnemyCommandCustom> toReplace;
	/// <summary>
	/// Matched to toReplace by index, so it must be at least as long as toReplace.
	/// </summary>
	public List<EnemyCommandCustom> replacement;
	public EnemyCommandCustom instantCommand;
	
	private Enemy enemy;
	private bool registered;

	public override bool cloneable
	{
		get
		{
			return true;
		}
	}

	public static string CommandName()
	{
		return "EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).clone = true;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).delay = delay;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).maxDistance = maxDistance;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).angle = angle;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).toReplace = toReplace;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).replacement = replacement;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommandsNEW).instantCommand = instantCommand;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		this.enemy = enemy;
		
		// OnDisable reads this flag to decide whether the listener is still attached.
		registered = true;
		EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Register("PlayerWeapon.ShotFired", OnPlayerShoot);

		// Completes immediately; the real work waits for a shot.
		isDone = true;
	}

	public override float EstimateDuration(Enemy enemy, int pointOffset, float accumulatedDuration)
	{
		estimatedDuration = delay;

		return delay;
	}

	public override void FixedUpdate()
	{

		return;		
	}

	void OnPlayerShoot(Ray ray, Vector3 destinationPoint, GameObject hitObject)
	{
		// A shot with no hit object changes nothing, not even the cleanup for a dead enemy.
		if (hitObject != null)
		{
			if (enemy != null && enemy.alive)
			{
				if (angle == -1)
				{
					if (Vector3.Distance(enemy.transform.position, destinationPoint) < maxDistance)
					{
						// Schedules Execute after `delay` and detaches, so only the first
						// qualifying shot counts.
						new Sequence(new DelayTime(delay), new Call(Execute)).Start(null);
						EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
						registered = false;
					}
				}
				else
				{
					// Vector3.Angle gives 0 to 180 degrees. For example, with angle 45 and
					// maxDistance 10, a point 6 units away and 30 degrees off forward passes, but
					// one 60 degrees off fails. An angle of 0 never passes this test, which leaves
					// only the EnemyPointer route.
					Vector3 vect = destinationPoint - enemy.transform.position;
					float ang = Vector3.Angle(vect, enemy.transform.forward);
					bool angleOk = (ang < angle);
					bool distOk = (Vector3.Distance(enemy.transform.position, destinationPoint) < maxDistance);
					bool enemyPointer = false;

					// A hit on an object whose EnemyPointer refers to this enemy qualifies
					// regardless of angle or distance.
					EnemyPointer ep = hitObject.GetComponent<EnemyPointer>();

					if(ep)
					{
						enemyPointer = ep.enemyPointer == enemy;
					}
					

					if (( angleOk && distOk ) || enemyPointer)
					{
						new Sequence(new DelayTime(delay), new Call(Execute)).Start(null);
						EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
						registered = false;
					}

				}
			}
			else
			{
				registered = false;
				EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
			}
		}
	}
	/// <summary>
	/// Copies each waypoint and redirects the copies whose command is a toReplace entry. It
	/// replaces commands in enemy.commands by name match, then assigns the copied list to the path.
	/// </summary>
	void Execute()
	{
		//copy list!
		List<WayPoint> tmp = new List<WayPoint>(enemy.enemyPath._points.Count);
		foreach (WayPoint t in enemy.enemyPath._points)
		{
			WayPoint p = t.Copy();
			tmp.Add(p);
		}

		for (int r = 0; r < toReplace.Count; ++r)
		{
			for (int c = 0; c < enemy.commands.Count; ++c)
			{
				if (enemy.commands[c].name == toReplace[r].name)
				{
					enemy.commands[c] = replacement[r];
				}
			}

			for (int i = 0; i < tmp.Count; ++i)
			{
				if (tmp[i].command == toReplace[r])
				{
					tmp[i].command = replacement[r];
				}
			}
		}
        
		//set list
		enemy.enemyPath._points = tmp;
		// Ends the current command and restarts the path with instantCommand only when a command
		// is running.
		if (enemy.currentCommand != null)
		{
			enemy.currentCommand.isDone = true;
			enemy.ResetPath(instantCommand);
		}
	}

	private void OnDisable()
	{
		if (registered)
		{
			EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
		}
	}
}
