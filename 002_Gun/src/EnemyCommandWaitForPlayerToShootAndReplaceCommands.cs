/*
 * When started, this registers a listener on the player's shot event and marks itself done at
 * once, while the listener stays active. The first shot that hits something within maxDistance of
 * this enemy schedules Execute after `delay`. Execute swaps each command in toReplace for the
 * replacement at the same index, both in the enemy's command list and in a copied waypoint list.
 * It then resets the path with instantCommand. The listener is removed after that shot, when a
 * hitting shot arrives while the enemy is null or dead, or on disable while still registered.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandWaitForPlayerToShootAndReplaceCommands : EnemyCommand
{
	public float delay = 1f;
	public float maxDistance = 10f;
	public List<EnemyCommandCustom> toReplace;
	/// <summary>
	/// Pairs with toReplace by index. It needs at least as many entries as toReplace, because
	/// Execute reads replacement[r] for each r.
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
		return "EnemyCommandWaitForPlayerToShootAndReplaceCommands";
	}

	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).clone = true;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).delay = delay;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).maxDistance = maxDistance;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).toReplace = toReplace;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).replacement = replacement;
		(other as EnemyCommandWaitForPlayerToShootAndReplaceCommands).instantCommand = instantCommand;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		this.enemy = enemy;
		
		// This flag records whether OnDisable still has to unregister the listener.
		registered = true;
		EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Register("PlayerWeapon.ShotFired", OnPlayerShoot);

		// The command is done at once. The replacement happens later through OnPlayerShoot.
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
		// Shots that hit nothing are ignored entirely, including the cleanup branch below.
		if (hitObject != null)
		{
			if (enemy != null && enemy.alive)
			{
				if (Vector3.Distance(enemy.transform.position, destinationPoint) < maxDistance)
				{
					// Execute runs once, `delay` seconds later. Unregistering right away stops
					// later shots from scheduling it again.
					new Sequence(new DelayTime(delay), new Call(Execute)).Start(null);
					EvtBase<EvtDelegate<Ray, Vector3, GameObject>>.Unregister("PlayerWeapon.ShotFired", OnPlayerShoot);
					registered = false;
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
	/// Edits copies of the waypoints, not the originals, and then installs the copied list on the
	/// path. Commands in enemy.commands are matched by name, but waypoint commands are matched by
	/// reference. For example, with toReplace [A] and replacement [A2], every command named like A
	/// becomes A2, and only waypoints holding A itself become A2.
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
		// The running command is ended and the path reset only when a command is active; otherwise
		// only the lists change.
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
