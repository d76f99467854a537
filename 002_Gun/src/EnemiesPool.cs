using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Провариант пула объектов.
/// Позволяет перед началом миссии создать нужное количество префабов врагов
/// и с помощью них спавнить врагов во время прохождения миссии.
/// Таким образом можно отслеживать момент завершения спавна врагов.
/// При деспавне вражеский объект "скрывается" до тех пор, пока снова не будет вызван для спавна.
/// </summary>
public class EnemiesPool : MonoSingleton<EnemiesPool>
{
	/// <summary>
	/// Upper bound of pooled instances per prefab; a prefab needed more often than this still gets
	/// only 25 objects.
	/// </summary>
	public const int MAX_INSTANCES_COUNT = 25;

	/// <summary>
	/// Событие, которое будет вызвано после того, как завершится префспаун врагов на уровнях.
	/// В event будет передано общее количество уникальных врагов на уровнях, которых нужно будет убить.
	/// Без прессуна и NPC.
	/// </summary>
	public const string SPAWNED_EVENT = "EnemiesPool.EnemiesPrespawned";

	/// <summary>
	/// Были ли созданы все префабы.
	/// </summary>
	public bool prespawnFinished = false;
	
	/// <summary>
	/// Ключ - префаб, значения - созданные из этого префаба инстансы.
	/// </summary>
	public Dictionary<GameObject, List<GameObject>> prespawnedEnemies = new Dictionary<GameObject, List<GameObject>>();

	/// <summary>
	/// Non-hostage enemies counted from the start point up to the first checkpoint whose name
	/// contains "Skip"; recomputed on every prespawn.
	/// </summary>
	public int introEnemies = 0;

	/// <summary>
	/// Создает заданное количество префабов врагов.
	/// </summary>
	/// <param name="levels">Список юнти игровых сцен с уровнями.</param>
	/// <param name="firstLevelIndex">Индекс первого уровня из списка уровней, которые будут загружаться.</param>
	/// <param name="firstPlayerPointIndex">Индекс первой контрольной точки, где появляются волны врагов, с которой зарабатывается валюта.</param>
	public void PrespawnEnemies(List<GameObject> levels, int firstLevelIndex, int firstPlayerPointIndex)
	{
		// Список, в котором нужно создать по одному префабу всех врагов, которые есть на уровнях.
		// Ключом является префаб, значением - максимальное количество врагов 1 префаба в 1 волне.
		Dictionary<GameObject, int> prefabsCount = new Dictionary<GameObject, int>();
		
		// Список контрольных точек первого уровня, на котором будет проходить миссия игрока.
		List<PlayerPoint> playerPoints = levels[firstLevelIndex].GetComponent<PlayerPath>().PlayerPoints;
		
		// Список разных врагов 1 волны.
		Dictionary<GameObject, int> wavePrefabsCount = new Dictionary<GameObject, int>();
		// Stays true until a checkpoint name containing "Skip" is reached, and that point's own
		// enemies already count as outside the intro.
		bool inIntro = true;

		introEnemies = 0;
		
		// Текущее количество врагов.
		int enemiesTotal = 0;
		
		// Отдельный счетчик, т.к. в foreach блоке нет индекса.
		int i = 0;
		
		// Points before firstPlayerPointIndex are only counted, so i must be advanced on both
		// paths.
		foreach(PlayerPoint point in playerPoints)
		{
			// Если указан firstPlayerPointIndex, то для создания учитываются только те враги, которые будут
			// появляться на точках после, и при этом до конца миссии.
			if(i < firstPlayerPointIndex)
			{
				++i;
				continue;
			}
			
			++i;

			if(point.checkpointName.Contains("Skip"))
			{
				inIntro = false;
			}
			
			if(point.enemyWave != null)
			{
				// prefabsCount будет равняться количеству врагов в префабе.
				if(point.enemyWave.randomizeSpawn)
				{
					// A randomized wave records only the first spawn's prefab, with
					// maxUnitsSpawned as its count, and ends the walk over points.
					wavePrefabsCount[point.enemyWave.spawns[0].prefab.gameObject] = point.enemyWave.maxUnitsSpawned;
					// Added to the enemies counted at earlier points.
					enemiesTotal += point.enemyWave.maxUnitsSpawned;
					break;
				}
				else
				{
					foreach(Spawn spawn in point.enemyWave.spawns)
					{
						if(spawn.spawnType == SpawnType.exactAmount)
						{
							if(wavePrefabsCount.ContainsKey(spawn.prefab.gameObject))
							{
								wavePrefabsCount[spawn.prefab.gameObject]++;
								// Hostages still get pooled instances but never count toward the
								// kill total or the intro count.
								if(!IsHostage(spawn.prefab.gameObject)) enemiesTotal++;
								if(inIntro && !IsHostage(spawn.prefab.gameObject)) introEnemies++;
							}
							else
							{
								wavePrefabsCount.Add(spawn.prefab.gameObject, 1);
								if(!IsHostage(spawn.prefab.gameObject)) enemiesTotal++;
								if(inIntro && !IsHostage(spawn.prefab.gameObject)) introEnemies++;
							}
						}
						else if(spawn.spawnType == SpawnType.SpawnSet)
						{
							// Each object in the set is counted once per appearance; a prefab
							// listed twice in the set counts twice.
							foreach(GameObject enemyPrefab in spawn.prefab.GetComponent<SpawnSet>().Objects)
							{
								if(wavePrefabsCount.ContainsKey(enemyPrefab))
								{
									wavePrefabsCount[enemyPrefab]++;
									if(!IsHostage(enemyPrefab)) enemiesTotal++;
									if(inIntro && !IsHostage(enemyPrefab)) introEnemies++;
								}
								else
								{
									wavePrefabsCount.Add(enemyPrefab, 1);
									if(!IsHostage(enemyPrefab)) enemiesTotal++;
									if(inIntro && !IsHostage(enemyPrefab)) introEnemies++;
								}
							}
						}
					}

					// Counts of consecutive points that move on without waiting stay in one wave,
					// so their enemies can be alive together.
					if(point.moveToNextPoint == false)
						AddPrefabs(prefabsCount, wavePrefabsCount);
				}
				
				
			}
			else if(point.waitForPreviousWave == true)
			{
				// A point without a wave that waits for the previous one closes the current wave.
				AddPrefabs(prefabsCount, wavePrefabsCount);
			}

			// Points after "finish" are never considered, so their enemies get no instances.
			if(point.checkpointName == "finish") // останавливаемся на финише
				break;
		}
		
		// Flushes the last open wave, including one left by the break on a randomized wave.
		AddPrefabs(prefabsCount, wavePrefabsCount);
		
		PrespawnPrefabs(prefabsCount);

		// враги интро не учитываются
		Evt<int>.Dispatch(SPAWNED_EVENT, enemiesTotal - introEnemies);
	}

	private bool IsHostage(GameObject prefab)
	{
		Enemy enemy = prefab.GetComponent<Enemy>();
		// A prefab with no Enemy component counts as a regular enemy, not a hostage.
		return enemy != null && enemy.type != Enemy.Type.enemy;
	}
	
	/// <summary>
	/// Merges one wave's per-prefab counts into the mission totals and empties the wave dictionary
	/// for the next wave.
	/// </summary>
	private void AddPrefabs(Dictionary<GameObject, int> prefabsCount, Dictionary<GameObject, int> wavePrefabsCount)
	{
		foreach(KeyValuePair<GameObject, int> wavePrefabCount in wavePrefabsCount)
		{
			if(prefabsCount.ContainsKey(wavePrefabCount.Key))
			{
				prefabsCount[wavePrefabCount.Key] = prefabsCount[wavePrefabCount.Key] + wavePrefabCount.Value;
			}
			else
			{
				prefabsCount.Add(wavePrefabCount.Key, wavePrefabCount.Value);
			}
		}
		
		wavePrefabsCount.Clear();
	}
	
	private void PrespawnPrefabs(Dictionary<GameObject, int> prefabsCount)
	{
		foreach(KeyValuePair<GameObject, int> prefabCount in prefabsCount)
		{
			var objects = new List<GameObject>();
			var count = prefabCount.Value;
            // Ограничиваем количество заспавненных врагов фиксированным числом
            count = Mathf.Min(count, MAX_INSTANCES_COUNT);
			// Instances start inactive and wait in prespawnedEnemies until spawned.
			for(int i = 0; i < count; ++i)
			{
				var go = (GameObject)Instantiate(prefabCount.Key);
				go.SetActive(false);
				objects.Add(go);
			}
			// Add throws if the prefab is already a key, so a second prespawn without clearing the
			// dictionary fails.
			prespawnedEnemies.Add(prefabCount.Key, objects);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		
		// Destroys every pooled instance, active or not, when the pool goes away.
		foreach(KeyValuePair<GameObject, List<GameObject>> pair in prespawnedEnemies)
		{
			foreach(GameObject enemy in pair.Value)
				Destroy(enemy);
		}
		
		prespawnedEnemies.Clear();
	}
}
