/*
 * Schedules and performs one enemy spawn on a path for an EnemyWave. Start turns a SpawnSet prefab
 * into a concrete enemy prefab and schedules Perform after the spawn delay. Pause, Resume and
 * DestroySelf act on that pending call. PerformEnemy spawns only when the wave reports the path as
 * empty; otherwise it hands this spawn back to the wave's queue. The "Dynamic" parent object and
 * the swap-prefab lookup are static and shared by every instance until CleanupStaticReferences
 * clears them.
 */
using System;
using UnityEngine;
using UnityHelpers;

[Serializable]
public sealed class Spawn
{
    /// <summary>
    /// Shared parent for spawned enemies, found by name or created on first use.
    /// </summary>
    private static GameObject dynamicLayer;

    [SerializeField] private GameObject enemyPrefab;
    [SerializeField] public GameObject path;
    [SerializeField] public float spawnDelay;
    [SerializeField] public SpawnType spawnType;

    public Enemy enemy;

    /// <summary>
    /// Once true, Perform refuses to run. It is set after a successful spawn, when a SpawnSet
    /// yields nothing, and when a pending call is aborted.
    /// </summary>
    private bool _isSpawned;

    private Sequence performSequence;
    private EnemyWave _wave;

    private static EnemySwapPrefabs swapPrefabs;

    public bool isSpawned
    {
        get { return _isSpawned; }
        set { _isSpawned = value; }
    }

    public GameObject prefab
    {
        get { return enemyPrefab; }
        set { enemyPrefab = value; }
    }

    /// <summary>
    /// Factory returning a spawn with no prefab, no path, zero delay and type None.
    /// </summary>
    public static Spawn InstantiateNew()
    {
        var s = new Spawn();
        s.InitNew();
        return s;
    }

    private void InitNew()
    {
        enemyPrefab = null;
        spawnType = SpawnType.None;
        spawnDelay = 0;
        path = null;
    }

    /// <summary>
    /// Must run before Perform, since Perform and PerformEnemy read the wave stored here.
    /// </summary>
    public void Start(EnemyWave wave, float spawnTimeModifier)
    {
        _wave = wave;
        GameObject objTemp = null;
        // A SpawnSet picks one object at random. If it is an Enemy, it replaces prefab and the
        // type becomes Enemy, so a second Start on this spawn no longer re-randomizes.
        if (spawnType == SpawnType.SpawnSet)
        {
            var spawnSet = prefab.GetComponent<SpawnSet>();
            objTemp = spawnSet.RandomObject();
            // Nothing to spawn: the spawn is marked spawned with type None, so no call is
            // scheduled below.
            if (objTemp == null)
            {
                prefab = null;
                spawnType = SpawnType.None;
                isSpawned = true;
            }
            else
            {
                if (objTemp.GetComponent<Enemy>() != null)
                {
                    if (swapPrefabs == null)
                    {
                        swapPrefabs = GameObject.Find("Player container").GetComponent<EnemySwapPrefabs>();
                    }

                    prefab = objTemp;

                    if (prefab)
                    {
                        spawnType = SpawnType.Enemy;
                    }
                    else
                    {
                        spawnType = SpawnType.None;
                        isSpawned = true;
                    }
                }
                else
                {
                    // A non-enemy result leaves type None, so nothing is scheduled, but isSpawned
                    // stays false.
                    prefab = null;
                    spawnType = SpawnType.None;
                    DDebug.LogError("Wrong type of object that has been returned by RandomObject()");
                }
            }
        }

        // The modifier shortens the delay, never below zero: delay 3 with modifier 1 gives 2, and
        // with modifier 5 gives 0.
        var delay = Mathf.Clamp(spawnDelay - spawnTimeModifier, 0, float.MaxValue);
        // Any type other than None is scheduled; Perform itself only acts on Enemy and logs a
        // warning for the rest.
        if (spawnType != SpawnType.None)
        {
            performSequence = Delayed.Call(delay, Perform, prefab);
        }
    }

    public void Pause()
    {
        if (performSequence != null)
        {
            performSequence.pause = true;
        }
    }

    public void Resume()
    {
        if (performSequence != null)
        {
            performSequence.pause = false;
        }
    }

    /// <summary>
    /// With a live enemy, its tweens are cancelled before it is despawned. With no enemy yet, the
    /// pending call is aborted and isSpawned is set, so a later Perform returns at once.
    /// </summary>
    public void DestroySelf()
    {
        if (spawnType == SpawnType.Enemy)
        {
            if (enemy != null)
            {
                LeanTween.cancel(enemy.gameObject);
                enemy.gameObject.DespawnEnemy();
                enemy = null;
            }
            else
            {
                if (performSequence != null)
                {
                    performSequence.Abort();
                    isSpawned = true;
                }
            }
        }
        else
        {
            DDebug.LogWarning("Is happening!");
            if (performSequence != null)
            {
                DDebug.LogWarning("Was leak");
                performSequence.Abort();
                isSpawned = true;
            }
        }
    }

    /// <summary>
    /// Skips when already spawned, when there is no prefab, or when the wave was force-stopped.
    /// </summary>
    public void Perform()
    {
        if (isSpawned)
        {
            DDebug.LogError("This SPAWN is spawned already. error");
            return;
        }

        if (!prefab || _wave.ForceStopped)
        {
            return;
        }

        switch (spawnType)
        {
            case SpawnType.Enemy:
                PerformEnemy();
                break;
            default:
                DDebug.LogWarning("Wrong Spawn type " + spawnType);
                break;
        }
    }

    /// <summary>
    /// Spawning waits for the path: when the wave reports the path as not empty, this spawn is
    /// queued on the wave instead of being dropped.
    /// </summary>
    private void PerformEnemy()
    {
        if (_wave == null)
        {
            DDebug.LogWarning("_wave is NULL !");
            return;
        }

        if (path == null)
        {
            DDebug.LogWarning("path is NULL");
            return;
        }

        if (_wave.IsPathEmpty(path.GetComponent<EnemyPath>()))
        {
            if (path != null && path.GetComponent<EnemyPath>().Points.Count > 0)
            {
                if (dynamicLayer == null)
                {
                    dynamicLayer = GameObject.Find("Dynamic");
                }

                if (dynamicLayer == null)
                {
                    dynamicLayer = new GameObject("Dynamic");
                }

                // The new enemy is parented under the shared layer and given the path before
                // Spawn(_wave) runs.
                var e = prefab.SpawnEnemy();

                e.transform.parent = dynamicLayer.transform;

                enemy = e.GetComponent<Enemy>();

                if (shieldReplacement)
                {
                    enemy.shieldReplacement = true;
                }

                enemy.path = path;
                enemy.Spawn(_wave);
                isSpawned = true;

                // Hands the wave the enemy for the same EnemyPath that IsPathEmpty was asked about
                // above.
                _wave.SetEnemyForPath(path.GetComponent<EnemyPath>(), enemy);

                // An enemy created while the wave is paused is paused at once, since Pause on this
                // spawn only reached the scheduled call.
                if (_wave.isPaused)
                {
                    DDebug.Log("PAUSE ENEMY DURING PAUSE");
                    enemy.Pause();
                }
            }
            else if (path == null)
            {
                DDebug.LogError("Spawn|PerformEnemy path is null!");
            }
            else
            {
                DDebug.LogError("Spawn|PerformEnemy Points.Count == 0 !");
            }
        }
        else
        {
            _wave.QueueSpawn(this);
        }
    }


    /// <summary>
    /// Clears both statics so the next use looks them up or creates them again.
    /// </summary>
    public static void CleanupStaticReferences()
    {
        swapPrefabs = null;
        dynamicLayer = null;
    }

    private GameObject RandomizePath()
    {
        var playerPath = GameObject.Find(PlayerManager.instance.currentPath.name);
        var children = playerPath.GetComponentsInChildren<EnemyPath>();
        var path = children[UnityEngine.Random.Range(0, children.Length)];
        return path.transform.gameObject;
    }

    [SerializeField] public GameObject spawnSet;
    private bool shieldReplacement;
}
