/*
 * Requests a named special wave by dispatching SpawnWaveEvent with specialWaveName, then completes
 * within the same call.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandSpawnWave : EnemyCommand
{
	public static string CommandName()
	{
		return "SpawnWave";
	}

	public string 	specialWaveName = null;
	
	protected override EnemyCommand InitClone(EnemyCommand other)
	{
		(other as EnemyCommandSpawnWave).specialWaveName = specialWaveName;
		return other;
	}

	public override void StartCommand(Enemy enemy)
	{
		base.StartCommand(enemy);

		// A null or empty name skips the dispatch, but the command still finishes.
		if (!string.IsNullOrEmpty(specialWaveName))
		{
            Evt<string>.Dispatch("SpawnWaveEvent", specialWaveName);
		}
		isDone = true;
	}

	public override void FixedUpdate() {}
}
