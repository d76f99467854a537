/*
 * Runs one enemy instance from spawn to removal, and an instance may come back from the pool to be
 * spawned again. Spawn resets runtime state, sets hp from the balance or from the boss hp kept
 * between appearances, clones the path's waypoint commands into commands and starts the first
 * point. FixedUpdate runs the current command and moves to the next point when it is done, while
 * ResetPath can slip in a one-off command that is destroyed once finished. Pause and Resume switch
 * every stored Action along with the animation controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// A unit walking an EnemyPath: at each waypoint it runs that point's command (a clone of it, so
/// the path asset stays untouched), then goes on to the next point. Damage is dealt through
/// EnemyHitHelpers; Remove hands the path back to the wave that spawned it.
/// </summary>
public class Enemy : BaseEnemy
{
    public enum Type
    {
        normal,
        hostage,
        ally,
        stopwatch,
        /// <summary>
        /// These aliases share the value of normal, so they compare equal to it and cannot be
        /// separate cases in a switch.
        /// </summary>
        enemy = normal,
        Army = normal,
        EnemyFbiAgent = normal
    }

    public enum BodyPart
    {
        head,
        body,
        limb
    }

    /// <summary>
    /// Hp a persistent boss keeps between its appearances; negative means not set yet.
    /// </summary>
    public static float currentBossHp = -1f;

    public Type type = Type.normal;
    public bool boss;
    public bool persistentBossHp;
    public bool immortal;
    public bool immuneToBarrelDamage;
    /// <summary>
    /// Inspector base value; read Hp instead, which may swap in a balance value.
    /// </summary>
    [SerializeField] private float hp = 1f;
    [SerializeField] private float damageModifier = 1f;
    public float velocityWalk = 1.5f;
    public float velocityRunStrafe = 3f;
    public bool customBalance;
    public BalanceEnemy balance;
    public string statsGroupName = "default";
    public string customHealthBarName;
    public bool dontShowHealthBar;
    public Vector3 healthBarPositionOffset = new Vector3(0f, 2f, 0f);
    public Vector3 centerOffset = Vector3.up;
    public float prefabScale = 1f;
    public bool removeBodyAfterDeath = true;
    public bool forceKillAnimation;
    public bool forceStopCurrentWave;
    public bool helmet;
    public GameObject helmetGO;
    public GameObject shadowPrefab;
    public AnimationMix hit;
    public AnimationMix shootingStrafe;
    public TerroristSoundSet sounds;
    public BossSoundSet bossSounds;
    public GrenadeThrowerSoundSet throwerSounds;

    /// <summary>
    /// Runtime state that Spawn resets for every appearance, so a pooled instance starts clean.
    /// </summary>
    [HideInInspector] public bool alive;
    [HideInInspector] public float currentHp;
    [HideInInspector] public float futureHp;
    [HideInInspector] public bool futureHelmet;
    [HideInInspector] public bool isStrafeing;
    [HideInInspector] public bool scheduledForDisappear;
    [HideInInspector] public bool shieldReplacement;
    [HideInInspector] public bool isOccupyingMeleeQueue;
    [HideInInspector] public List<int> occupyingQueueIndices = new List<int>();
    [HideInInspector] public GameObject prefabReference;
    [HideInInspector] public GameObject shadowInstance;
    [HideInInspector] public EnemyPath enemyPath;
    [HideInInspector] public EnemyCommand currentCommand;
    /// <summary>
    /// The command of every waypoint, by point index.
    /// </summary>
    [HideInInspector] public List<EnemyCommandCustom> commands = new List<EnemyCommandCustom>();

    private bool _initialized;
    /// <summary>
    /// Keeps the inspector helmet value so a respawned instance gets its helmet back after losing
    /// it.
    /// </summary>
    private bool _helmetOnSpawn;
    private int _currentPoint;
    private EnemyWave _wave;
    private EnemyCommand _storedInstant;
    private AudioSource _audioSource;
    private AnimationStateController _anim;
    /// <summary>
    /// Actions registered through StoreAction, so Pause, Resume and Remove reach them.
    /// </summary>
    private readonly List<Action> _storedActions = new List<Action>();

    public bool IsPaused { get; private set; }

    public AnimationStateController anim
    {
        get
        {
            // Looks on this object first, then in children; when neither has one, null is returned
            // and the search runs again on the next read.
            if (_anim == null)
            {
                _anim = GetComponent<AnimationStateController>();
                if (_anim == null)
                {
                    _anim = GetComponentInChildren<AnimationStateController>();
                }
            }
            return _anim;
        }
    }

    public GameObject path
    {
        get { return enemyPath != null ? enemyPath.gameObject : null; }
        // An object without an EnemyPath component leaves enemyPath null.
        set { enemyPath = value != null ? value.GetComponent<EnemyPath>() : null; }
    }

    public float Hp
    {
        // Read on every call, so a balance change after spawn moves the GetHpPercentage
        // denominator but not currentHp.
        get { return BalanceValue("hp", hp); }
    }

    public float DamageModifier
    {
        get { return damageModifier; }
    }

    public float VelocityWalk
    {
        get { return BalanceValue("velocityWalk", velocityWalk); }
    }

    public float VelocityRunStrafe
    {
        get { return BalanceValue("velocityRunStrafe", velocityRunStrafe); }
    }

    public static void ResetBossHp()
    {
        currentBossHp = -1f;
    }

    /// <summary>
    /// Only armed non-boss enemies follow a balance: their own when customBalance is set, else the
    /// challenge's, else their own again.
    /// </summary>
    private float BalanceValue(string prop, float def)
    {
        if (type != Type.normal || boss)
        {
            return def;
        }
        BalanceEnemy source = balance;
        // Without customBalance and with no ChallengeBalance, the enemy's own balance is used;
        // with no balance at all the inspector value comes back.
        if (!customBalance && MonoSingleton<ChallengeBalance>.exists && MonoSingleton<ChallengeBalance>.instance.balanceEnemy != null)
        {
            source = MonoSingleton<ChallengeBalance>.instance.balanceEnemy;
        }
        return source != null ? source.Get(prop, def) : def;
    }

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        // Init runs from Awake and from Spawn, and only once, so a Spawn before Awake still works
        // and only one shadow is made.
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        _helmetOnSpawn = helmet;
        _audioSource = gameObject.SafeComponent<AudioSource>();
        // Without a shadowPrefab an empty object stands in, so Spawn can still fetch
        // EnemyShadowDisabler from shadowInstance.
        shadowInstance = shadowPrefab != null ? (GameObject) Instantiate(shadowPrefab) : new GameObject("Shadow");
        shadowInstance.transform.parent = transform;
        shadowInstance.transform.localPosition = Vector3.zero;
        shadowInstance.SafeComponent<EnemyShadowDisabler>();
    }

    public EnemyWave wave()
    {
        return _wave;
    }

    /// <summary>
    /// Brings a fresh or pooled instance to life at the first point of its path.
    /// </summary>
    public void Spawn(EnemyWave wave)
    {
        Init();
        _wave = wave;
        alive = true;
        enabled = true;
        IsPaused = false;
        isStrafeing = false;
        scheduledForDisappear = false;
        isOccupyingMeleeQueue = false;
        occupyingQueueIndices.Clear();
        _storedActions.Clear();

        currentHp = Hp;
        // First spawn of a persistent boss stores its full hp, e.g. 500; a later spawn with
        // currentBossHp at 320 starts at 320. A stored value of exactly 0 fails the test and is
        // overwritten with full hp.
        if (boss && persistentBossHp)
        {
            if (currentBossHp > 0f)
            {
                currentHp = currentBossHp;
            }
            else
            {
                currentBossHp = currentHp;
            }
        }
        futureHp = currentHp;
        helmet = _helmetOnSpawn;
        futureHelmet = helmet;
        if (helmetGO != null)
        {
            helmetGO.SetActive(helmet);
        }
        shadowInstance.GetComponent<EnemyShadowDisabler>().Enable();

        // Commands must be cloned before the first point starts, as StartPointCommand reads
        // commands[0].
        CloneCommands();
        _currentPoint = 0;
        currentCommand = null;
        // With no path or an empty one the enemy stays where it was, with no command, and
        // FixedUpdate does nothing.
        if (enemyPath != null && enemyPath.Points.Count > 0)
        {
            transform.position = enemyPath.Points[0].Position;
            StartPointCommand();
        }
        Evt.Dispatch("EnemySpawned");
    }

    private void CloneCommands()
    {
        // Clearing the old clones first keeps commands aligned with point indices when a pooled
        // enemy respawns.
        DestroyCommands();
        if (enemyPath == null)
        {
            return;
        }
        EnemySwapPrefabs swap = null;
        if (shieldReplacement)
        {
            // Looked up by scene object name on each spawn, only for enemies marked
            // shieldReplacement.
            GameObject holder = GameObject.Find("Player container");
            swap = holder != null ? holder.GetComponent<EnemySwapPrefabs>() : null;
        }
        foreach (WayPoint point in enemyPath.Points)
        {
            EnemyCommandCustom command = point.command;
            if (swap != null && command != null && command == swap.shieldActionToReplace)
            {
                command = swap.shieldActionAsReplacement;
            }
            // Points without a command still get a null entry, keeping index alignment.
            commands.Add(command != null ? (EnemyCommandCustom) command.Clone() : null);
        }
    }

    private void DestroyCommands()
    {
        foreach (EnemyCommandCustom command in commands)
        {
            if (command != null)
            {
                command.Destroy();
            }
        }
        commands.Clear();
    }

    public WayPoint GetCurrentPoint(int offset)
    {
        int index = _currentPoint + offset;
        // Out-of-range offsets give null, e.g. offset 1 at the last point.
        if (enemyPath == null || index < 0 || index >= enemyPath.Points.Count)
        {
            return null;
        }
        return enemyPath.Points[index];
    }

    public WayPoint GetNextPoint()
    {
        return GetCurrentPoint(1);
    }

    private void StartPointCommand()
    {
        currentCommand = _currentPoint < commands.Count ? commands[_currentPoint] : null;
        if (currentCommand != null)
        {
            currentCommand.StartCommand(this);
        }
    }

    /// <summary>
    /// Drops what the enemy is doing and runs the given command where it stands; the path goes on
    /// from the current point once that command is done.
    /// </summary>
    public void ResetPath(EnemyCommandCustom command)
    {
        if (command == null)
        {
            currentCommand = null;
            return;
        }
        // A clone keeps the passed command untouched; _storedInstant marks it so FixedUpdate
        // destroys only this clone and not path clones, which DestroyCommands owns. When it
        // finishes, NextPoint starts the point after _currentPoint, e.g. from point 2 it goes to
        // point 3.
        EnemyCommand instant = command.Clone();
        _storedInstant = instant;
        currentCommand = instant;
        instant.StartCommand(this);
    }


    private void FixedUpdate()
    {
        if (IsPaused || currentCommand == null)
        {
            return;
        }
        // Kept in a local so a command swapped by ResetPath during this FixedUpdate is noticed.
        EnemyCommand running = currentCommand;
        running.FixedUpdate();
        // A dead enemy only plays its death; a command replaced meanwhile through ResetPath goes on.
        if (!alive || running != currentCommand || !running.isDone)
        {
            return;
        }
        if (running == _storedInstant)
        {
            running.Destroy();
            _storedInstant = null;
        }
        NextPoint();
    }

    private void NextPoint()
    {
        // At the last point no further command runs and the enemy idles.
        if (GetNextPoint() == null)
        {
            currentCommand = null;
            return;
        }
        _currentPoint++;
        StartPointCommand();
    }

    public void StoreAction(Action action)
    {
        _storedActions.Add(action);
        if (IsPaused)
        {
            // An action added while paused is paused at once, so it cannot run during the pause.
            action.pause = true;
        }
    }

    public void RemoveAction(Action action)
    {
        _storedActions.Remove(action);
    }

    public void Pause()
    {
        IsPaused = true;
        foreach (Action action in _storedActions)
        {
            action.pause = true;
        }
        if (anim != null)
        {
            anim.Pause();
        }
    }

    public void Resume()
    {
        IsPaused = false;
        foreach (Action action in _storedActions)
        {
            action.pause = false;
        }
        if (anim != null)
        {
            anim.Resume();
        }
    }

    public float GetHpPercentage()
    {
        // Uses the current Hp, e.g. 30 of 120 gives 0.25; a persistent boss resumed at 320 of 500
        // starts at 0.64.
        return currentHp / Hp;
    }

    public void ForceStopCurrentWave()
    {
        if (_wave != null)
        {
            _wave.ForceStop();
        }
    }

    /// <summary>
    /// Takes the body off the scene: frees the path in its wave and goes back to the pool.
    /// </summary>
    public void Remove()
    {
        // Iterates a copy, so an Abort that removes the action through RemoveAction doesn't break
        // the loop.
        foreach (Action action in _storedActions.ToArray())
        {
            action.Abort();
        }
        _storedActions.Clear();
        currentCommand = null;
        DestroyCommands();
        // _wave is cleared before notifying, so a second Remove doesn't free the path in the wave
        // again.
        EnemyWave wave = _wave;
        _wave = null;
        if (wave != null && enemyPath != null)
        {
            wave.RemoveEnemyFromPath(enemyPath);
        }
        gameObject.DespawnEnemy();
    }

    private void OnDestroy()
    {
        // Frees command clones when the object is destroyed without going through Remove.
        DestroyCommands();
    }

    private void PlaySound(SoundAsset sound)
    {
        if (sound != null && sound.clip != null && _audioSource != null)
        {
            _audioSource.PlayOneShot(sound.clip, sound.volume);
        }
    }

    public void DeathSound()
    {
        if (sounds != null && sounds.death != null && sounds.death.Length > 0)
        {
            PlaySound(sounds.getDeathSound());
        }
    }

    public void BeingHitSound()
    {
        // beingHit is checked for null only, while the other sound sets also need at least one
        // entry.
        if (sounds != null && sounds.beingHit != null)
        {
            PlaySound(sounds.getBeingHitSound());
        }
    }

    public void BossIntroSound()
    {
        if (bossSounds != null && bossSounds.intro != null && bossSounds.intro.Length > 0)
        {
            PlaySound(bossSounds.getIntroSound());
        }
    }

    public void BossTauntSound()
    {
        if (bossSounds != null && bossSounds.taunt != null && bossSounds.taunt.Length > 0)
        {
            PlaySound(bossSounds.getTauntSound());
        }
    }

    public void GrenadeThrowSound()
    {
        if (throwerSounds != null && throwerSounds.grenadeThrow != null && throwerSounds.grenadeThrow.Length > 0)
        {
            PlaySound(throwerSounds.getGrenadeThrowSound());
        }
    }

    public void BazookaLaunchSound()
    {
        if (throwerSounds != null && throwerSounds.bazookaLaunch != null && throwerSounds.bazookaLaunch.Length > 0)
        {
            PlaySound(throwerSounds.getBazookaLaunchSound());
        }
    }
}
