/*
 * Drives an enemy's gunfire by planning a timeline of EnemyShootingAction entries (aiming, shots,
 * gaps, reloads, taunts, series pauses, idle stretches) and playing it back frame by frame.
 * AddShootingActions and AddOtherActivities append entries. Update counts down the current entry,
 * and TryToSetNextAction or SetNextActionIdle selects the next one, whose effect
 * ApplyCurrentAction starts. Which shots land is fixed while planning, from the time since the
 * last hit and a random window, and PredictHit sums durations up to the next hit to drive the aim
 * warning. Tuning values pass through Get, where balance objects can override the inspector
 * defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;

/// <summary>
/// Enemy is required because Awake caches it, and GetBalanceValue, Damage, EmitBullet and Update
/// read it without null checks.
/// </summary>
[RequireComponent(typeof(Enemy))]
public class EnemyShooting : MonoBehaviour
{
	// Properties
	public float ShotsPerSecond
	{
		// Each of these properties is resolved anew on every access through Get, so a change in
		// the chosen balance source shows up on the next read.
		get { return Get("shotsPerSecond"); }
	}

	public float SerieDuration
	{
		get { return Get("serieDuration"); }
	}

	public float DelayBetweenSeries
	{
		get { return Get("delayBetweenSeries"); }
	}

	public float Accurancy
	{
		get { return Get("accurancy"); }
	}

	public float StartDelay
	{
		get { return Get("startDelay"); }
	}

	public float Damage
	{
		// The balanced damage is scaled by the enemy's DamageModifier; for example, a base of 0.5
		// with a modifier of 2 gives 1.
		get { return Get("damage") * enemy.DamageModifier; }
	}

	public float ReloadingDuration
	{
		get { return Get("reloadingDuration"); }
	}

	public float BulletVelocity
	{
		get 
		{
			// Grenade throwers take precedence if both thrower flags are set. Both variant fields
			// start equal to bulletVelocity in Awake, so without a balance source they match the
			// plain velocity.
			if (grenadeThrower)
			{
				return Get("bulletVelocityGrenade");
			}
			if (bazookaThrower)
			{
				return Get("bulletVelocityRPG");
			}
			// bulletVelocity has no dedicated case in GetBalanceValue, so a balance source can
			// supply it only through its generic Get.
			return Get("bulletVelocity");
		}
	}
	
	public float StartHitMin
	{
		get { return Get("startHitMin"); }
	}

	public float StartHitMax
	{
		get { return Get("startHitMax"); }
	}

	public float ContinueHitMin
	{
		get { return Get("continueHitMin"); }
	}

	public float ContinueHitMax
	{
		get { return Get("continueHitMax"); }
	}

	public MortalGameObject Oponent
    {
        get { return _oponent; }
    }
    
    public Transform OponentHead
    {
        get { return _oponentHead; }
    }

    /// <summary>
    /// When true, EmitBullet treats every shot as a hit. This overrides both the planned miss and
    /// the miss period that follows damageTakenTimer.
    /// </summary>
    public bool AlwaysHitTheTarget
    {
        get; set;
    }

    public bool isReloading
    {
        get { return _isReloading; }
    }

    public bool isThrowing
    {
        get { return _isThrowing; }
    }

    public bool Started
    {
        get { return started; }
    }
    // End of properties

    // Default values for AI preset options
    public float shotsPerSecond = 10;

    /// <summary>
    /// These two apply only in series mode: once more than serieDuration seconds of shot gaps have
    /// been planned, a SERIE_DELAY pause of delayBetweenSeries is inserted.
    /// </summary>
    public float delayBetweenSeries = 0.3f;
    public float serieDuration = 0.5f;
    public float accurancy = 1;

    public float startDelay = 0.2f;
    /// <summary>
    /// Number of pooled bullets per normal shot; each bullet after the first gets its own random
    /// spread around the target.
    /// </summary>
    public int bulletsPerShoot = 1;

    public float damage = 0.5f;
    /// <summary>
    /// A RELOAD entry is planned once AddReloadAction has counted magCapacity shots.
    /// </summary>
    public int magCapacity = 10;

    public bool reloadingEnabled = true;
    public float reloadingDuration = 3;

    public ShootingMode shootingMode;

    public GameObject bullet;
    public bool grenadeThrower;
    public bool bazookaThrower;
    public bool _continousRay;

    /// <summary>
    /// Kamikaze enemies skip every balance source, and after a throw they hide and are then
    /// destroyed.
    /// </summary>
    public bool kamikaze;//суицидальный зомби

    public string oponentTag = "Player";

    /// <summary>
    /// Launch angle in degrees for the thrown arc. Values strictly between -1 and 1 switch to a
    /// direct MoveTowards flight instead.
    /// </summary>
    public float grenadeAngle = 20;
    /// <summary>
    /// grenadeThrowDelay is the wait before the projectile spawns. throwTime is the length of the
    /// throw animation; the throwing flag is cleared 0.2 s before it ends.
    /// </summary>
    public float grenadeThrowDelay = 0.5f;
    public float throwTime = 1.5f;
    /// <summary>
    /// Half-width, in world units, of the random offset added on each axis to the aim point.
    /// </summary>
    public float spread = 0.2f;

    public float bulletVelocity = 40;
    /// <summary>
    /// Lifetime in seconds after which each instantiated grenade or rocket is destroyed regardless
    /// of its flight.
    /// </summary>
    const float bulletDestroyTime = 60f;
    [HideInInspector] public float bulletVelocityRPG, bulletVelocityGrenade;

    // Default values for AI preset options
    public float startHitMin;
    /// <summary>
    /// Windows, in seconds of planned timeline, for the first hit (startHit) and for each later hit
    /// (continueHit). continueHitMin also sets how long normal shots are forced to miss after
    /// damageTakenTimer.
    /// </summary>
    public float startHitMax = 0.5f;
    public float continueHitMin = 3;
    public float continueHitMax = 10;

    /// <summary>
    /// The planned timeline. Entries are appended or cleared as a whole, and the playback index
    /// only walks forward through them.
    /// </summary>
    List<EnemyShootingAction> shootingActions = new List<EnemyShootingAction>();

    public GameObject bulletSpawnPointPrefab;
    public GameObject bulletSpawnPointPrefabAlt;

    public WeaponSoundsSet weaponSounds;

    [Tooltip("Checked = Don't show aiming marker")]
    public bool dontShowShootNotification;
    
    /// <summary>
    /// Playback state: the index of the entry being played and its remaining seconds.
    /// </summary>
    private int currentShootingActionNumber = 0;
	private EnemyShootingAction currentShootingAction;
	private float currentShootingActionDuration = 0;
	/// <summary>
	/// Running totals of planned and played seconds, reset by RemoveShootingActions.
	/// </summary>
	private float totalTime = 0;
	private float totalTimeLapsed = 0;
	/// <summary>
	/// _timeSinceHit counts planned seconds since the last SHOOT_AND_HIT entry; -1 means no
	/// shooting block has been planned since the last reset. predictedHitTime counts down to the
	/// next planned hit and is -1 when none is queued.
	/// </summary>
	private float _timeSinceHit = -1;
	private float predictedHitTime = -1;

	private Enemy enemy;
	private GameObject bulletSpawnPoint;
    private GameObject bulletSpawnPointAlt;
    private bool started = false;
	private int firedShoots = 0;
	
	public bool endlessShooting;
	/// <summary>
	/// Stays true until the first hit of a block is planned. While true,
	/// CanActionDisturbShootingTimes uses StartHitMax as its limit instead of ContinueHitMax.
	/// </summary>
	private bool _beforeFirstHit = true;

    /// <summary>
    /// Length in seconds of each planned chunk. It also caps any requested period and is the amount
    /// appended when an endless timeline runs low.
    /// </summary>
    private float endlessShootingPeriods = 25;
    /// <summary>
    /// Number of planned seconds of _timeSinceHit after which the next shot entry becomes a hit.
    /// </summary>
    [HideInInspector] public float nextHitTime = -1;

    private bool hasCustomTarget = false;

    public bool HasCustomTarget
    {
        get { return hasCustomTarget; }
    }
    
    private bool _isReloading;

    private Transform _oponentHead;
    private MortalGameObject _oponent;

    /// <summary>
    /// Added to the aim transform's position for every aim point; it is zero for the default
    /// target.
    /// </summary>
    private Vector3 _oponentHeadOffset;

    private bool _isThrowing;

    private AnimationStateController anim;
	private AudioSource audioSource;
    private EnemyHitting enemyHitting;

	private float shootingTime;

	/// <summary>
	/// tauntCounter counts eligible shot steps down to the next taunt. After each taunt it is reset
	/// to a random value from 7 to 14, since the integer Random.Range excludes its upper bound.
	/// </summary>
	private int tauntFrequencyMin = 7, tauntFrequencyMax = 15;
	
	private ShootNotificationSetter shootNotification;

    /// <summary>
    /// Time.time of the last MissNearbyHitAction, or of Awake. Normal shots fired within
    /// ContinueHitMin seconds of it are forced to miss.
    /// </summary>
    private float damageTakenTimer;

	/// <summary>
	/// Shared by all instances as the parent for thrown projectiles. It is looked up once by the
	/// name Dynamic and cleared in OnDestroy, so the next Start finds it again.
	/// </summary>
	private static Transform dynamicNode;

	private Fx_MuzzleFlash muzzleFlash;
    
    private int tauntCounter;

    /// <summary>
    /// Returns def unchanged for kamikaze enemies. Otherwise the source is picked in this order:
    /// the enemy's own balance when customBalance is set, the challenge's thrower balance for
    /// grenade or bazooka throwers, the challenge's enemy balance, and finally the enemy's balance.
    /// In that last step, def is returned when the balance is null or the enemy is a boss. Known
    /// names map to dedicated getters, and any other name goes to the source's generic Get with def
    /// as its fallback.
    /// </summary>
    private float GetBalanceValue(string prop, float def)
	{
        if (kamikaze)
        {
            return def;
        }
		BalanceEnemy balanceModifier = null;
		if (enemy.customBalance)
		{
			balanceModifier = enemy.balance;
		}
		else if (((bazookaThrower || grenadeThrower) && ChallengeBalance.instance.balanceThrower != null))
		{
			balanceModifier = ChallengeBalance.instance.balanceThrower;
		}
		else if (ChallengeBalance.instance.balanceEnemy != null)
		{
			balanceModifier = ChallengeBalance.instance.balanceEnemy;
		}
		else
		{
			if (enemy.balance == null || enemy.boss)
			{
				return def;
			}
			balanceModifier = enemy.balance;
		}

		switch (prop)
		{
			case "serieDuration":
				return balanceModifier.GetSerieDuration();
			case "delayBetweenSeries":
				return balanceModifier.GetDelayBetweenSeries();
			case "accurancy":
				return balanceModifier.GetAccuracy();
			case "startDelay":
				return balanceModifier.GetStartDelay();
			case "damage":
				return balanceModifier.GetDamage();
			case "reloadingDuration":
				return balanceModifier.GetReloadingDuration();
			case "bulletVelocityGrenade":
				return balanceModifier.GetBulletVelocityGrenade();
			case "bulletVelocityRPG":
				return balanceModifier.GetBulletVelocityRPG();
			case "shotsPerSecond":
				return balanceModifier.GetShotsPerSecond();
			case "startHitMin":
				return balanceModifier.GetStartHitMin();
			case "startHitMax":
				return balanceModifier.GetStartHitMax();
			case "continueHitMin":
				return balanceModifier.GetContinueHitMin();
			case "continueHitMax":
				return balanceModifier.GetContinueHitMax();
		}
		return balanceModifier.Get(prop, def);
	}

    /// <summary>
    /// The value SystemExtensions.GetValue reads from this component under the same name is the
    /// default, so every name passed here needs a matching float member on this class.
    /// </summary>
    private float Get(string prop)
    {
        return GetBalanceValue(prop, SystemExtensions.GetValue<float>(this, prop));
	}

	#region Initialization

	/// <summary>
	/// Caches components, aims at the default target and builds the spawn points. Because
	/// damageTakenTimer starts at Time.time, normal shots miss for the first ContinueHitMin seconds
	/// (3 s with the default continueHitMin).
	/// </summary>
	public void Awake()
	{
        enemy = gameObject.GetComponent<Enemy>();
        bulletVelocityRPG = bulletVelocity;
        bulletVelocityGrenade = bulletVelocity;
        damageTakenTimer = Time.time;
		anim = GetComponent<AnimationStateController>();

		if (anim == null)
		{
            anim = GetComponentInChildren<AnimationStateController>();
		}
		enemyHitting = GetComponent<EnemyHitting>();
        // A random start from 0 to 14 staggers the first taunt between enemies.
        tauntCounter = Random.Range(0, tauntFrequencyMax);

        ResetTarget();

		if (bulletSpawnPointPrefab)
		{
			bulletSpawnPoint = (GameObject) Instantiate(bulletSpawnPointPrefab);
			GameObject gunBone = GameObjectExtensions.FindGameObjectWithNameInChilds(gameObject, "Gun_bone");

			// Assigning parent keeps the world pose, so the prefab's local position, scale and
			// rotation are saved first and reapplied afterwards to place the spawn point relative
			// to Gun_bone.
			Transform bulletT = bulletSpawnPoint.transform;
			Vector3 localPosition = bulletT.localPosition;
			Vector3 localScale = bulletT.localScale;
			Quaternion localRotation = bulletT.localRotation;

			bulletT.parent = gunBone.transform;
			bulletT.localPosition = localPosition;
			bulletT.localScale = localScale;
			bulletT.localRotation = localRotation;

            // Start looks the spawn point up again by this name.
            bulletSpawnPoint.name = "bulletSpawnPoint";
		}

        if (bulletSpawnPointPrefabAlt)
        {
            bulletSpawnPointAlt = (GameObject) Instantiate(bulletSpawnPointPrefabAlt);
            // With an alternate spawn point, the bullet prefab reference is replaced by an
            // instantiated copy, which later Instantiate calls then clone.
            bullet = (GameObject) Instantiate(bullet);
            GameObject gunBone = GameObjectExtensions.FindGameObjectWithNameInChilds(gameObject, "Gun_bone_alt");

            Transform bulletT = bulletSpawnPointAlt.transform;
            Vector3 localPosition = bulletT.localPosition;
            Vector3 localScale = bulletT.localScale;
            Quaternion localRotation = bulletT.localRotation;

            bulletT.parent = gunBone.transform;
            bulletT.localPosition = localPosition;
            bulletT.localScale = localScale;
            bulletT.localRotation = localRotation;

            bulletSpawnPointAlt.name = "bulletSpawnPointAlt";
        }
	}

	// Use this for initialization
	public void Start()
	{
		audioSource = gameObject.SafeComponent<AudioSource>();
		// A continuous ray uses one instantiated bullet, parented to the spawn point and reused
		// for every shot. This needs the bulletSpawnPoint built in Awake.
		if (_continousRay)
		{
			bullet = (GameObject) Instantiate(bullet);
			bullet.transform.parent = bulletSpawnPoint.transform;
			bullet.transform.localPosition = Vector3.zero;
			bullet.transform.position = Vector3.zero;
		}
		if (dynamicNode == null)
		{
			dynamicNode = GameObject.Find("Dynamic").transform;
		}

		// Re-finds the spawn points by the names set in Awake; either one stays null when its
		// prefab was not set.
		bulletSpawnPoint = gameObject.FindGameObjectWithNameInChilds("bulletSpawnPoint");
        bulletSpawnPointAlt = gameObject.FindGameObjectWithNameInChilds("bulletSpawnPointAlt");
        muzzleFlash = gameObject.GetComponent<Fx_MuzzleFlash>();

		// Seconds between shots; for example, 10 shots per second give 0.1. AddShootDelayAction
		// recomputes it only when it is zero or less.
		shootingTime = 1f/ShotsPerSecond;

		shootNotification = gameObject.GetComponentInChildren<ShootNotificationSetter>();

		RegisterEvents();
	}

	public void OnDestroy()
	{
		UnregisterEvents();
		dynamicNode = null;
	}

	public void RegisterEvents()
	{
		// Every endBulletAnimation event reaches MissNearbyHitAction, which turns an upcoming
		// planned hit into a miss.
		EvtBase<EvtDelegate>.Register("endBulletAnimation", MissNearbyHitAction);
	}

	public void UnregisterEvents()
	{
		EvtBase<EvtDelegate>.Unregister("endBulletAnimation", MissNearbyHitAction);
	}

	#endregion

    /// <summary>
    /// Accepts an index into CustomEnemyTargets.targets only when it is in range and both its
    /// target and its aimPosition are set. Otherwise it logs an error and keeps the current target.
    /// </summary>
    public void SetCustomTarget(int index, Vector3 aimOffset)
    {
        if (index < CustomEnemyTargets.targets.Count && index >= 0)
        {
            if (CustomEnemyTargets.targets[index].target != null && CustomEnemyTargets.targets[index].aimPosition != null)
            {
                _oponent = CustomEnemyTargets.targets[index].target;
                _oponentHead = CustomEnemyTargets.targets[index].aimPosition;
                _oponentHeadOffset = aimOffset;
                hasCustomTarget = true;
            }
            else
            {
                DDebug.LogError("Custom target " + index + " doesn't exist", LogTags.gameplay);
            }
        }
        else DDebug.LogError("Custom target " + index + " doesn't exist", LogTags.gameplay);
    }

    /// <summary>
    /// Aims at the target's own transform plus aimOffset. Since target.transform is read at once,
    /// target must not be null.
    /// </summary>
    public void SetCustomTarget(MortalGameObject target, Vector3 aimOffset)
    {
        _oponent = target;
        _oponentHead = target.transform;
        _oponentHeadOffset = aimOffset;
        hasCustomTarget = true;
    }

    /// <summary>
    /// Aims at the Camera - Main child of the object tagged oponentTag and damages that object's
    /// MortalGameObject. Both the tagged object and the child are expected to exist.
    /// </summary>
    public void ResetTarget()
    {
      	GameObject playerMain = GameObject.FindWithTag(oponentTag);
	    GameObject cameraMain = GameObjectExtensions.FindGameObjectWithNameInChilds(playerMain, "Camera - Main");
		_oponentHead = cameraMain.transform;
        _oponent = playerMain.GetComponent(typeof(MortalGameObject)) as MortalGameObject;
        _oponentHeadOffset = Vector3.zero;
        hasCustomTarget = false;
    }
	
	#region Start/Stop 

	/// <summary>
	/// Marks shooting as started and advances past the current entry with startShooting set, which
	/// is what lets playback leave an idle entry. A looping shoot sound, used when
	/// shootSoundIsSingle is false, starts here and runs until StopShooting.
	/// </summary>
	public void StartShooting()
	{
		started = true;
		TryToSetNextAction(true);

        if (this != null && gameObject != null && weaponSounds != null)
        {
            if (weaponSounds.shootSounds != null && weaponSounds.shootSounds.Length > 0 && !weaponSounds.shootSoundIsSingle)
            {
                AudioClip sound = weaponSounds.shootSounds[Random.Range(0, weaponSounds.shootSounds.Length)];
                if (sound != null)
                {
                    audioSource.clip = sound;
                    audioSource.Play();
                }
            }
		}
    }
	
	/// <summary>
	/// Plays an echo only if shooting was running, and leaves the reload animation alone. A living
	/// enemy then jumps to the next idle entry, while a dead or missing one has its whole timeline
	/// cleared. Finally the looping shoot sound is stopped.
	/// </summary>
	public void StopShooting()
	{
        if (started && weaponSounds != null && weaponSounds.echoSounds != null && weaponSounds.echoSounds.Length > 0 && audioSource != null)
        {
            AudioClip sound = weaponSounds.echoSounds[Random.Range(0, weaponSounds.echoSounds.Length)];
            if (sound != null)
            {
                audioSource.PlayOneShot(sound);
            }
        }
		started = false;
		if (!isReloading && anim != null)
		{
			anim.stateAction = " ";
		}

		if (enemy != null && enemy.alive)
		{
			SetNextActionIdle();
		}
		else
		{
			RemoveShootingActions();
		}

		if (weaponSounds != null && weaponSounds.shootSounds != null && weaponSounds.shootSounds.Length > 0 && !weaponSounds.shootSoundIsSingle && audioSource != null)
		{
			audioSource.Stop();
		}
	}
	
	#endregion

	#region Action generation

	/// <summary>
	/// Appends an idle stretch. Playback holds at it until StartShooting runs, or SetNextActionIdle
	/// jumps to it.
	/// </summary>
	public void AddOtherActivities(float period)
	{
		AddToActionsList(EnemyShootingActionType.NOT_SHOOTING, period);
		totalTime += period;
	}

	/// <summary>
	/// Appends one block: a 0.1 s aim step, then on each loop a zero-length shot entry followed by
	/// one timed step. That step is a reload if due, else a taunt, a series pause, or the normal
	/// shot gap. The last step is cut by the overshoot. For example, period 0.35 with 0.1 s gaps
	/// reaches about 0.4 after three gaps, so the last gap becomes 0.05.
	/// </summary>
	public void AddShootingActions(float period)
	{
		float timePassed = 0;
		float serieTimePassed = 0;

		// A fresh block after a reset picks its first-hit time from the start window and starts
		// counting from zero.
		if (_timeSinceHit < 0)
		{
            _beforeFirstHit = true;
            nextHitTime = Random.Range(StartHitMin, StartHitMax);
			_timeSinceHit = 0;
		}

		// A period of -1 turns on endless shooting; every period is capped at 25 s.
		if (period == -1)
		{
			endlessShooting = true;
            period = endlessShootingPeriods;
		}
        period = Mathf.Min(period, endlessShootingPeriods);
		float startingShootDelay = AddStartingShootDelayAction();
		timePassed += startingShootDelay;
		serieTimePassed += startingShootDelay;
		totalTime += startingShootDelay;

		while (timePassed < period)
		{
			AddShootAction();

			float actionDuration;
			
			// reload
			if ((actionDuration = AddReloadAction()) > 0)
			{
				timePassed += actionDuration;
				totalTime += actionDuration;
			}
			// taunt
			else if ((enemy.type != Enemy.Type.ally) && (actionDuration = AddTauntAction()) > 0)
			{
				timePassed += actionDuration;
				totalTime += actionDuration;
			}
			// delay between series
			else if (shootingMode == ShootingMode.series && serieTimePassed > SerieDuration)
			{
				actionDuration = AddSerieDelayAction();
				timePassed += actionDuration;
				totalTime += actionDuration;
				serieTimePassed = 0;
			}
			// shoot
			else
			{
				actionDuration = AddShootDelayAction();
				timePassed += actionDuration;
				serieTimePassed += actionDuration;
				totalTime += actionDuration;
			}
		}
		// The aim step guarantees the list is non-empty here, so the last entry always exists to
		// absorb the overshoot.
		shootingActions[shootingActions.Count - 1].duration -= timePassed - period;
		totalTime -= timePassed - period;
	}

    /// <summary>
    /// Keeps _timeSinceHit in step with the plan. A hit resets it to zero. Idle time adds to it
    /// only once it is 0 or more, so the -1 marker survives idle entries before shooting. Every
    /// other entry adds its duration.
    /// </summary>
    private void AddToActionsList(EnemyShootingActionType actionType, float period)
	{
        if (actionType == EnemyShootingActionType.SHOOT_AND_HIT)
	    {
            _timeSinceHit = 0;
	    }
	    else if (actionType == EnemyShootingActionType.NOT_SHOOTING)
	    {
            if (_timeSinceHit >= 0)
            {
                _timeSinceHit += period;
            }
	    }
	    else
	    {
	        _timeSinceHit += period;
	    }

        shootingActions.Add(new EnemyShootingAction(actionType, period));
	}

	/// <summary>
	/// True when adding actionDuration would push the time since the last hit past the active
	/// window's maximum. For example, 2.5 s since a hit plus a 3 s reload passes against
	/// ContinueHitMax 10, but 8 + 3 fails. Reloads and taunts are refused in that case so the next
	/// hit is not delayed past the window.
	/// </summary>
	private bool CanActionDisturbShootingTimes(float actionDuration)
    {
        if (_timeSinceHit + actionDuration > (_beforeFirstHit ? StartHitMax : ContinueHitMax))
	    {
                return true;
	    }
	    return false;
	}


    /// <summary>
    /// Добавляет в следующее действие выстрел или мимо или в цель, если выстрел в цель, то действие в цель.
    /// </summary>
    /// <returns>true - если действие - в цель, false - если действие - мимо</returns>
	private bool AddShootAction()
	{
		if (_timeSinceHit > nextHitTime) // Добавить выстрел в цель
		{
            AddToActionsList(EnemyShootingActionType.SHOOT_AND_HIT, 0);
            // Later hits draw their gap from the continue window, for example 3 to 10 s with the
            // defaults.
            nextHitTime = Random.Range(ContinueHitMin, ContinueHitMax);
            _beforeFirstHit = false;
			return true;
		}
        AddToActionsList(EnemyShootingActionType.SHOOT_AND_MISS, 0);
		return false;
	}

	/// <summary>
	/// Only endless shooting with a taunt animation can taunt. The taunt length is checked against
	/// the hit window before the counter moves, so a refused taunt does not count down.
	/// </summary>
	private float AddTauntAction()
	{
		if (enemyHitting != null && endlessShooting && enemyHitting.HasTauntAnimation)
		{
			float actionDuration = enemyHitting.CurrentTauntVariantAnimDuration;
            if (CanActionDisturbShootingTimes(actionDuration))
                return 0;
            tauntCounter--;
			if (tauntCounter < 0)
			{
				AddToActionsList(EnemyShootingActionType.TAUNT, actionDuration);
				tauntCounter = Random.Range(tauntFrequencyMin, tauntFrequencyMax);
				return actionDuration;
			}			
		}
		return 0;
	}
	
	/// <summary>
	/// Counts one shot per call while reloading is enabled. A reload that would delay the next hit
	/// is refused before counting, so that shot is not counted. With magCapacity 10, the tenth
	/// counted shot adds a RELOAD of ReloadingDuration and resets the count.
	/// </summary>
	private float AddReloadAction()
	{
        if (!reloadingEnabled)
            return 0;
        if (CanActionDisturbShootingTimes(ReloadingDuration))
            return 0;
	    firedShoots++;
	    if (firedShoots >= magCapacity)
	    {
	        firedShoots = 0;
            AddToActionsList(EnemyShootingActionType.RELOAD, ReloadingDuration);
            return ReloadingDuration;
	    }
		return 0;
	}
	
	/// <summary>
	/// shootingTime is zero after RemoveShootingActions, so the rate is taken again from
	/// ShotsPerSecond for the next block.
	/// </summary>
	private float AddShootDelayAction()
	{
		// shoot and wait for set shoot time
		if (shootingTime <= 0)
		{
			shootingTime = 1f/ShotsPerSecond;
		}
        AddToActionsList(EnemyShootingActionType.WAIT_FOR_SHOOT, shootingTime);
        return shootingTime;
	}
	

	/// <summary>
	/// Every block begins with this fixed 0.1 s aim step; playing it back starts the shoot
	/// animation.
	/// </summary>
	private float AddStartingShootDelayAction()
	{
        const float aimTime = 0.1f;
        AddToActionsList(EnemyShootingActionType.WAIT_FOR_AIM, aimTime);
        return aimTime; 
	}

	private float AddSerieDelayAction()
	{
		AddToActionsList(EnemyShootingActionType.SERIE_DELAY, DelayBetweenSeries);
		return DelayBetweenSeries;
	}

	/// <summary>
	/// Returns the component to its state before any planning: empty timeline, no current entry, -1
	/// markers for _timeSinceHit, nextHitTime and predictedHitTime, and cleared reload and throw
	/// flags. endlessShooting and the target are left as they are.
	/// </summary>
	private void RemoveShootingActions()
	{
		currentShootingAction = null;
		shootingActions.RemoveRange(0, shootingActions.Count);
		firedShoots = 0;
		shootingTime = 0;
		currentShootingActionNumber = 0;
		currentShootingActionDuration = 0;
		_timeSinceHit = -1;
		totalTime = 0;
		totalTimeLapsed = 0;
		predictedHitTime = -1;
		started = false;
		_isReloading = false;
		_isThrowing = false;
		nextHitTime = -1;
        _beforeFirstHit = true;
	}

	#endregion
	
	#region  Shooting management

	/// <summary>
	/// Updates the aim warning unless it is disabled. A dead enemy reports enemyKilled. With a
	/// custom target the marker is switched off, and it still receives the time left when that
	/// target has health. Otherwise it receives predictedHitTime.
	/// </summary>
	private void RefreshText()
	{
		if (shootNotification && !dontShowShootNotification)
		{
			if (enemy.alive)
			{
                if (hasCustomTarget)
                {
                    if (_oponent.Health < Mathf.Epsilon)
                    {
                        shootNotification.shootNotificationActive = false;
                    }
                    else
                    {
                        shootNotification.shootNotificationActive = false;
                        shootNotification.timeLeft(predictedHitTime);
                    }
                }
                else
                {
                    shootNotification.timeLeft(predictedHitTime);
                }
			}
			else
			{
				shootNotification.enemyKilled();
			}
		}
	}

	/// <summary>
	/// An out-of-range number is logged and ignored, leaving the current entry unchanged.
	/// </summary>
	private void SetShootingAction(int actionNumber)
	{
		if (actionNumber >= shootingActions.Count)
		{
			DDebug.LogError("Action number out of range!" + actionNumber + " / " + shootingActions.Count, LogTags.defaultTag);
			return;
		}
		currentShootingAction = shootingActions[actionNumber];
		currentShootingActionDuration = currentShootingAction.duration;
		ApplyCurrentAction();
	}

	/// <summary>
	/// Moves to the next entry unless that entry is idle, or unless the current entry is idle and
	/// startShooting is false, so an idle entry holds playback until StartShooting. At the end of
	/// an endless timeline it appends another 25 s block and retries; a finite timeline simply
	/// stays on its last entry.
	/// </summary>
	private void TryToSetNextAction(bool startShooting = false)
	{
		if ((currentShootingActionNumber + 1) < shootingActions.Count)
		{
			EnemyShootingAction nextAction = shootingActions[currentShootingActionNumber + 1];
            if (nextAction.type != EnemyShootingActionType.NOT_SHOOTING)
			{
				if (startShooting || (currentShootingAction != null && currentShootingAction.type != EnemyShootingActionType.NOT_SHOOTING))
				{
					SetShootingAction(++currentShootingActionNumber);
				}
			}
		}
		else if (endlessShooting && (currentShootingActionNumber + 3) > shootingActions.Count)
		{
			AddShootingActions(endlessShootingPeriods);
			TryToSetNextAction(startShooting);
		}
	}

	/// <summary>
	/// Does nothing when the timeline is empty or the current entry is already idle. Otherwise it
	/// skips forward to the next idle entry, without applying the entries it passes, and plays that
	/// entry.
	/// </summary>
	private void SetNextActionIdle()
	{
        if (shootingActions.Count == 0 || shootingActions[currentShootingActionNumber].type == EnemyShootingActionType.NOT_SHOOTING)
			return;

	    while (currentShootingActionNumber+1 < shootingActions.Count)
	    {
	        EnemyShootingAction nextAction = shootingActions[++currentShootingActionNumber];

            if (nextAction.type == EnemyShootingActionType.NOT_SHOOTING)
	        {
	            currentShootingAction = shootingActions[currentShootingActionNumber];
	            currentShootingActionDuration = currentShootingAction.duration;
	            ApplyCurrentAction();
                return;
	        }
	    }

	    // With no idle entry ahead, the last entry is retyped to NOT_SHOOTING and given about 1e8
	    // seconds, so Update does not advance past it on its own.
	    currentShootingAction = shootingActions[currentShootingActionNumber];
        currentShootingAction.type = EnemyShootingActionType.NOT_SHOOTING;
	    currentShootingActionDuration = 100000000f; // may play endlessly
        ApplyCurrentAction();
	}

	/// <summary>
	/// Starts the effect of the entry just selected; WAIT_FOR_SHOOT and NOT_SHOOTING have no effect
	/// of their own. Every path ends in PredictHit, so the warning is refreshed on each entry
	/// change.
	/// </summary>
	private void ApplyCurrentAction()
	{
		switch (currentShootingAction.type)
		{
            case (EnemyShootingActionType.SHOOT_AND_HIT):
                EmitBullet(shouldHit:true);
				break;
            case (EnemyShootingActionType.SHOOT_AND_MISS):
                EmitBullet(shouldHit:false);
				break;
			case (EnemyShootingActionType.RELOAD):
				if (reloadingEnabled)
				{
					ReloadWeapon();
				}
				break;
			case (EnemyShootingActionType.TAUNT):
				if (enemyHitting != null && enemyHitting.HasTauntAnimation)
				{
					enemyHitting.PlayTauntAnimation(false);
				}
                break;
			case (EnemyShootingActionType.SERIE_DELAY):
				if (enemy.isStrafeing)
				{
					PlayShootStrafe();
				}
				else
				{
					anim.stateAction = " ";
				}
				break;
			case (EnemyShootingActionType.WAIT_FOR_AIM):
				if (enemy.isStrafeing)
				{
					PlayShootStrafe();
				}
				else
				{
					anim.stateAction = "shoot";
					if (shootingMode == ShootingMode.burst)
					{
						anim.SetCurrentAnim(0.1f, false, true, false);
                    }
					else
					{
                        anim.SetCurrentAnim(0.1f, false, false, false);
					}
				}
				break;
		}
		PredictHit();
	}

	/// <summary>
	/// For endless shooting, it first appends a block when fewer than five entries remain from the
	/// current index. It then adds up the full durations from the current entry through the next
	/// SHOOT_AND_HIT. For example, a 0.1 s gap, a 0 s miss, another 0.1 s gap and then a hit give
	/// 0.2 s. Update then counts this value down each frame.
	/// </summary>
	public void PredictHit()
	{
		int actionNumber = currentShootingActionNumber;
		float period = 0;
		bool hitFound = false;
        if (endlessShooting && (currentShootingActionNumber + 5) > shootingActions.Count)
		{
            AddShootingActions(endlessShootingPeriods);
		}

		while (actionNumber < shootingActions.Count)
		{
			EnemyShootingAction action = shootingActions[actionNumber];
			period += action.duration;
            if (action.type == EnemyShootingActionType.SHOOT_AND_HIT)
			{
				hitFound = true;
				break;
			}
			actionNumber++;
		}
		if (hitFound)
		{
			predictedHitTime = period;
		}
		else
		{
			predictedHitTime = -1;
		}
		RefreshText();
	}

	/// <summary>
	/// Turns the first planned hit found from the current entry into a miss. The search stops once
	/// the summed durations exceed 5 s, because the sum starts at -1 and the loop breaks past 4. It
	/// also restarts damageTakenTimer, so normal shots are forced to miss for ContinueHitMin
	/// seconds, and then refreshes the prediction.
	/// </summary>
	public void MissNearbyHitAction()
	{
		// Unity's overloaded == makes a destroyed component compare equal to null, so a late event
		// does nothing.
		if (this == null)
		{
			return;
		}

        int actionNumber = currentShootingActionNumber;
		float period = -1;
		while (actionNumber < shootingActions.Count)
		{
			EnemyShootingAction action = shootingActions[actionNumber];
            if (action.type == EnemyShootingActionType.SHOOT_AND_HIT)
			{
                action.type = EnemyShootingActionType.SHOOT_AND_MISS;
				break;
			}

		    period += action.duration;
			actionNumber++;

		    // not any hit
            if (period > 4)
		        break;
		}
		damageTakenTimer = Time.time;
		PredictHit();
		RefreshText();
	}
	
	#endregion

	/// <summary>
	/// A paused enemy freezes the timeline, and a dead one only clears the warning. The first frame
	/// with a planned timeline selects entry 0 and returns without counting down. After that, once
	/// the current time reaches zero or less, TryToSetNextAction is retried every frame until an
	/// entry is selected, and the remaining time keeps falling meanwhile.
	/// </summary>
	public void Update()
	{
		if (enemy.IsPaused)
		{
			return;
		}

        if (!enemy.alive)
        {
            predictedHitTime = -1;
            RefreshText();
            return;
        }

		if (currentShootingAction == null && shootingActions.Count > 0)
		{
            currentShootingActionNumber = 0;
            SetShootingAction(currentShootingActionNumber);
            return;
		}
		else if (currentShootingActionDuration <= 0)
		{
			TryToSetNextAction();
		}
		currentShootingActionDuration -= Time.deltaTime;
		totalTimeLapsed += Time.deltaTime;
		predictedHitTime -= Time.deltaTime;
		
		RefreshText();
	}

	/// <summary>
	/// shouldHit is overridden first: AlwaysHitTheTarget forces a hit; otherwise normal guns miss
	/// while fewer than ContinueHitMin seconds have passed since damageTakenTimer. Nothing fires
	/// during a throw, and throwers skip misses entirely, so only their hits produce a projectile.
	/// </summary>
	private void EmitBullet(bool shouldHit)
	{
        if (AlwaysHitTheTarget)
        {
            shouldHit = true;
        }
        else if (!grenadeThrower && !bazookaThrower && Time.time - damageTakenTimer < ContinueHitMin)
        {
            shouldHit = false;
        }
		if (isThrowing)
		{
			return;
		}
		if (!shouldHit && (bazookaThrower || grenadeThrower))
		{
			return;
		}
		if (bullet != null)
		{
			if (muzzleFlash)
			{
				muzzleFlash.StartSingleShoot();
			}
            // Sniper animations outside pvp_sniper missions lower the aim by 0.3 units and get no
            // spread; all other shots add up to spread on each axis.
            Vector3 oponentHeadPosition = _oponentHead.position + _oponentHeadOffset;
			if (anim.stateKind == "sniper" && ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper)
			{
				oponentHeadPosition -= Vector3.up * 0.3f;
			}
			else
			{
				oponentHeadPosition += new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread), Random.Range(-spread, spread));
			}
			// The tween ends 3 units past the aim point along the shot direction. The flight time
			// uses the distance to the aim point divided by the bulletVelocity field rather than
			// BulletVelocity; for example, 20 units at 40 gives 0.5 s.
			Vector3 lengthVector = oponentHeadPosition - bulletSpawnPoint.transform.position;
			Vector3 force = lengthVector;
			force.Normalize();
			force.Scale(Vector3.one * 3);

			float time = lengthVector.magnitude / bulletVelocity;
			// A miss carries zero damage; a hit's damage is read from Damage at this moment.
			float damage = shouldHit ? Damage : 0;
			Enemy enemy = gameObject.GetComponent<Enemy>();

			// Throwers play the throw animation for throwTime. One delayed call clears the
			// throwing state 0.2 s before the animation ends. The other, after grenadeThrowDelay,
			// spawns the projectile, or two projectiles at random 0 to 0.3 s offsets when an
			// alternate spawn point exists. Both calls are stored on the enemy and removed again
			// when they run. The arc uses time and lengthVector as measured here.
			if (grenadeThrower || bazookaThrower)
			{
				anim.stateAction = "throwItem";
				anim.SetCurrentLength(throwTime);
				anim.SetCurrentAnim(0.3f, false, false, false);
				_isThrowing = true;

				List<Action> actions = new List<Action>(2);
				actions.Add(Delayed.Call(throwTime - 0.2f, delegate()
				                                           {
					enemy.GrenadeThrowSound();
					anim.stateAction = " ";
					_isThrowing = false;
					enemy.RemoveAction(actions[0]);
				}, gameObject));

				actions.Add(Delayed.Call(grenadeThrowDelay, delegate()
				                            {
				    // для одного спавн пойнта
				    if (bulletSpawnPointAlt == null)
				    {
				        InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPoint);
                        return;
				    }

				    // для двух спавнпойнтов
				    Delayed.Call(Random.value * 0.3f, delegate()
				    {
				        InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPoint);
				    }, gameObject);
				    Delayed.Call(Random.value * 0.3f, delegate()
				    {
				        InstantiateGrenadeOrRpgMissle(time, lengthVector, actions, bulletSpawnPointAlt);
				    }, gameObject);
				}, gameObject));

				enemy.StoreAction(actions[0]);
				enemy.StoreAction(actions[1]);

                // After 0.25 s the kamikaze disables its components and moves far out of view, and
                // it is destroyed after 2 s.
                if (kamikaze)
                {
                    // kamikaze zombie hides
                    Delayed.Call(0.25f, delegate() 
                                                    {
                        GetComponent<Enemy>().enabled = false;
                        GetComponent<SimpleHitController>().enabled = false;
                        GetComponent<AnimationStateController>().enabled = false;
                        GetComponent<Animation>().enabled = false;
                        this.enabled = false;
                        transform.position = new Vector3(-1000000f, 1000000f, -1000000f);
                    }, gameObject);
                    Delayed.Call(2f, delegate()
                    {
                        Destroy(gameObject);
                    }, gameObject);
                }
			}
			else
			{
				// Single-shot sounds play once per shot; the looping kind was already started in
				// StartShooting.
				if (this != null && gameObject != null && audioSource != null && weaponSounds != null)
				{
					if (weaponSounds.shootSounds.Length > 0 && weaponSounds.shootSoundIsSingle)
					{
						AudioClip sound = weaponSounds.shootSounds[Random.Range(0, weaponSounds.shootSounds.Length)];
						if (sound != null)
						{
							audioSource.PlayOneShot(sound);
						}
					}
				}
				if (enemy.isStrafeing)
				{
					PlayShootStrafe();
				}
				else
				{
					anim.stateAction = "shoot";
					if (shootingMode == ShootingMode.burst)
					{
						anim.SetCurrentAnim(0.1f, false, true, false);
					}
					else
					{
						anim.SetCurrentAnim(0.1f, false, false, false);
					}
				}
				// param carries the hit decision, the damage and the bullet object or objects to
				// MakeHitAndRemove.
				Hashtable param = new Hashtable();
				param.Add("shouldHit", shouldHit);
				param.Add("damage", damage);
				// The continuous ray replays its particle system from the spawn point toward the
				// aim, and the particle duration replaces the flight time.
				if (_continousRay)
				{
					bullet.transform.position = bulletSpawnPoint.transform.position;
					bullet.transform.LookAt(oponentHeadPosition);
					ParticleSystem continuousRayPs = bullet.GetComponent<ParticleSystem>();
					time = continuousRayPs.duration;
					continuousRayPs.Play();
					param.Add("bullet", bullet);
				}
				else if (bulletsPerShoot == 1)
				{
                    // A single pooled bullet is placed at the spawn point and tweened over the
                    // flight time.
                    Transform bulletInstance = BulletsPool.instance.GetEnemyBullet();

					bulletInstance.position = bulletSpawnPoint.transform.position;
					bulletInstance.LookAt(oponentHeadPosition);
					LeanTween.move(bulletInstance.gameObject, oponentHeadPosition + force, time);
					param.Add("bullet", bulletInstance);
				}
				else if (bulletsPerShoot > 1)
				{
					// All bullets start at the same spawn point. The first flies to the aim
					// computed above, and each later one to a freshly spread point around the
					// target.
					Transform[] bullets = new Transform[bulletsPerShoot];
					for (int i = 0; i < bulletsPerShoot; i++)
					{
                        bullets[i] = BulletsPool.instance.GetEnemyBullet();

					    bullets[i].position = bulletSpawnPoint.transform.position;
						bullets[i].LookAt(oponentHeadPosition);
						LeanTween.move(bullets[i].gameObject, oponentHeadPosition + force, time);
						oponentHeadPosition = _oponentHead.position + _oponentHeadOffset + new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread),
							Random.Range(-spread, spread));
					}
					param.Add("bullet", bullets);
				}
				param.Add("sourcePosition", gameObject.transform.position);
				// Damage lands when the flight time ends, not on any collision. If bulletsPerShoot
				// is below 1 and there is no continuous ray, no bullet is shown but this delayed
				// hit still runs.
				Delayed.Call(time, delegate()
				{
					MakeHitAndRemove(param);
				}, gameObject);
			}
		}
	}

    /// <summary>
    /// Spawns one grenade or rocket at the given spawn point under dynamicNode and sets up its
    /// GrenadeExplosion with the flight time. It then starts a Sequence that moves the projectile
    /// and explodes it at the end. Rockets also receive the aim transform and offset as their
    /// target.
    /// </summary>
    private void InstantiateGrenadeOrRpgMissle(float time, Vector3 lengthVector, List<Action> actions, GameObject bulletSpawnPoint)
    {
            GameObject bulletInstance = (GameObject) Instantiate(bullet);
            Destroy(bulletInstance, bulletDestroyTime);

            bulletInstance.transform.position = bulletSpawnPoint.transform.position;
            bulletInstance.transform.parent = dynamicNode;
            bulletInstance.transform.LookAt(_oponentHead.position + _oponentHeadOffset);
            GrenadeExplosion grenade = bulletInstance.GetComponent<GrenadeExplosion>();
            grenade.wave = enemy.wave();
            grenade.duration = time;
            grenade.StartCounting();
            if (bazookaThrower)
            {
                enemy.BazookaLaunchSound();
                grenade.target = _oponentHead;
                grenade.targetOffset = _oponentHeadOffset;
            }

            Sequence sequence = new Sequence();

            // An angle strictly between -1 and 1 means a direct flight: MoveTowards follows the
            // aim transform, lifted by Vector3.up for custom targets.
            if (grenadeAngle > -1 && grenadeAngle < 1)
            {
                MoveTowards mt = new MoveTowards(_oponentHead, time, hasCustomTarget ? Vector3.up : Vector3.zero);
                sequence.AddAction(mt);
            }
            else
            {
                // The path is shortened by 1.5 units while keeping the full height difference,
                // then split into two halves. It rises by |half|·tan(angle) over the first half
                // and drops by the same amount over the second. For example, a level 11.5-unit
                // shot shrinks to 10, so the half is 5, and at 20° it rises about 1.82.
                float kBulletVisualHeight = 1.5f;
                float timeLength = lengthVector.magnitude;
                float verticalDifference = lengthVector.y;
                lengthVector *= (timeLength - kBulletVisualHeight) / timeLength;
                lengthVector.y = verticalDifference;
                Vector3 half = lengthVector * 0.5f;
                float moveUp = half.magnitude * Mathf.Tan(grenadeAngle / 180f * Mathf.PI);
                Vector3 bulletTrajectoryHalf1 = half;
                Vector3 bulletTrajectoryHalf2 = half;
                bulletTrajectoryHalf1.y += moveUp;
                bulletTrajectoryHalf2.y -= moveUp;

                // The first leg eases out with sin(t·π/2). The second eases in, since 1 +
                // sin((t+3)·π/2) equals 1 − cos(t·π/2). Both go from 0 to 1 over half the flight
                // time.
                MoveBy move1 = new MoveBy(bulletTrajectoryHalf1, time * 0.5f, null, timeRate =>
                {
                    return Mathf.Sin(timeRate * 0.5f * Mathf.PI);
                }, null);
                MoveBy move2 = new MoveBy(bulletTrajectoryHalf2, time * 0.5f, null, timeRate =>
                {
                    return 1 + Mathf.Sin((timeRate + 3) * 0.5f * Mathf.PI);
                }, null);
                sequence.AddAction(move1);
                sequence.AddAction(move2);
            }
            EnemyShooting _this = this;
            // Assigning to a Vector2 keeps only the x and y of the thrower's position.
            Vector2 myPosition = transform.position;
            // Runs when the flight ends. If the grenade has already exploded, only cleanup
            // happens. Otherwise the default target gets the grenade hit effect, damage and a
            // vibration, while a custom target gets the explosion and damage. Damage is read
            // through Damage at that moment.
            Call explodeCall = new Call(
                delegate()
                {
                    bool destroyedBeforeExplosion = false;
                    if (!grenade.exploded)
                    {
                        if (!hasCustomTarget)
                        {
                            _oponent.gameObject.GetComponent<Fx_GrenadeHit>().GrenadeHit();
                            _oponent.TakeDamage(Damage, myPosition);
                            Handheld.Vibrate();
                        }
                        else
                        {
                            grenade.StartExplosion();
                            _oponent.TakeDamage(Damage, myPosition);
                        }
                    }
                    else
                    {
                        destroyedBeforeExplosion = true;
                    }
                    LeanTween.cancel(bulletInstance);
                    // Remove is told whether the explosion happened in this call, and a shoot
                    // sound plays only in that case.
                    bulletInstance.GetComponent<GrenadeExplosion>().Remove(!destroyedBeforeExplosion);
                    if (!destroyedBeforeExplosion && _this != null && _this.gameObject != null 
                        && audioSource != null && _this.weaponSounds != null 
                        && _this.weaponSounds.shootSounds != null && _this.weaponSounds.shootSounds.Length > 0)
                    {
                        AudioClip sound = weaponSounds.shootSounds[Random.Range(0, weaponSounds.shootSounds.Length)];
                        if (sound != null && sound != null)
                        {
                            audioSource.PlayOneShot(sound);
                        }
                    }
                }
                );
            sequence.AddAction(explodeCall);
            sequence.Start(bulletInstance);
            grenade.scheduledExplode.Add(sequence);

            // Rotating grenades spin by a random rotation times five over the flight time; all
            // others face the target once.
            if (grenade.rotate)
            {
                Sequence rotateGrenade = new Sequence();
                RotateBy rotate = new RotateBy(Random.rotation.eulerAngles * 5, time);
                rotate.target = bulletInstance;
                rotateGrenade.AddAction(rotate);
                rotateGrenade.Start(bulletInstance);
            }
            else
            {
                bulletInstance.transform.LookAt(_oponentHead.position + _oponentHeadOffset);
            }
            // Removes the stored spawn call from the enemy now that it has run.
            enemy.RemoveAction(actions[1]);
    }

	private void PlayShootStrafe()
	{
		Enemy enemy = gameObject.GetComponent<Enemy>();
		anim.Play(enemy.shootingStrafe);
	}

	/// <summary>
	/// Applies the stored damage only for hits, and only while the opponent exists and no
	/// UberEpicBullet animation is playing; a miss deals nothing. About one call in five plays a
	/// ricochet sound, since the integer Random.Range over 0 to 5 returns 0 one time in five.
	/// </summary>
	private void MakeHitAndRemove(Hashtable hash)
	{
		bool hit = (bool) hash["shouldHit"];
		bool isDead = false;
		if (hit && _oponent != null && !UberEpicBullet.isAnimating)
		{
            isDead = _oponent.TakeDamage((float) hash["damage"], transform.position);
		}
		
		int hitSoundsCount = 5;
		if (Random.Range(0, hitSoundsCount) == 0 && this != null && gameObject != null && audioSource != null && weaponSounds != null)
		{
			if (weaponSounds.ricochetSound != null && weaponSounds.ricochetSound.Length > 0)
			{
				AudioClip sound = weaponSounds.ricochetSound[Random.Range(0, weaponSounds.ricochetSound.Length)];
				if (sound != null)
				{
					audioSource.PlayOneShot(sound);
				}
			}
		}
	}

	/// <summary>
	/// Sets the reload flag and plays the reload animation for ReloadingDuration, then clears both
	/// after that delay. While the flag is set, StopShooting leaves the reload animation running.
	/// </summary>
	private void ReloadWeapon()
	{
		_isReloading = true;
		anim.stateAction = "reload";
		anim.SetCurrentLength(ReloadingDuration);
		Delayed.Call(ReloadingDuration, StopReloading, gameObject);
	}

	private void StopReloading()
	{
		_isReloading = false;
		anim.stateAction = " ";
	}

	/// <summary>
	/// Flashes the muzzle once. It relies on Start having found an Fx_MuzzleFlash component on this
	/// object.
	/// </summary>
	public void ShowMuzzleFlash()
	{
		muzzleFlash.StartSingleShoot();
	}
}
