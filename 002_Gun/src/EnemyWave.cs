/*
 * Runs one wave of enemy spawns as a ScriptableObject. Start may first trim the spawn list to a
 * random subset. Init then caps how many enemy-bearing spawns are kept, and after delayTime every
 * kept spawn is started. While the wave runs, currentEnemies maps each path to its enemy.
 * IsPathEmpty allows a new spawn only when that path is free and the enemy count is under the
 * limit. RemoveEnemyFromPath frees a slot and drains the general queue. A nesting counter pauses
 * and resumes enemies and spawns, and IsWaveDone, the last-enemy checks and a grenade counter
 * decide when the wave ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityHelpers;
using Gun.PvP;

/// <summary>
/// Plain pair of an action type and how long it lasts.
/// </summary>
public class EnemyShootingAction {
    public EnemyShootingActionType type;
    public float duration;
    public EnemyShootingAction(EnemyShootingActionType type, float duration) {
        this.type = type;
        this.duration = duration;
    }
}

[System.Serializable]
public class EnemyWave : ScriptableObject {

    [SerializeField]
    public float            waveDuration = 60f;
    [SerializeField]
    public float            delayTime;
    [SerializeField]
    public List<Spawn>      spawns;

    [SerializeField]
    public int maxUnitsLimit = 4;
    [SerializeField]
    public int minDieTime = 3;
    [SerializeField]
    public int maxDieTIme = 5;

    [SerializeField]
    public bool canBeTriggered = false;
    [SerializeField]
    public int maxUnitsSpawned = 1;
    [SerializeField]
    public bool randomizeSpawn = false;

    /// <summary>
    /// Raised by AddGrenade and lowered by RemoveGrenade; while it is above zero IsWaveDone returns
    /// false.
    /// </summary>
    private int                             existingGrenades    = 0;
    /// <summary>
    /// Holds at most one enemy per path. Its Count is compared against the unit limit in
    /// IsPathEmpty.
    /// </summary>
    private Dictionary<EnemyPath, Enemy>    currentEnemies;
    /// <summary>
    /// Per-path spawn lists consumed head-first by UpdateQueue(path). Init pre-creates an empty
    /// list for each kept spawn's path.
    /// </summary>
    private Dictionary<EnemyPath, List<Spawn>>        queuedSpawns;
    /// <summary>
    /// General queue of waiting spawns, scanned in insertion order by UpdateQueue().
    /// </summary>
    private List<Spawn>        queue               = new List<Spawn>();
    /// <summary>
    /// Gets one entry per QueueSpawnForPath call, duplicates included. UpdateQueue(path) only acts
    /// while it is non-empty, and Destroy and ForceStop clear it.
    /// </summary>
    public List<EnemyPath> pathsOrder;

    public bool ForceStopped { get; set; }

    /// <summary>
    /// Nesting depth of Pause calls; enemies and spawns are only paused at 1 and only resumed again
    /// at 0.
    /// </summary>
    private int             pause;
    /// <summary>
    /// Snapshot of the enemies actually paused by the outermost Pause, so that Resume touches
    /// exactly those.
    /// </summary>
    private List<Enemy>     _pausedEnemies;

    /// <summary>
    /// Picks maxUnitsSpawned distinct spawns without replacement by drawing from a shrinking list
    /// of unused indexes. With 5 spawns and a count of 2, the first draw is from [0..4] and the
    /// second from the 4 indexes left. maxUnitsSpawned must not exceed spawns.Count, or the lookup
    /// on the emptied index list fails.
    /// </summary>
    private void RandomizeSpawn() {
        if (randomizeSpawn) {

            // In PvP sniper missions, one spawn is made per other player; for example, 4 chosen
            // players gives 3 spawns.
            if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper) {
                maxUnitsSpawned = PhotonMultiplayerManager.Instance.choosenMaxPlayers - 1;
            }

            //Create the set of unused indexes
            List<int> unusedSpawnsIndexes = new List<int>();
            for (int i = 0; i < spawns.Count; i++) {
                unusedSpawnsIndexes.Add(i);
            }

            //Grab maxUnitsSpawned spawns randomly
            List<Spawn> spawnsToReturn = new List<Spawn>();
            for (int i = 0; i < maxUnitsSpawned; i++) {
                int randomUnusedSpawnIndex = Random.Range(0, unusedSpawnsIndexes.Count);
                spawnsToReturn.Add(spawns[unusedSpawnsIndexes[randomUnusedSpawnIndex]]);
                unusedSpawnsIndexes.RemoveAt(randomUnusedSpawnIndex);//Remove it so it doesn't spawn again
            }

            spawns = spawnsToReturn;
        }
    }

    /// <summary>
    /// Randomizing runs before Init, so the unit cap in Init applies to the chosen subset. The
    /// spawns are started only after delayTime has passed.
    /// </summary>
    public void Start() {
        RandomizeSpawn();
        Init();

        new Sequence(
            new DelayTime(delayTime),
            new Call(StartAllSpawns)
        ).Start();
    }

    /// <summary>
    /// Clears the path order before destroying this instance.
    /// </summary>
    public void Destroy() {
        if (pathsOrder != null) {
            pathsOrder.Clear();
        }
        Object.Destroy(this);
    }

    /// <summary>
    /// The wave is done if it was force stopped. Otherwise it needs no live grenades, and every
    /// Enemy or SpawnSet spawn must have spawned with no living Army enemy. Other spawn types and
    /// other enemy types never hold the wave open.
    /// </summary>
    public bool IsWaveDone() {
        if (this.ForceStopped)
            return true;

        if (existingGrenades > 0)
            return false;

        foreach(var spawn in spawns) {
            if (spawn.spawnType == SpawnType.Enemy || spawn.spawnType == SpawnType.SpawnSet) {
                // && binds tighter than ||, so this reads: not yet spawned, or (it has an enemy
                // that is Army and alive).
                if (!spawn.isSpawned || spawn.enemy != null && spawn.enemy.type == Enemy.Type.Army && spawn.enemy.alive) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Unlike IsWaveDone, this checks every spawn type and ignores grenades. The spawn whose enemy
    /// is the given one is excluded, so the given enemy's own state does not count.
    /// </summary>
    public bool IsEnemyLastInWave(Enemy enemy) {
        foreach (var spawn in spawns) {
            if (((!spawn.isSpawned) || 
                 (spawn.enemy != null && spawn.enemy.type == Enemy.Type.Army && spawn.enemy.alive))
                && (spawn.enemy != enemy) )
                return false;
        }
        return true;
    }

    /*
     * returns true if enemy is last in wave and all other enemies are assassin
     */
    public bool CheckEnemyIsLastFromWave(Enemy enemy) {
        // Looks only at Enemy-type spawns. It returns false if any has not spawned or holds
        // another living Army enemy. It returns true only if the given enemy was found among them,
        // so an enemy from a SpawnSet spawn yields false.
        var lastFromEnemies = false;
        foreach (var spawn in spawns) {
            if (spawn.spawnType != SpawnType.Enemy)
                continue;

            if (!spawn.isSpawned)
                return false;
            if (spawn.enemy != null) {
                if (spawn.enemy == enemy) {
                    lastFromEnemies = true;
                }

                if (spawn.enemy.type == Enemy.Type.Army && spawn.enemy.alive
                    && spawn.enemy != enemy) {
                    return false;
                }
            }
        }

        return lastFromEnemies;
    }

    /// <summary>
    /// Each AddGrenade must be matched by a RemoveGrenade, or IsWaveDone never returns true.
    /// </summary>
    public void AddGrenade() {
        existingGrenades++;
    }

    public void RemoveGrenade() {
        existingGrenades--;
    }

    /// <summary>
    /// Without randomizing, spawns are staggered by the modifier times their position; a modifier
    /// of 2 starts them at offsets 0, 2, 4 and so on. Randomized spawns all start at offset 0.
    /// </summary>
    private void StartAllSpawns() {
        var spawnTimeModifier = PlayerManager.instance.SpawnTimeModifier;
        int index = 0;

        if (!randomizeSpawn) {
            foreach (var spawn in spawns) {
                spawn.Start(this, spawnTimeModifier * index);
                index++;
            }
        } else {
            foreach (var spawn in spawns) {
                spawn.Start(this, spawnTimeModifier * 0);
            }
            if (ChallengeBalance.instance.currentMission.missionType ==  ChallengeMission.Type.pvp_sniper) {
                // In PvP sniper, listeners learn of the respawn 0.1 seconds after all spawns have
                // started.
                Delayed.Call(0.1f, () => { Evt.Dispatch("ENEMY_WAVE_RESPAWNED"); });
            }
            
        }

    }

    public void RemoveAllLivingSpawns() {
        foreach(var spawn in spawns) {
            spawn.DestroySelf();
        }
    }

    /// <summary>
    /// Sets up the same empty containers as Init, but without trimming the spawn list to the unit
    /// cap.
    /// </summary>
    public void InitWithEditor() {
        if (spawns == null)
            spawns = new List<Spawn>();

        currentEnemies =  new Dictionary<EnemyPath, Enemy>();
        queuedSpawns   =  new Dictionary<EnemyPath, List<Spawn> >();
        pathsOrder     =  new List<EnemyPath>();
    }

    /// <summary>
    /// Recreating the dictionaries discards any enemies and queued spawns tracked earlier.
    /// </summary>
    public void Init() {
        if (spawns == null)
            spawns = new List<Spawn>();

        currentEnemies =  new Dictionary<EnemyPath, Enemy>();
        queuedSpawns   =  new Dictionary<EnemyPath, List<Spawn>>();
        pathsOrder     =  new List<EnemyPath>();

        // The cap comes from global challenge balance if present, otherwise from player balance;
        // 1000 is the fallback when the key is missing.
        var maxUnitsCustomized = 1000f;
        if (ChallengeBalance.instance.balanceGlobal != null) {
            maxUnitsCustomized = ChallengeBalance.instance.balanceGlobal.Get("maxUnitsLimit", 1000f);
        } else {
            maxUnitsCustomized = PlayerManager.instance.balance.Get("maxUnitsLimit", 1000f);
        }
        
        if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper) {
            maxUnitsCustomized = 1000;
        }
        
        var avgMaxUnitsFloor  = Mathf.FloorToInt(maxUnitsCustomized);
        // A fractional cap is rounded up at random. For 3.4 the floor is 3, and one more is added
        // when the roll is at most 0.4, so about 40% of the time.
        var maxUnits = avgMaxUnitsFloor + (Random.Range(0f, 1f) <= maxUnitsCustomized - Mathf.Floor(maxUnitsCustomized) ? 1 : 0);

        var addedEnemies = 0;
        var spawnWithEnemies = new List<Spawn>(); 
        
        // Keeps spawns in order, skipping those with no path. Non-enemy spawns are always kept,
        // and enemy-bearing spawns are kept until the cap is reached. With a cap of 2, [Enemy,
        // Enemy, None, Enemy] becomes [Enemy, Enemy, None].
        for (int i=0,len=spawns.Count;i<len;++i) {
            var spawn = spawns[i];
            if (spawn.path == null) {
                continue;
            }
            var containsEnemy = CheckSpawnEnemy(spawn); 
            if (containsEnemy && addedEnemies >= maxUnits) {
                continue;
            }
            
            if (!queuedSpawns.ContainsKey(spawn.path.GetComponent<EnemyPath>())) {
                queuedSpawns.Add(spawn.path.GetComponent<EnemyPath>(), new List<Spawn>());
            } 

            if (containsEnemy) {
                addedEnemies += 1;
            }
            
            spawnWithEnemies.Add(spawn);
        }

        spawns = spawnWithEnemies;
    }

    /// <summary>
    /// Enemy spawns always count, SpawnSet spawns count if their set leads to an enemy, and every
    /// other type does not.
    /// </summary>
    private bool CheckSpawnEnemy(Spawn spawn) {
        switch (spawn.spawnType) {
            case SpawnType.Enemy:
                return true;
            case SpawnType.SpawnSet:
                return CheckSpawnSetContainsEnemy(spawn.prefab.GetComponent<SpawnSet>());
            case SpawnType.None:
                return false;
            default:
                return false;
        }        
    }
    
    /// <summary>
    /// Only the first object is examined, recursing through nested sets; an empty set gives false.
    /// A set whose first object is a set whose first object is an Enemy gives true.
    /// </summary>
    private bool CheckSpawnSetContainsEnemy(SpawnSet spawnSet) {
       if (spawnSet.Objects.Count <= 0)
            return false;
       var obj = spawnSet.Objects[0];
       if (obj.GetComponent<Enemy>() != null) 
           return true;
       return obj.GetComponent<SpawnSet>() != null && CheckSpawnSetContainsEnemy(obj.GetComponent<SpawnSet>());
    }

    /// <summary>
    /// Null and already-present spawns are ignored.
    /// </summary>
    public void AddSpawn(Spawn spawn) {
        if ((spawn != null) && (!spawns.Contains(spawn))) {
            spawns.Add(spawn);
        }
    }

    public void RemoveSpawn(Spawn spawn) {
        if ((spawn != null) && (spawns.Contains(spawn))) {
            spawns.Remove(spawn);
        }
    }

    /// <summary>
    /// In survival or weapon-trial missions, the concurrent limit grows with the kill count. For
    /// example, a base of 4 plus an increase of 2 allows 6 enemies at once.
    /// </summary>
    public bool IsPathEmpty(EnemyPath path) {

        if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial) {
            int difficulty = maxUnitsLimit + ChallengeBalance.instance.currentMission.EnemiesBalance.GetPathLimitIncrease(ScoreManager.Instance.KillCount);
            return !currentEnemies.ContainsKey(path) && currentEnemies.Count < difficulty;
        }
        return !currentEnemies.ContainsKey(path) && currentEnemies.Count < maxUnitsLimit;
    }

    /// <summary>
    /// Dictionary.Add throws if the path already has an enemy, so RemoveEnemyFromPath must free a
    /// path before it is reused.
    /// </summary>
    public void SetEnemyForPath(EnemyPath path, Enemy enemy) {
        currentEnemies.Add(path,enemy);
    }

    /// <summary>
    /// A null path is only logged, and execution continues. While the wave is paused, the path's
    /// enemy is resumed before it is dropped from tracking.
    /// </summary>
    public void RemoveEnemyFromPath(EnemyPath path) {
        if (path == null) {
            DDebug.LogError("path is null");
        }

        if (pause > 0) {
            DDebug.LogError("AVOID TO REMOVE ENEMY WHEN IT IS PAUSED");
            currentEnemies[path].Resume();
        }

        currentEnemies.Remove(path);
        // The freed slot may let a waiting spawn in the general queue run now.
        UpdateQueue();
    }

    /// <summary>
    /// The spawn waits here until UpdateQueue finds its path free.
    /// </summary>
    public void QueueSpawn(Spawn spawn) {
        queue.Add(spawn);
    }

    /// <summary>
    /// The per-path list is created on demand, and the path is recorded once for every queued
    /// spawn.
    /// </summary>
    public void QueueSpawnForPath(EnemyPath path, Spawn spawn) {
        if (!queuedSpawns.ContainsKey(path)) {
            var container = new List<Spawn>();
            queuedSpawns.Add(path, container);
        }
        pathsOrder.Add(path);
        var queueForCurrentPath =  queuedSpawns[path];
        queueForCurrentPath.Add(spawn);
    }

    /// <summary>
    /// Clears the per-path queues and marks every spawn as spawned so the completion checks see
    /// nothing pending. It also sets ForceStopped, which makes IsWaveDone return true.
    /// </summary>
    public void ForceStop() {
        queuedSpawns.Clear();
        pathsOrder.Clear();

        foreach (var spawn in spawns) {
            spawn.isSpawned = true;
        }

        this.ForceStopped = true;
    }

    /// <summary>
    /// Performs the first queued spawn whose path is free. It removes that spawn by index after the
    /// loop, because removing inside foreach would break the enumeration, then recurses until none
    /// fits. With [A on a busy path, B on a free path], B runs and index 1 is removed.
    /// </summary>
    public void UpdateQueue() {
        int index = 0;
        var removed = false;
        foreach (var spawn in queue) {
            if (IsPathEmpty(spawn.path.GetComponent<EnemyPath>())) {
                spawn.Perform();
                removed = true;
                break;
            }
            index++;
        }

        if (removed) {
            queue.RemoveAt(index);
            UpdateQueue();
        }
        
    }

    /// <summary>
    /// Performs the head of this path's own queue when the path is free. pathsOrder is checked for
    /// entries but not consumed here.
    /// </summary>
    public void UpdateQueue(EnemyPath path) {
        if (IsPathEmpty(path) && pathsOrder.Count > 0) {
            //Pick the queue at the relative path position
            var queueAtGivenPath = queuedSpawns[path];
            if (queueAtGivenPath != null && queueAtGivenPath.Count > 0) {
                var spawn = queueAtGivenPath[0];
                queueAtGivenPath.RemoveAt(0);
                spawn.Perform();
            }
        }
    }

    public bool isPaused {
        get {
            return pause > 0;
        }
    }

    /// <summary>
    /// Only the outermost call pauses anything. Null and inactive enemies are left out of the
    /// snapshot.
    /// </summary>
    public void Pause() {
        pause++;
        if (pause == 1) {
            if (currentEnemies != null) {
                _pausedEnemies = new List<Enemy>();
                foreach (var keyValuePair in currentEnemies) {
                    var e = keyValuePair.Value;
                    if (e != null && e.gameObject.activeSelf) {
                        e.Pause();
                        _pausedEnemies.Add(e);
                    }
                }
            }

            foreach (var spawn in spawns) {
                spawn.Pause();
            }
        }
    }

    /// <summary>
    /// Each Resume must match an earlier Pause; the last one resumes the snapshot and every spawn.
    /// </summary>
    public void Resume() {
        pause--;
        if (pause == 0) {
            if (_pausedEnemies != null) {
                foreach (var e in _pausedEnemies) {
                    if (e != null) {
                        e.Resume();
                    }
                }
            }
            foreach (var spawn in spawns) {
                spawn.Resume();
            }
        }
    }
}
