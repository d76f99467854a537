/*
 * Runs the player's weapon. It loads the equipped weapons and gear from the player body or from
 * asset bundles. Input calls such as shoot, reload, zoom, switch, grenade, knife, adrenaline, walk
 * and idle become timed phases, held as bit flags in one state field. Update advances at most one
 * timed phase per frame in a fixed priority order, fires while the shooting flag is set, and
 * otherwise runs one action from a first-in first-out queue that collects requests refused while
 * another action was busy. Most gear actions run as hide weapon, own animation, show weapon,
 * finish, and each step is started by Update when the previous timer runs out.
 */
using UnityEngine;
using System.Collections;
using UnityHelpers;
using System.Collections.Generic;
using System;
using System.Linq;


public class PlayerWeapon : MonoBehaviour
{
	/// <summary>
	/// Clip count written while a mega clip is active. CanShoot passes at any count during a mega
	/// clip, and the real count waits in _previousBulletsLeft until the boost ends.
	/// </summary>
	private const int INFINITY_BULLETS = 666777;

	/// <summary>
	/// Length of a zoom transition. Update clears Zooming once this much time has passed, and
	/// SetAnimation uses it as the default blend time.
	/// </summary>
	private const float AIM_ANIM_TIME = 0.1f;
	/// <summary>
	/// Durations of the hide and show phases around switching, throwing, injecting and slashing.
	/// MoveWeaponDown and MoveWeaponUp also pass them as animation length and blend.
	/// </summary>
	private const float WEAPON_HIDE_TIME = 0.1f;
	private const float WEAPON_SHOW_TIME = 0.1f;
	private const int CURR_WEAPON_INDEX = 0;

	/// <summary>
	/// Time after the hide phase ends before the syringe animation hands over to the show phase.
	/// </summary>
	private const float INJECTION_ANIM_TIME = 1f;

	/// <summary>
	/// Knife timeline, measured from the end of the hide phase: collider on after 0.05 s, off after
	/// 0.25 s, show phase after 0.5 s.
	/// </summary>
	private const float SLASHING_ANIM_TIME = 0.5f;
	private const float SLASHING_STAB_START = 0.05f;
	private const float SLASHING_STAB_STOP = 0.25f;

	/// <summary>
	/// Grenade timeline from the end of the hide phase: detach and throw after 0.21 s, show phase
	/// after 0.5 s.
	/// </summary>
	private const float THROW_ANIM_TIME = 0.5f;
	private const float THROW_DETACH_DELAY = 0.21f;

	/// <summary>
	/// Every member except None is a single bit, so several can be set at once in _state. IsState
	/// needs all the given bits and IsAnyState needs any one of them. Sub-flags such as
	/// Throwing_swing or Slashing_stabStarted mark steps inside their parent action.
	/// </summary>
	[Flags]
	public enum State
	{
		None = 0,
		Zooming = 1 << 1,
		Reloading = 1 << 2,
		Shooting = 1 << 4,
		Shooting_singleShot = 1 << 5,
		Switching = 1 << 6,
		Throwing = 1 << 7,
		Throwing_swing = 1 << 8,
		Injecting = 1 << 9,
		Slashing = 1 << 10,
		Slashing_stabStarted = 1 << 11,
		Slashing_stabStopped = 1 << 12,
		HidingWeapon = 1 << 13,
		ShowingWeapon = 1 << 14,
		Walking = 1 << 15,
        Idle = 1 << 16 
	}

	/// <summary>
	/// Union of all active State flags; changed only through SetState and ClearState.
	/// </summary>
	private State _state;
	public bool Initialized {
		get { return _initialized; }
	}

	/// <summary>
	/// While a mega clip is active this returns the INFINITY_BULLETS value rather than a real
	/// count.
	/// </summary>
	public int CurrentWeaponBulletsLeft
	{
		get { return _weaponry.CurrWeaponState.clipBulletsLeft; }
	}

	public int CurrentWeaponClipCapacity
	{
		get { return _weaponry.CurrWeaponItem.ClipCapacity; }
	}

	float cachedDamage = -1f;
	public float CurrentDamage
	{
		get
		{
			if (!_initialized)
			{
				return 0.0f;
			}
			// The cache is reset by Switch, SwitchTo(string) and awesome-ammo changes. A mission
			// change made after the first read is not picked up until the next
			// switch.
			if (cachedDamage > 0) return cachedDamage;
			// Worked example: recommended power 10 and weapon power 7 give step 3, so damage is 10
			// × 0.7³ = 3.43 times the multiplier. A gap of 1 is raised to 2 (10 × 0.49), and gaps
			// above 5 are capped at 0.7⁵ ≈ 0.168. A weapon stronger than recommended gets twice
			// the recommended power, with no multiplier.
			if (_weaponry.CurrWeaponItem.WeaponPower < ChallengeBalance.instance.currentMission.RecommendedWeaponPower)
			{
				float modifierStep = ChallengeBalance.instance.currentMission.RecommendedWeaponPower - _weaponry.CurrWeaponItem.WeaponPower;
				if (modifierStep > 5)
					modifierStep = 5;
				if (modifierStep == 1)
					modifierStep++;
				float dmg = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * Mathf.Pow(0.7f, modifierStep) * DamageMultiplayer;
				return cachedDamage = dmg;
			}
			else if (_weaponry.CurrWeaponItem.WeaponPower == ChallengeBalance.instance.currentMission.RecommendedWeaponPower)
			{
				return cachedDamage = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * DamageMultiplayer;
			}
			else
			{
				return cachedDamage = ChallengeBalance.instance.currentMission.RecommendedWeaponPower*2;
			}
		}
	}

	/// <summary>
	/// Base damage factor of the current weapon, scaled by the active awesome-ammo multiplier.
	/// CurrentDamage caches the product, so any change here must also reset cachedDamage, as
	/// ApplyAwesomeAmmo and the awesome-ammo expiry do.
	/// </summary>
	public float DamageMultiplayer
	{
		get
		{
			if (!_initialized)
			{
				return 0.0f;
			}

			float dmg = _weaponry.CurrWeaponItem.damage;
			if (_awesomeAmmoItem != null)
			{
				dmg *= _awesomeAmmoItem.multiplier;
			}
			return dmg;
		}
	}
	
	public float HeadshotDamageMultiplier
	{
		get { return headshotDamageMultiplier;}
	}
	
	public float LimbDamageMultiplier
	{
		get { return limbDamageMultiplier;}
	}


	public bool ContinousShooting
	{
		get { return IsState(State.Shooting); }
	}

	public bool IsInZoomMode {
		get { return _zoomMode; }
	}

	public bool IsZooming { get { return IsState(State.Zooming); } }

	public bool IsReloading
	{
		get { return IsState(State.Reloading); }
	}

	public WeaponItem CurrentWeapon
	{
		get { return _weaponry.CurrWeaponItem; }
	}

	/// <summary>
	/// Highest WeaponPower among the weapons Weaponry reports as equipped.
	/// </summary>
	public int BetterWeaponTotalPower
	{
		get
		{
			return _weaponry.AllEquippedWeaponItems.Max(weapon => weapon.WeaponPower);
		}
	}

	public WeaponSoundsSet CurrentWeaponSounds
	{
		get { return _weaponry.CurrWeaponSounds; }
	}

	/// <summary>
	/// Builds a new list on each call from _equippedWeapons, which SetCurrWeaponIndex keeps in
	/// most-recently-used order, so the current weapon comes first. Indices with no WeaponItem are
	/// skipped, and before weapons are loaded the list is empty.
	/// </summary>
	public List<WeaponItem> EquippedWeaponsInOrder
	{
		get
		{
			List<WeaponItem> orderedWeapons = new List<WeaponItem>();
			if (_weaponry != null && _equippedWeapons != null)
			{
				foreach (int weaponIndex in _equippedWeapons)
				{
					WeaponItem weaponItem = _weaponry.GetWeaponItem(weaponIndex);
					if (weaponItem != null)
					{
						orderedWeapons.Add(weaponItem);
					}
				}
			}
			return orderedWeapons;
		}
	}

	public Vector3 ZoomedOutBulletSourcePosition
	{
		get
		{
			return _weaponry.CurrWeaponBulletSource.transform.position;
		}
	}

	public BetterList<Vector3> LastBulletHitPosition
	{
		get { return _lastBulletsHitPosition; }
	}

	public BetterList<GameObject> LastBullets
	{
		get { return _lastBullets; }
	}

	public bool EnableMuzzle
	{
		set { _weaponry.CurrWeaponMuzzleFX.SetActive(value); }
	}

	public bool ShootingEnabled
	{
		get { return _shootingEnabled; }
		set { _shootingEnabled = value; }
	}

	public bool RelaodingEanabled
	{
		get { return _reloadingEnabled; }
		set { _reloadingEnabled = value; }
	}

	public bool SwitchingEnabled
	{
		get { return _switchingEnabled; }
		set { _switchingEnabled = value; }
	}

	public bool ZoomingEnabled
	{
		get { return _zoomingEnabled; }
		set { _zoomingEnabled = value; }
	}


	/// <summary>
	/// True with bullets left in the clip, or at any count while a mega clip is active;
	/// ShootingEnabled gates both cases.
	/// </summary>
	public bool CanShoot
	{
		get
		{
			return _shootingEnabled &&
				(_weaponry.CurrWeaponState.clipBulletsLeft > 0 ||
				_megaClipItem != null);
		}
	}


	/// <summary>
	/// Read through HeadshotDamageMultiplier and LimbDamageMultiplier; this class never applies
	/// them to damage itself.
	/// </summary>
	[SerializeField] private float headshotDamageMultiplier = 2f;
	[SerializeField] private float limbDamageMultiplier = 0.5f;

	/// <summary>
	/// Per-action timers. Each is reset to zero when its action starts and advanced only by its own
	/// branch in Update.
	/// </summary>
	private float _timeSinceReloadStart;
	private float _timeSinceZoomingStart;
	private float _timeSinceThrowingStart;
	private float _timeSinceUsingSyrineStart;
	private float _timeSinceUsingKnifeStart;
	private float _timeSinceWeaponHideStart;
	private float _timeSinceWeaponShowStart;

	/// <summary>
	/// Counts down between shots. Shoot sets it to the weapon's shootDelay and Update lowers it on
	/// every unpaused frame while it is positive.
	/// </summary>
	private float _timeLeftToNextShot;

	/// <summary>
	/// Seconds each boost has run. They advance only while shooting is enabled and boosts are not
	/// paused.
	/// </summary>
	private float _megaClipElapsed;
	private float _awesomeAmmoElapsed;

	[SerializeField] private CameraZoomController cameraZoomController;
	[SerializeField] private GameObject playerBody;

	[SerializeField] private Camera playerCamera;

	private AnimationStateController _animationController;
	private Fx_MuzzleFlash _muzzleFlash;
	private CameraRecoil _cameraRecoil;

	[SerializeField] private GameObject aimSign;
	private AimingUpgradeSet _aimSignComponent;

	private ScoreManager _scoreManager;
	private AudioSource _audioSource;
	private PlayerManager _playerManager;

	private Transform _playerCameraTransform;

	[SerializeField] private PlayerSoundSet playerSoundSet;

	[SerializeField] private GameObject grenadePrefab;
	[SerializeField] private GameObject grenadeBone;


	[SerializeField] private GameObject adrenalineRenderer;
	[SerializeField] private GameObject knifeRenderer;
	[SerializeField] private GameObject knifeCollider;

	[SerializeField]
	[Tooltip("Gears permamently added to Majors rig")]
	private GearItem[] bakedInGears;

	private IProjectileEmitter _projectileEmitter;

	private Sequence _shotFinishDelayedCall;
	private Sequence _reloadSoundDelayedCall;

	private AwesomeAmmoItem _awesomeAmmoItem;
	private MegaClipItem _megaClipItem;
	private WeaponItem _currWeaponSettings;
	/// <summary>
	/// Real clip count saved when a mega clip starts. It is restored when the boost ends and
	/// swapped between weapons during a switch.
	/// </summary>
	private int _previousBulletsLeft;

	private bool _targetingEnemy;
	private bool _zoomMode;
	/// <summary>
	/// Set when the current weapon has a special controller. That controller then gets shoot,
	/// reload, hide and show notices and can hold back automatic shots.
	/// </summary>
	private bool _isCurrentWeaponSpecial;

	private BulletTimeItem _bulletTimeItem;
	private GearItem _grenadeItem;
	private GearItem _knifeItem;

	private GameObject _majorHands;

	private bool _isLoopedShootSound;

	/// <summary>
	/// Becomes true only at the end of Initialize, after the gear objects are loaded. Until then
	/// Update returns early and most public calls do nothing or return false.
	/// </summary>
	bool _initialized;

	/// <summary>
	/// Guards SetEquippedWeapons so weapons are loaded only once per instance.
	/// </summary>
	private bool _areWeaponsLoaded;

	/// <summary>
	/// Reload duration copied from the weapon when a reload starts. The reload timer and the
	/// half-done check compare against the value that was in force at that start.
	/// </summary>
	private float _currWeaponCooldown;
	private float _currWeaponAccuracy;

	private int _enemyLayerMask;
	private bool _infiniteAmmo;


	private Weaponry _weaponry;
	/// <summary>
	/// Weapon indices in most-recently-used order: index 0 is the current weapon and index 1 is the
	/// one Switch goes to.
	/// </summary>
	private List<int> _equippedWeapons;

	/// <summary>
	/// Deferred actions. EnqueueAction inserts at the front and ExecuteEncueuedAction takes from
	/// the back, so they run first-in first-out, and no action appears twice.
	/// </summary>
	private List<State> _actionsQueue;

	#region EditModeProperties
	private bool _zoomingEnabled = true;
	private bool _shootingEnabled = true;
	private bool _reloadingEnabled = true;
	private bool _switchingEnabled = true;

	private bool _deadlyWeaponsEnabled = true;

	/// <summary>
	/// Starts true, so the weapon and hands stay hidden until the MakeWeaponsAndHandVisible event
	/// arrives.
	/// </summary>
	private bool _isMajorHidden = true;
	#endregion

	#region WeaponVars
	/// <summary>
	/// Target of the latest switch request, kept so a queued or running switch uses the newest
	/// choice; -1 until the first request.
	/// </summary>
	private int _switchingToIndex = -1;
	#endregion

	#region MonoBehaviourMethods

	/// <summary>
	/// Caches components and singletons, and sets the static EnemyHitHelpers references to the
	/// camera, the blood decals and this weapon. It also picks the grenade and knife items out of
	/// the baked-in gears, registers events and hides the gear renderers.
	/// </summary>
	public void Awake()
	{
		CheckInspectorReferences();

		_audioSource = gameObject.SafeComponent<AudioSource>();
		_aimSignComponent = aimSign.GetComponent<AimingUpgradeSet>();
		_muzzleFlash = gameObject.GetComponent<Fx_MuzzleFlash>();
		_cameraRecoil = GetComponent<CameraRecoil>();
		_cameraRecoil.enabled = true;
		_scoreManager = ScoreManager.Instance;
		_animationController = playerBody.GetComponent<AnimationStateController>();
		_playerManager = PlayerManager.instance;

		_playerCameraTransform = playerCamera.transform;
		_projectileEmitter = GetComponent<IProjectileEmitter>();

		CheckCachedComponents();
		_actionsQueue = new List<State>();

		_enemyLayerMask = LayerMask.GetMask("Enemies");
		EnemyHitHelpers.playerCamera = playerCamera;
		EnemyHitHelpers.bloodDecals = gameObject.GetComponent<BloodDecals>();
		EnemyHitHelpers.playerWeapon = this;

		foreach (GearItem gearItem in bakedInGears)
		{
			// Matches names without regard to case; a later gear whose name also matches replaces
			// the earlier one.
			if (gearItem.gearName.ToLower().Contains("grenade")) _grenadeItem = gearItem;
			if (gearItem.gearName.ToLower().Contains("knife")) _knifeItem = gearItem;
		}

		RegisterEvents();
		// Hands start hidden to match _isMajorHidden starting true.
		MakeHandsInvisible();

		adrenalineRenderer.SetActive(false);
		knifeRenderer.SetActive(false);
		knifeCollider.SetActive(false);
	}

	private void Start()
	{
		_projectileEmitter.SetSounds(playerSoundSet);
		// Bullets are tagged with the local social user's name as their owner.
		_projectileEmitter.SetOwnerID(UnityEngine.Social.localUser.userName);
		// The saved slots' weapons with their skins; a weapon trial's briefing equips its own.
		if (ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.weaponTrial)
		{
			List<WeaponItem> weapons = EquipmentManager.Instance.GetEquippedWeapons();
			// Skins are resolved per weapon and passed in the same order, so index i of both lists
			// refers to the same weapon.
			SetEquippedWeapons(weapons, weapons.ConvertAll(PersistentDataAccessors.GetEquippedSkinItem));
		}
	}

	/// <summary>
	/// Aborts the pending shot-end and reload-sound delayed calls so they cannot run on a destroyed
	/// object, then releases Weaponry's objects.
	/// </summary>
	private void OnDestroy()
	{
		UnregisterEvents();
		CancelStopShootingAnimation();
		StopShootingSound();
		CancelReloadSound();
		if (_weaponry != null)
		{
			_weaponry.Destroy();
		}
		_initialized = false;
	}

	public void RemoveGearObjectsData()
	{
		_gearObjectsData.Clear();
	}

	/// <summary>
	/// Runs once, from OnGearObjectsAquired. It makes Weaponry's current weapon current here too,
	/// which moves it to the front of _equippedWeapons, sets the muzzle effect and blends to idle
	/// over 0.3 s. Setting _initialized last switches everything else on.
	/// </summary>
	private void Initialize()
	{
		SetCurrWeaponIndex(_weaponry.CurrWeaponIndex);
		UpdateMuzzleFlash();
		SetIdle(0.3f , -1 , false );
		_initialized = true;
	}

	/// <summary>
	/// Each frame the boost timers and shot cooldown tick and the aim ray is tested for enemies.
	/// Then exactly one branch of the else-if chain runs, in the priority zoom, hide, show, throw,
	/// inject, slash, reload, shoot, queue. Queued actions therefore start only on a frame where
	/// none of the earlier phases is active.
	/// </summary>
	void Update()
	{
		if (_playerManager.paused || !_initialized)
		{ 
			return;
		}
		if (_awesomeAmmoItem != null)
		{
			UpdateAwesomeAmmo();
		}
		if (_megaClipItem != null)
		{
			UpdateMegaClip();
		}
		if (_timeLeftToNextShot > 0)
		{
			_timeLeftToNextShot -= Time.deltaTime;
		}
		// Ray from the camera centre along its view, up to 200 units. Any collider stops it, and
		// only one carrying an EnemyPointer counts as an enemy.
		hitRay = new Ray(_playerCameraTransform.position, _playerCameraTransform.forward);
		isTargettingEnemy = _targetingEnemy;
		if (Physics.Raycast(hitRay, out hitInfo , 200f))
		{
			collider = hitInfo.collider.gameObject;
			enemyPointer = null;
			enemyPointer = collider.GetComponent<EnemyPointer>();
			if (enemyPointer != null)
			{
				isTargettingEnemy = true;
			}
			else
			{
				isTargettingEnemy = false;
			}
		}
		else
		{
			isTargettingEnemy = false;
		}
		// The aim sign and the TARGETTING_ENEMY event update only when the result changes, not
		// every frame.
		if (isTargettingEnemy != _targetingEnemy)
		{
			_aimSignComponent.TargetedEnemy = isTargettingEnemy ? enemyPointer.enemyPointer : (_aimSignComponent.TargetedEnemy = null);
			_targetingEnemy = isTargettingEnemy;
			Evt<bool>.Dispatch(Events.TARGETTING_ENEMY, _targetingEnemy);
		}

		// Zooming outranks everything else, so shooting and queued actions wait out the 0.1 s
		// transition.
		if ((_state & State.Zooming) == State.Zooming)
		{
			_timeSinceZoomingStart += Time.deltaTime;
			if (_timeSinceZoomingStart > AIM_ANIM_TIME)
			{
				FinishZooming();
			}
		}
		else if ((_state & State.HidingWeapon) == State.HidingWeapon)
		{
			_timeSinceWeaponHideStart += Time.deltaTime;
			if (_timeSinceWeaponHideStart >= WEAPON_HIDE_TIME)
			{
				// The hide flag is cleared before the follow-up step because MoveWeaponUp, called
				// from the switch's second phase, refuses while HidingWeapon is set.
				ClearState(State.HidingWeapon);
				// The action flag that is still set tells which action owns this hide phase. With
				// none set, the weapon simply stays lowered.
				if ((_state & State.Switching) == State.Switching)
				{
					StartSwitchSecondPhase();
				}
				else if ((_state & State.Throwing) == State.Throwing)
				{
					StartThrowAnim();
				}
				else if ((_state & State.Injecting) == State.Injecting)
				{
					StartInjectionAnim();
				}
				else if ((_state & State.Slashing) == State.Slashing)
				{
					StartSlashingAnim();
				}
				else
				{
					FinishMoveWeaponDown();
				}
			}
		}
		else if ((_state & State.ShowingWeapon) == State.ShowingWeapon)
		{
			_timeSinceWeaponShowStart += Time.deltaTime;
			if (_timeSinceWeaponShowStart >= WEAPON_SHOW_TIME)
			{
				// Cleared first, as in the hide branch, and then the owning action finishes. With
				// no owner, the weapon returns to idle and reloads if the clip is empty.
				ClearState(State.ShowingWeapon);
				if ((_state & State.Switching) == State.Switching)
				{
					FinishSwitch();
				}
				else if ((_state & State.Throwing) == State.Throwing)
				{
					FinishThrowing();
				}
				else if ((_state & State.Injecting) == State.Injecting)
				{
					FinishInjection();
				}
				else if ((_state & State.Slashing) == State.Slashing)
				{
					FinishSlashing();
				}
				else
				{
					FinishMoveWeaponUp();
				}
			}
		}
		else if ((_state & State.Throwing) == State.Throwing)
		{
			// This timer advances only once the hide phase has ended, because the hide branch runs
			// first in the chain; the 0.21 s detach delay therefore counts from the start of the
			// swing.
			_timeSinceThrowingStart += Time.deltaTime;
			if (IsState(State.Throwing_swing))
			{
				if (_timeSinceThrowingStart > THROW_DETACH_DELAY)
				{
					// Unparenting from the hand bone lets the grenade fly along the camera's
					// forward direction. Clearing Throwing_swing switches this branch to waiting
					// for the end of the animation.
					grenade.transform.parent = null;
					grenade.Throw(_playerCameraTransform.forward);
					ClearState(State.Throwing_swing);
				}
			}
			else if (_timeSinceThrowingStart > THROW_ANIM_TIME)
			{
				MoveWeaponUp();
			}
		}
		else if ((_state & State.Injecting) == State.Injecting)
		{
			_timeSinceUsingSyrineStart += Time.deltaTime;
			if (_timeSinceUsingSyrineStart > INJECTION_ANIM_TIME)
			{
			
				MoveWeaponUp();
			}
		}
		else if ((_state & State.Slashing) == State.Slashing)
		{
			_timeSinceUsingKnifeStart += Time.deltaTime;

			// The else-if chain takes one step per frame: collider on once past 0.05 s, off once
			// past 0.25 s, then the show phase after 0.5 s. The stab flags make each toggle happen
			// once.
			if (IsAnyState(State.Slashing_stabStarted | State.Slashing_stabStopped) == false && _timeSinceUsingKnifeStart > SLASHING_STAB_START)
			{
				SetState(State.Slashing_stabStarted);
				knifeCollider.SetActive(true);
			}
			else if (!IsState(State.Slashing_stabStopped) && _timeSinceUsingKnifeStart > SLASHING_STAB_STOP)
			{
				SetState(State.Slashing_stabStopped);
				knifeCollider.SetActive(false);
			}
			else if (_timeSinceUsingKnifeStart > SLASHING_ANIM_TIME)
			{
				MoveWeaponUp();
			}
		}
		else if ((_state & State.Reloading) == State.Reloading)
		{
			_timeSinceReloadStart += Time.deltaTime;
			// Example: with a Cooldown of 2, the clip refills on the first frame after 2 s of
			// reloading.
			if (_timeSinceReloadStart > _currWeaponCooldown)
			{
				FinishReload(false);
			}
		}
		else if ((_state & State.Shooting) == State.Shooting && _timeLeftToNextShot <= 0)
		{
			// Fires as soon as the shot cooldown has run out, but a special weapon's controller
			// can hold fire even then. Shoot itself deals with an empty clip.
			if (_isCurrentWeaponSpecial)
			{
				if (_weaponry.CurrWeaponScpecialController.CanShoot)
				{
					Shoot();
				}
			}
			else
			{
				Shoot();
			}
		}
		else if (_actionsQueue.Count > 0)
		{
            
			// Reached only when no timed phase is running and either Shooting is not set or the
			// shot cooldown has not run out.
			ExecuteEncueuedAction();
		}
	}


	/// <summary>
	/// Places a unit cube 100 units below the origin and casts a ray into it from 5 units behind,
	/// so a metal bullet decal and a blood decal are created at the hit point. The cube is
	/// destroyed only when the ray hits.
	/// </summary>
	public void PreloadDynamicDecals()
	{
		Vector3 sphereOrigin          = new Vector3(0f, -100f, 0f);
		Vector3 sphereOrigin_Behind = new Vector3(sphereOrigin.x, sphereOrigin.y, sphereOrigin.z-5);

		GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
		sphere.transform.position   = sphereOrigin;
		sphere.transform.localScale = new Vector3(1f, 1f, 1f);
		BoxCollider col = sphere.AddComponent<BoxCollider>();
		hitRay          = new Ray(sphereOrigin_Behind, sphereOrigin - sphereOrigin_Behind);

		if (Physics.Raycast(hitRay, out hitInfo)) {
			gameObject.GetComponent<PlayerBulletDecals> ().CreateMetalBullet (hitInfo.point, hitRay, hitInfo);
			gameObject.GetComponent<BloodDecals> ().CreateBloodDecal (hitInfo.point, hitRay, hitInfo);
			Destroy (sphere);
		}
	}
    
	
	#endregion

    #region EquipWeaponsMethods

    /// <summary>
    /// Can be called once. The n weapons get indices 0 to n-1 in list order and the first becomes
    /// current; at least one weapon is needed because index 0 is read. Baked-in gears are appended
    /// after the weapons, so skins, which match weapons by position, never reach them. Loading then
    /// goes on asynchronously and ends in OnGearObjectsAquired.
    /// </summary>
    public void SetEquippedWeapons( List<WeaponItem> equippedWeapons, List<WeaponSkin> equippedWeaponsSkins = null )
	{
		if ( _areWeaponsLoaded )
		{
			DDebug.LogError( "Trying to set Equipped Weapons but they are already set" , LogTags.defaultTag );
			return;
		}

		_areWeaponsLoaded = true;

		_equippedWeapons = new List<int>();
		int counter = 0;
		for ( int i = 0 ; i < equippedWeapons.Count ; i++ )
		{
			_equippedWeapons.Add( counter++ );
		}

		_weaponry = new Weaponry( equippedWeapons , _equippedWeapons[ 0 ] );
        
		List<GearItem> gearItems = new List<GearItem>( equippedWeapons.ToArray() );
		if ( bakedInGears != null )
		{
			gearItems.AddRange( bakedInGears );
		}


       StartCoroutine(GetGearObjects(gearItems, equippedWeaponsSkins, OnGearObjectsAquired));


    }

	#region  EquipWeaponsMethods_LoadObject
    /// <summary>
    /// One slot per gear item: either an existing child of the player body, or a prefab and an
    /// optional skin texture loaded from a bundle.
    /// </summary>
    class GearObjectData
    {
        public GameObject gameObject ;
        public Texture2D texture ;
        public bool isPrefab;
    }

    private List<GearObjectData> _gearObjectsData;
	private int _numWorkingCoroutines;
	/// <summary>
	/// Makes one GearObjectData per gear, in the same order. It reuses a child of the player body
	/// named after the item key, or else starts a bundle load that writes back into the slot by
	/// position. It waits until the shared count of running loads is zero, drops slots whose object
	/// failed to load, and passes the rest on. Slots are removed only after all loads finish
	/// because the loaders index the list by position.
	/// </summary>
	IEnumerator GetGearObjects(List<GearItem> gearItems, List<WeaponSkin> weaponsSkins, Action<List<GearObjectData>> onGearObjectsAquired)
    {
		int gearItemCount = gearItems.Count;
        _gearObjectsData = new List<GearObjectData>();

        this._numWorkingCoroutines = 0;
        for (int i = 0; i < gearItemCount; i++)
        {
            GearItem gItem = gearItems[i];
			
			string skinName;

			// A skin passed in explicitly wins; otherwise the saved equipped skin is looked up.
			if ( weaponsSkins != null && weaponsSkins.Count > i && weaponsSkins[ i ] != null )
			{
				skinName = weaponsSkins[ i ].inGameMaterialName;
			}
			else
			{
				skinName = GetSkinFilenameFor(gItem);
			}
			
            string bundleName = gItem.itemKey;
            GearObjectData gearObjectData = new GearObjectData();
            for (int j = 0; j < playerBody.transform.childCount; j++)
            {
                Transform child = playerBody.transform.GetChild(j);
                if (child.name == bundleName)
                {
                    gearObjectData.gameObject = child.gameObject;

                    gearObjectData.isPrefab = false;
                    break;
                }
            }

            if (gearObjectData.gameObject == null)
            {
                gearObjectData.isPrefab = true;
                _gearObjectsData.Add(gearObjectData) ;
                // StartCoroutine runs the loader up to its first yield at once, so its increment
                // of _numWorkingCoroutines happens before the wait loop below is reached.
                StartCoroutine(GetPrefabAndSkinFromBundle("weapon_" + bundleName, bundleName, skinName, i));
            }else
            {
                _gearObjectsData.Add(gearObjectData) ;
            }
        }
        // When no bundle load was started, the count is already zero and the loop is skipped.
        while (_numWorkingCoroutines > 0)
        { 
            yield return null;
        }
        DDebug.Log("all weapons from bundles loaded", LogTags.defaultTag);

        for (int i = _gearObjectsData.Count - 1; i > -1; i--)
        {
            if (_gearObjectsData[i].gameObject == null)
            {
                _gearObjectsData.RemoveAt(i);
            }
        }
        onGearObjectsAquired(_gearObjectsData);
    }

    /// <summary>
    /// Returns the material name of the skin whose uniqueKey matches the saved choice for this
    /// item. If none matches, the lowest-index non-null skin is used, because the loop walks
    /// downward and overwrites goodSkin at each non-null entry. Example: skins [A, null, B] with no
    /// match yield A. Non-weapon gear, and weapons without any skin, get an empty string.
    /// </summary>
    string GetSkinFilenameFor(GearItem gearItem)
    {
        if (!(gearItem is WeaponItem))
        { 
            return string.Empty;
        }
        
        WeaponSkin goodSkin = null;
        string skinToPick = PersistentDataAccessors.GetEquippedSkin(gearItem.itemKey);
        bool skinIsFound = false;
        WeaponSkin[] availableSkins = (gearItem as WeaponItem).availableSkins;
        for (int i = availableSkins.Length - 1; i > -1; i--)
        {
			WeaponSkin skin = availableSkins[i];
			if ( skin != null )
			{
				goodSkin = skin;
			
				if (skin.uniqueKey == skinToPick)
				{
					skinIsFound = true;
					break;
				}
			}
        }

        if (!string.IsNullOrEmpty(skinToPick) && !skinIsFound)
        {
            DDebug.LogError("Cant find equipped custom skin for \"" + gearItem.itemKey + "\" in its WeaponItem" , LogTags.defaultTag);
        }

        if (goodSkin == null )
        {
            DDebug.LogError("Cant find any skin for \"" + gearItem.itemKey + "\" in its WeaponItem", LogTags.defaultTag);
            return string.Empty;
        }

        return goodSkin.inGameMaterialName;
    }

    /// <summary>
    /// Loads the prefab and, when a skin name is given, a texture from the same lowercased bundle,
    /// storing both in the slot at gearObjectsDataIndex. A null request is logged and leaves that
    /// field null, so a prefab that fails to load later drops the slot.
    /// </summary>
    IEnumerator GetPrefabAndSkinFromBundle( string bundleName , string prefabName , string skinName, int gearObjectsDataIndex)
    {
        this._numWorkingCoroutines++;
        AssetBundles.AssetBundleLoadAssetOperation request = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), prefabName, typeof(GameObject));
        if (request == null)
        {
            DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + prefabName + "\" prefab is inside it." , LogTags.defaultTag);
        } 
        else
        {
            while ( !request.IsDone() )
            {   
                yield return null;
            }
            _gearObjectsData[ gearObjectsDataIndex ].gameObject = request.GetAsset<GameObject>();
        }

        if (!string.IsNullOrEmpty(skinName))
        {
            request = AssetBundles.AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), skinName, typeof(Texture2D));
            if (request == null)
            {
                DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + skinName + "\" Texture is inside it.", LogTags.defaultTag);
            }
            else
            {
                while (!request.IsDone())
                {
                    yield return null;
                }
                _gearObjectsData[gearObjectsDataIndex].texture = request.GetAsset<Texture2D>();
            }
        }


        // Reached on every path, including failed requests, so the wait in GetGearObjects always
        // ends.
        this._numWorkingCoroutines--;
    }

    /// <summary>
    /// Turns loaded slots into scene objects. Prefabs are instantiated under the player body, the
    /// animations of each GearObject are added to the body's animation state set, and a skin
    /// texture is applied when present. Only objects with a WeaponObject go to Weaponry, in slot
    /// order. Then Initialize switches the weapon on and the initialized event is sent.
    /// </summary>
    private void OnGearObjectsAquired(List<GearObjectData> gearObjectsData)
    {
        List<GameObject> weaponsObjects = new List<GameObject>();

        for (int i = 0; i < gearObjectsData.Count; i++)
        {
            GearObjectData gearObjectData = gearObjectsData[i];

            if (gearObjectData.gameObject == null)
                continue;

            GameObject gameObject;
            if (gearObjectData.isPrefab == true )
            {
                gameObject = Instantiate<GameObject>(gearObjectData.gameObject);

                gameObject.transform.parent = playerBody.transform;
                // Instantiate adds a clone suffix to the name; this gives the instance the
                // prefab's own name instead.
                gameObject.name = gearObjectData.gameObject.name;

            }
			else
			{
                gameObject = gearObjectData.gameObject;
            }

            WeaponObject weaponObject = gameObject.GetComponent<WeaponObject>();
            if (weaponObject != null)
            {
                weaponsObjects.Add(gameObject);
            }

            GearObject gearObject = gameObject.GetComponent<GearObject>();

            if (gearObject)
            {
                AnimationStateSet stateSet = gearObject.animations;
                int count = stateSet.Count;
                for (int j = 0; j < count; j++)
                {
                    AnimationClip anim = stateSet.GetClipAt(j);
                    _animationController.stateSet.AddState(anim, stateSet.GetSetForAnim(anim));
                }

                SkinnedMeshRenderer objectRenderer = gearObject.meshObject.GetComponent<SkinnedMeshRenderer>();

                if (gearObjectData.texture != null)
                {
                    Material mat;
                    if (objectRenderer.sharedMaterial != null)
                    {
                        // The material is copied before the texture is set, so the shared material
                        // asset is left unchanged. When there is no material at all, one is built
                        // on the Mobile/Diffuse shader.
                        mat = new Material(objectRenderer.sharedMaterial);
                    }
                    else
                    {
                        mat = new Material(Shader.Find("Mobile/Diffuse"));
                    }
                    mat.mainTexture = gearObjectData.texture;
                    objectRenderer.sharedMaterial = mat;
                    
                }

            }else
            {
				DDebug.LogError("Loaded gear object prefab \"" + gameObject.name + "\" has no <GearObject> component" , LogTags.defaultTag);
            }
        }

        _weaponry.SetWeaponObjects(weaponsObjects);
        Initialize();
		Evt.Dispatch(Events.PLAYER_WEAPON_INITIALIZED);
    }
	#endregion

	/// <summary>
	/// Only logs the missing reference; nothing is replaced.
	/// </summary>
	private void CheckInspectorReferences()
	{
		if (cameraZoomController == null)
		{
			DDebug.LogError("Camera zoom controller was not set.", LogTags.defaultTag);
		}
	}

	private void CheckCachedComponents()
	{
	}
	
	#endregion

	#region SoundMethods

	/// <summary>
	/// Plays only when the sound set returns a sound and player sounds are on. alwaysPlay is passed
	/// through to the set's choice.
	/// </summary>
	public void PlayerTargetBoardTauntSound(bool alwaysPlay = false)
	{
		SoundAsset sound = playerSoundSet.getTargetBoardTauntSound(alwaysPlay);
		if (sound && _playerManager.PlayerSoundsEnabled)
		{
			_audioSource.PlayOneShot(sound.clip, sound.volume);
		}
	}

	public void PlayerKillTauntSound()
	{
		SoundAsset sound = playerSoundSet.getKillTauntSound();
		if (sound && _playerManager.PlayerSoundsEnabled)
		{
			_audioSource.PlayOneShot(sound.clip, sound.volume);
		}
	}

	public void PlayerHeadshotTauntSound()
	{
		SoundAsset sound = playerSoundSet.getHeadshotTauntSound();
		if (sound && _playerManager.PlayerSoundsEnabled)
		{
			_audioSource.PlayOneShot(sound.clip, sound.volume);
		}
	}

	/// <summary>
	/// When an object is given, the clip also plays on that object's AudioSource, obtained through
	/// SafeComponent, besides the player's own source.
	/// </summary>
	public void PlayMetalHitSound(GameObject audioSourceObject = null)
	{
		AudioClip sound = playerSoundSet.GetMetalSound();
		if (sound && _playerManager.PlayerSoundsEnabled)
		{
			if (audioSourceObject != null)
			{
				audioSourceObject.SafeComponent<AudioSource>().PlayOneShot(sound);
			}
			PlayHitSound(sound);
		}
	}

	public void PlayHitSound(AudioClip sound)
	{
		if (_audioSource != null && sound != null && _playerManager.PlayerSoundsEnabled)
		{
			_audioSource.PlayOneShot(sound);
		}
	}

	#endregion

	#region ApplyOneTimeUsablesMethods

	/// <summary>
	/// Replaces any running awesome ammo and restarts its timer. Clearing cachedDamage makes the
	/// next CurrentDamage read include the new multiplier.
	/// </summary>
	public bool ApplyAwesomeAmmo(AwesomeAmmoItem item)
	{
		_awesomeAmmoItem = item;
		_awesomeAmmoElapsed = 0f;
		cachedDamage = -1f;
		return true;
	}

	/// <summary>
	/// Refused before initialization. The real clip count is saved only when no mega clip is
	/// running, so applying one again restarts the timer without saving the sentinel as the real
	/// count.
	/// </summary>
	public bool ApplyMegaClip(MegaClipItem megaClip)
	{
		if (!_initialized)
		{
			return false;
		}
		if (_megaClipItem == null)
		{
			_previousBulletsLeft = _weaponry.CurrWeaponState.clipBulletsLeft;
		}
		_megaClipItem = megaClip;
		_megaClipElapsed = 0f;
		_weaponry.CurrWeaponState.clipBulletsLeft = INFINITY_BULLETS;
		return true;
	}

	#endregion

	#region AnimationsMethods

	/// <summary>
	/// Turns a WeaponAnim into the controller's state strings and starts it. Walk changes only the
	/// moving field and keeps the rest, while every other animation resets all fields first. A
	/// positive customDuration sets the clip length; otherwise the current length is read. The
	/// blend defaults to AIM_ANIM_TIME and is capped at the duration, so a 0.05 s duration with the
	/// default blend blends over 0.05 s. Returns the duration used.
	/// </summary>
	private float SetAnimation(WeaponAnim anim, bool isInZoomMode, float customDuration = -1f, float customBlendTime = -1f, bool rewindFadingOutAnimation = false)
	{
        
		if (anim == WeaponAnim.walk)
		{
            _animationController.stateMoving = "walk";
		}
		else
		{
			_animationController.stateDirection = " ";
			_animationController.stateMoving = "idle";

			_animationController.statePosture = isInZoomMode ? "crouch" : " ";
			_animationController.stateAction = " ";
			_animationController.stateWeapon = _weaponry == null ? " " : _weaponry.CurrWeaponItem.animationWeaponName;
			_animationController.stateKind = " ";

			if (anim == WeaponAnim.idle)
			{
				_animationController.stateAction = "idle";
			}
			else if (anim == WeaponAnim.startShoot)
			{
				_animationController.stateAction = "shoot";
			}
			else if (anim == WeaponAnim.reload)
			{
				_animationController.stateAction = "reload";
				_animationController.stateMoving = " ";
				_animationController.statePosture = "stand";
			}
			else if (anim == WeaponAnim.throwGrenade)
			{
				_animationController.stateAction = "throwItem";
			}
			else if (anim == WeaponAnim.useAdrenaline)
			{
				_animationController.stateAction = "useSyringe";
			}
			else if (anim == WeaponAnim.useKnife)
			{
				_animationController.stateAction = "useKnife";
			}
			else if (anim == WeaponAnim.hideWeapon)
			{
				_animationController.stateAction = "hideWeapon";
			}
			else if (anim == WeaponAnim.showWeapon)
			{
				_animationController.stateAction = "showWeapon";
			}
			else
			{
				DDebug.LogError("Attempt to set animation that is not handled", LogTags.defaultTag);
			}

		}

		if (customDuration > 0)
		{
			_animationController.SetCurrentLength(customDuration);
		}
		else
		{
			customDuration = _animationController.GetCurrentLength();
		}

		if (customBlendTime < 0)
		{
			customBlendTime = AIM_ANIM_TIME;
		}

		if (customBlendTime > customDuration)
		{
			customBlendTime = customDuration;
		}

        _animationController.SetCurrentAnim(customBlendTime, false, true , rewindFadingOutAnimation);
		_animationController.UpdateStates();

		return customDuration;
	}

	#endregion

	#region StateMethods

	/// <summary>
	/// Stops and saves interruptable states of shooting and 
	/// reloading and enqueues any of them to action queue.
	/// </summary>
	/// <returns>True if any of interruptable state was
	/// interrupted, otherwise false is returned.</returns>
	private bool InterruptInterruptableStates(State interruptingState)
	{
		bool interruptHappened = false;
		if (IsState(State.Reloading) && interruptingState != State.Reloading)
		{
			ClearState(State.Reloading);
			if (_timeSinceReloadStart >= _currWeaponCooldown * 0.5f)
			{
				FinishReload(true);
			}
			else
			{
				EnqueueAction(State.Reloading);
			}
			interruptHappened = true;
		}

		if (IsState(State.Shooting) && interruptingState != State.Shooting)
		{
			StopShooting();
			if (
				interruptingState == State.Reloading
				)
			{
				EnqueueAction(State.Shooting);
			}
			interruptHappened = true;
		}
		if (IsState(State.Shooting_singleShot) && interruptingState != State.Shooting_singleShot)
		{
			interruptHappened = true;
		}

		CancelStopShootingAnimation();
		return interruptHappened;
	}

	/// <summary>
	/// Enables the zoom controller and sets its target; setInstantly skips the transition.
	/// </summary>
	private void CameraZoom(bool zoomIn, bool setInstantly = false)
	{
		cameraZoomController.enabled = true;
		cameraZoomController.ZoomEnabled = zoomIn;
		if (setInstantly)
		{
			cameraZoomController.SetInstantly();
		}
	}

	private void UpdateAimSign()
	{
		if (aimSign != null)
		{
			aimSign.SetActive(!_zoomMode || CurrentWeapon.alwaysShowSign);
		}
		else
		{
			DDebug.LogWarning("Aim sign is null!!.", LogTags.defaultTag);
		}
	}

	/// <summary>
	/// Makes the index current in Weaponry and moves it to the front of _equippedWeapons. Example:
	/// [0, 1, 2] with index 2 becomes [2, 0, 1], so a later Switch returns to 0. It also refreshes
	/// accuracy and the special-controller flag, and records the last weapon used.
	/// </summary>
	private bool SetCurrWeaponIndex(int index)
	{
		if (!IsWeaponIndexValid(index))
		{
			return false;
		}

		_weaponry.SetCurrWeapon(index);
		if (_weaponry.CurrWeaponScpecialController != null)
		{
			_isCurrentWeaponSpecial = true;
			_weaponry.CurrWeaponScpecialController.SetItem(_weaponry.CurrWeaponItem , _weaponry.CurrWeaponSounds);
		}
		else
		{
			_isCurrentWeaponSpecial = false;
		}


		for (int i = 0; i < _equippedWeapons.Count; i++)
		{
			if (_equippedWeapons[i] == index)
			{
				_equippedWeapons.RemoveAt(i);
			}
		}
		_equippedWeapons.Insert(0, index);

		_currWeaponAccuracy = _weaponry.CurrWeaponItem.Accuracy;

		if (EquipmentManager.Instance != null)
		{
			EquipmentManager.LastWeaponUsed = _weaponry.CurrWeaponItem.itemKey;
		}
		return true;
	}

	/// <summary>
	/// Needs an index that Weaponry accepts and that is also present in _equippedWeapons.
	/// </summary>
	private bool IsWeaponIndexValid(int index)
	{
		if (!_weaponry.IsWeaponIdexValid(index))
		{
		   return false;
		}

		if (_equippedWeapons.Contains(index) == false)
		{
			DDebug.LogError("Attempt to use weapon index that is not currently equipped", LogTags.defaultTag);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Stores the target first. While a switch is running it returns true, and because
	/// StartSwitchSecondPhase reads _switchingToIndex, a request during the hide phase changes
	/// which weapon comes up. During a zoom transition, or in zoom mode after starting a zoom-out,
	/// the switch is queued; during a throw, injection or knife action it is refused.
	/// </summary>
	private bool SwitchTo(int index)
	{
		_switchingToIndex = index;
		if (_switchingEnabled == false)
		{
			return false;
		}
		if (IsState(State.Switching))
		{
			return true;
		}
		if (IsAnyState(State.Throwing | State.Injecting | State.Slashing))
		{
			return false;
		}
		if (IsState(State.Zooming))
		{
			EnqueueAction(State.Switching);
			return true;
		}

		if (_zoomMode)
		{
			EnqueueAction(State.Switching);
			SetZoomMode(false);
			return true;
		}

		if (!IsWeaponIndexValid(index))
		{
			return false;
		}
		RemoveActionFromQueue(State.Switching);

		InterruptInterruptableStates(State.Switching);
		MoveWeaponDown();
		SetState(State.Switching);

		return true;
	}

	/// <summary>
	/// Starts the hide phase, which Update ends after WEAPON_HIDE_TIME. It is refused during zoom,
	/// reload or another hide or show phase. The caller sets its own action flag right after, and
	/// that flag decides what follows; whether shooting or reloading was interrupted is passed to
	/// SetAnimation as the rewind flag.
	/// </summary>
	private bool MoveWeaponDown()
	{
		if (!_initialized)
		{
			return false;
		}

		if (IsAnyState(State.Zooming | State.Reloading | State.HidingWeapon | State.ShowingWeapon))
		{
			return false;
		}

		_timeSinceWeaponHideStart = 0f;

		if (_isCurrentWeaponSpecial)
		{
			_weaponry.CurrWeaponScpecialController.OnWeaponHide();
		}

		RemoveActionFromQueue(State.HidingWeapon);

		bool interrupted = InterruptInterruptableStates(State.HidingWeapon);

		SetState(State.HidingWeapon);
		SetAnimation(WeaponAnim.hideWeapon, _zoomMode, WEAPON_HIDE_TIME, WEAPON_HIDE_TIME, interrupted);
		return true;
	}

	/// <summary>
	/// Counterpart of MoveWeaponDown for the show phase. Update calls the owning action's finish
	/// step after WEAPON_SHOW_TIME.
	/// </summary>
	private bool MoveWeaponUp()
	{
		if (!_initialized)
		{
			return false;
		}

		if (IsAnyState(State.Zooming | State.Reloading | State.HidingWeapon | State.ShowingWeapon))
		{
			return false;
		}

		_timeSinceWeaponShowStart = 0f;

		if (_isCurrentWeaponSpecial)
		{
			_weaponry.CurrWeaponScpecialController.OnWeaponShow();
		}

		RemoveActionFromQueue(State.ShowingWeapon);

		bool interrupted = InterruptInterruptableStates(State.ShowingWeapon);
		SetState(State.ShowingWeapon);
		SetAnimation(WeaponAnim.showWeapon, _zoomMode, WEAPON_SHOW_TIME, WEAPON_SHOW_TIME, interrupted);

		return true;
	}


	/// <summary>
	/// The zoom-specific muzzle effect is used only for weapons that have a collimator and aim
	/// mode, and only while zoomed in.
	/// </summary>
	private void UpdateMuzzleFlash()
	{
		if (_weaponry.CurrWeaponItem.noColimator || !_weaponry.CurrWeaponItem.aimModeAvailable)
		{
		   _muzzleFlash.muzzleFx = _weaponry.CurrWeaponMuzzleFX;
		}
		else
		{
			_muzzleFlash.muzzleFx = _zoomMode ? _weaponry.CurrWeaponMuzzleFXZoom : _weaponry.CurrWeaponMuzzleFX ;
		}

		_muzzleFlash.SetReferences();
	}

	#endregion

	/// <summary>
	/// Does nothing while _isMajorHidden is set, so switching or injection cannot show a hidden
	/// weapon.
	/// </summary>
	private void ShowCurrWeapon()
	{
		if (_isMajorHidden)
		{
			return;
		}

		if (_weaponry.CurrWeaponGO != null)
		{
			_weaponry.CurrWeaponGO.SetActive(true);
		}
	}
	private void HideCurrWeapon()
	{
		if (_weaponry.CurrWeaponGO != null)
		{
			_weaponry.CurrWeaponGO.SetActive(false);
		}
	}

	#region UpdateOneTimeUsablesMethods

	/// <summary>
	/// Example: with Duration 10 and 2.5 s elapsed, 0.25 is dispatched on the item key's
	/// "_timeUpdate" event. At 10 s the "_end" event fires and damage is recomputed on the next
	/// read.
	/// </summary>
	private void UpdateAwesomeAmmo()
	{
		if (ShootingEnabled && _awesomeAmmoItem != null && !_playerManager.boostsArePaused)
		{
			_awesomeAmmoElapsed += Time.deltaTime;
			Evt<float>.Dispatch(_awesomeAmmoItem.itemKey + "_timeUpdate", _awesomeAmmoElapsed / _awesomeAmmoItem.Duration);
			if (_awesomeAmmoElapsed >= _awesomeAmmoItem.Duration)
			{
				Evt.Dispatch(_awesomeAmmoItem.itemKey + "_end");
				_awesomeAmmoItem = null;
				cachedDamage = -1f;
			}
		}
	}

	/// <summary>
	/// At expiry the saved count is restored, and when that count is zero a reload starts.
	/// </summary>
	private void UpdateMegaClip()
	{
		if (ShootingEnabled && _megaClipItem != null && !_playerManager.boostsArePaused)
		{
			_megaClipElapsed += Time.deltaTime;
			Evt<float>.Dispatch(_megaClipItem.itemKey + "_timeUpdate", _megaClipElapsed / _megaClipItem.Duration);
			if (_megaClipElapsed >= _megaClipItem.Duration)
			{
				Evt.Dispatch(_megaClipItem.itemKey + "_end");
				_megaClipItem = null;
				_weaponry.CurrWeaponState.clipBulletsLeft = _previousBulletsLeft;
				CheckForReloading();
			}
		}
	}

	#endregion

	#region StateMethods_Switch

	/// <summary>
	/// Runs when the hide phase of a switch ends. It hides the old model, makes the target current,
	/// refreshes the muzzle effect, model and aim sign, and starts the show phase; FinishSwitch
	/// runs when that phase ends. The old weapon's state is captured before the index changes so
	/// its real count can be written back.
	/// </summary>
	private void StartSwitchSecondPhase()
	{
		if (_weaponry.CurrWeaponGO != null)
		{
			HideCurrWeapon();
		}
		var previousWeaponState = _weaponry.CurrWeaponState;
		if (!SetCurrWeaponIndex(_switchingToIndex))
		{
			return;
		}
		// A switch during mega clip saves the new weapon's count and fills it again. The previous
		// weapon gets its saved count back.
		if (_megaClipItem)
		{
			previousWeaponState.clipBulletsLeft = _previousBulletsLeft;
			_previousBulletsLeft = _weaponry.CurrWeaponState.clipBulletsLeft;
			_weaponry.CurrWeaponState.clipBulletsLeft = INFINITY_BULLETS;
		}
		UpdateMuzzleFlash();
		ShowCurrWeapon();
		UpdateAimSign();
		CancelStopShootingAnimation();

		MoveWeaponUp();
		SetState(State.Switching);
		// The new weapon is scored and announced as soon as it starts coming up.
		_scoreManager.WeaponUsed(_weaponry.CurrWeaponItem.LocalizedName);
		Evt<string>.Dispatch(Events.WEAPON_SWITCH , _weaponry.CurrWeaponItem.itemKey );
	}

	HandGrenade grenade;
	/// <summary>
	/// ThrowGrenade created the grenade inactive; it appears only now, after the weapon has been
	/// lowered.
	/// </summary>
	private void StartThrowAnim()
	{
		grenade.gameObject.SetActive(true);
		SetState(State.Throwing_swing);
		SetAnimation(WeaponAnim.throwGrenade, _zoomMode);
	}

	private void StartInjectionAnim()
	{
		SetAnimation(WeaponAnim.useAdrenaline, _zoomMode);
	}

	private void StartSlashingAnim()
	{
		SetAnimation(WeaponAnim.useKnife, _zoomMode);
	}

	#endregion

	#region StateMethods_Finish

    /// <summary>
    /// Completes a show phase that no action owns: back to idle, and a reload if the clip is empty.
    /// </summary>
    private void FinishMoveWeaponUp() {
        ClearState(State.ShowingWeapon);
        SetIdle(-1f);
        CheckForReloading();
    }

	private void FinishMoveWeaponDown()
	{
		ClearState(State.HidingWeapon);
	}

	private void FinishSwitch()
	{
		ClearState(State.Switching);
        SetIdle(-1f);
        CheckForReloading();
	}

	/// <summary>
	/// Fills the clip, reports the reload and removes any queued reload. silentMode skips the idle
	/// blend; it is used when another action interrupts the reload.
	/// </summary>
	private void FinishReload( bool silentMode)
	{
		_weaponry.CurrWeaponState.clipBulletsLeft = _weaponry.CurrWeaponItem.ClipCapacity;
		_scoreManager.Reload();
		Evt.Dispatch("PlayerWeapon.WeaponReloaded");

		_timeSinceReloadStart = 0f;
		ClearState(State.Reloading);
		RemoveActionFromQueue(State.Reloading);

		if ( !silentMode )
        {
            SetIdle(AIM_ANIM_TIME);
        }
		
	}
    
	/// <summary>
	/// End of a throw: back to idle, then the grenade gear is reported through activateBonus.
	/// </summary>
	private void FinishThrowing()
	{
		CancelStopShootingAnimation();
		ClearState(State.Throwing);
		ClearState(State.Throwing_swing);
        SetIdle(AIM_ANIM_TIME);


		if (_grenadeItem != null)
		{
			Evt<GearItem>.Dispatch("activateBonus", _grenadeItem);
		}
	}

	/// <summary>
	/// The bullet-time effect is applied only here, after the whole hide, injection and show
	/// sequence.
	/// </summary>
	private void FinishInjection()
	{
		ShowCurrWeapon();
		adrenalineRenderer.SetActive(false);
		PlayerManager.instance.ApplyBulletTime(_bulletTimeItem);
		Evt<GearItem>.Dispatch("activateBonus", _bulletTimeItem);
		CancelStopShootingAnimation();
		ClearState(State.Injecting);
        SetIdle(AIM_ANIM_TIME);

	}

	/// <summary>
	/// The stab flags are cleared with the action so the next knife use starts a fresh timeline;
	/// the renderer and collider are hidden again.
	/// </summary>
	private void FinishSlashing()
	{
		CancelStopShootingAnimation();
		ClearState(State.Slashing);
		ClearState(State.Slashing_stabStopped);
		ClearState(State.Slashing_stabStarted);
        SetIdle(AIM_ANIM_TIME);
		knifeRenderer.SetActive(false);
		knifeCollider.SetActive(false);
		if (_knifeItem != null)
		{
			Evt<GearItem>.Dispatch("activateBonus", _knifeItem);
		}
	}

	private void FinishZooming()
	{
        ClearState( State.Zooming );
	}

	#endregion

	#region ShootingMethods
	/// <summary>
	/// Scratch fields shared by Update's aim ray and by Shoot.
	/// </summary>
	Ray hitRay;
	RaycastHit hitInfo;
	bool isTargettingEnemy;
	GameObject collider;
	EnemyPointer enemyPointer;

	Vector3 hitPosition;
	Enemy enemy;
	EnemyPointer pointer;

	WeaponSoundsSet currWeaponSounds;

    string hitObjectTag;
    bool anyInteractiveObjHit;
	/// <summary>
	/// Fires one shot of bulletsPerShot pellets. It starts recoil and muzzle effects, uses one
	/// bullet unless infinite ammo is on, sets the cooldown from shootDelay and starts the sound.
	/// Each pellet gets a pool bullet and a randomly offset ray from the camera, and the first live
	/// enemy hit ends the pellet loop. Then it plays the shot animation, schedules its end, reports
	/// a miss when nothing counted was hit, and reloads if the clip is empty. When CanShoot is
	/// false it only stops the sound and checks for a reload.
	/// </summary>
	private void Shoot()
	{
		if (CanShoot)
		{
			_cameraRecoil.Shoot ();
			cameraZoomController.ShakeFov ();

			_muzzleFlash.StartSingleShoot ();

			_scoreManager.Shoot ();

			if (!_infiniteAmmo)
			{
				_weaponry.CurrWeaponState.clipBulletsLeft--;
			}

			_timeLeftToNextShot = _weaponry.CurrWeaponState.shootDelay;

			_lastBulletsHitPosition.Clear();
			_lastBullets.Clear();

			currWeaponSounds = _weaponry.CurrWeaponSounds;
			_currWeaponSettings = _weaponry.CurrWeaponItem;
			// Single-shot weapons play one random clip per shot. Other weapons start one looped
			// clip on the first shot, which StopShootingSound stops.
			if (currWeaponSounds.shootSounds.Length > 0 && _playerManager.PlayerSoundsEnabled)
			{
				if (currWeaponSounds.shootSoundIsSingle)
				{
					_audioSource.loop = false;
					_audioSource.PlayOneShot(currWeaponSounds.shootSounds[UnityEngine.Random.Range(0, currWeaponSounds.shootSounds.Length)]);
				}else if (!_isLoopedShootSound)
				{
					_audioSource.clip = currWeaponSounds.shootSounds[UnityEngine.Random.Range(0, currWeaponSounds.shootSounds.Length)];
					_audioSource.loop = true;
					_audioSource.Play();
					_isLoopedShootSound = true;
				}
			}

			int anyHits = 0;
			int bulletsPerShot = _currWeaponSettings.bulletsPerShot;
			for (int i = 0; i < bulletsPerShot; i++)
			{
				
				Transform bullet = BulletsPool.instance.GetPlayerBullet();
				// In zoom mode the zoom bullet source is used when the weapon has one, otherwise
				// the normal source.
				if (_zoomMode)
				{
					bullet.position =
						!_weaponry.CurrWeaponBulletSourceZoom
							? _weaponry.CurrWeaponBulletSource.transform.position
								: _weaponry.CurrWeaponBulletSourceZoom.transform.position;
				}
				else
				{
					bullet.position = _weaponry.CurrWeaponBulletSource.transform.position;
				}
				
				
				// Spread: each axis gets a random offset up to (100 − lerp(accuracyMin,
				// accuracyMax, recoil)) × factor × weapon accuracy, added to the camera's forward
				// direction. Example with min 60, max 90, recoil 0.5 and accuracy 1: the lerp
				// gives 75, so the first pellet spreads ±0.0125 and every further pellet ±(25 ×
				// 0.0007 + 0.03) = ±0.0475.
				if (i > 0)
				{
					float sqrWidth = ((100 - Mathf.Lerp(CurrentWeapon.recoilParameters.accuracyMin, CurrentWeapon.recoilParameters.accuracyMax, _cameraRecoil.Recoil)) * 0.0007f * _currWeaponAccuracy);
					sqrWidth += 0.03f;
					hitRay = new Ray(
						playerCamera.transform.position,
						playerCamera.transform.forward + new Vector3(
							UnityEngine.Random.Range(-sqrWidth, sqrWidth),
							UnityEngine.Random.Range(-sqrWidth, sqrWidth),
							UnityEngine.Random.Range(-sqrWidth, sqrWidth)));
				}
				else
				{
					float sqrWidth = ((100 - Mathf.Lerp(CurrentWeapon.recoilParameters.accuracyMin, CurrentWeapon.recoilParameters.accuracyMax, _cameraRecoil.Recoil))*0.0005f * _currWeaponAccuracy);
					hitRay = new Ray(
						playerCamera.transform.position,
						playerCamera.transform.forward +
						new Vector3(
							UnityEngine.Random.Range(-sqrWidth, sqrWidth),
							UnityEngine.Random.Range(-sqrWidth, sqrWidth),
							UnityEngine.Random.Range(-sqrWidth, sqrWidth)));
				}

			   
				GameObject obj = _projectileEmitter.Emit(bullet, hitRay, CurrentDamage, out hitPosition, 0.5f - i);

                
				// Only pellets that hit something are recorded in the last-bullet lists.
				if (obj != null)
				{
					_lastBulletsHitPosition.Add(hitPosition);
					_lastBullets.Add(bullet.gameObject);
					pointer = null;
					enemy = null;
					pointer = obj.GetComponent<EnemyPointer>();
					if (pointer != null)
					{
						enemy = pointer.enemyPointer;
						anyHits++;
					}
					if (enemy != null && enemy.Equals(null) == false && enemy.alive)
					{
						// Swapping the newest entry into index 0 makes LastBulletHitPosition[0]
						// and LastBullets[0] the pellet that hit the enemy.
						Vector3 temp = _lastBulletsHitPosition[0];
						_lastBulletsHitPosition[0] = _lastBulletsHitPosition[_lastBulletsHitPosition.size - 1];
						_lastBulletsHitPosition[_lastBulletsHitPosition.size - 1] = temp;

						GameObject tempBullet = _lastBullets[0];
						_lastBullets[0] = _lastBullets[LastBullets.size - 1];
						_lastBullets[_lastBullets.size - 1] = tempBullet;

						// enemyDie, carrying the enemy's distance from the player, is dispatched
						// when futureHp is zero or below after this pellet's emit.
						if (enemy.futureHp <= 0)
						{
							Evt<Enemy, float>.Dispatch(
								"enemyDie",
								enemy,
								Vector3.Distance(enemy.transform.position, transform.position));
						}

						Evt<Ray, Vector3, GameObject>.Dispatch(Events.SHOT_FIRED, hitRay, hitPosition, obj);
						// A live enemy hit ends the pellet loop, so SHOT_FIRED is dispatched here
						// instead of at the end of the loop.
						break;// no need to check other bullets
					}
					else
					{
                        // Projectiles, exploding objects and target boards count as hits for the
                        // miss check; PvP boosts and other tags do not.
                        hitObjectTag = obj.tag;
                        if (hitObjectTag == "Grenade" || hitObjectTag == "RpgMissle")
                        {
                            Evt<GameObject>.Dispatch("PlayerWeapon.projectileDestroyed", obj);
							anyHits++;
                        }
                        else if (hitObjectTag == "Exploding Object")
                        {
	                        Evt.Dispatch(Events.EXPLODING_OBJECT_HIT);
	                        anyHits++;
	                        Evt<Transform>.Dispatch(Events.EXPLODING_OBJECT_HIT, obj.transform);
                        }
						else if (hitObjectTag == "TargetMetalBoard")
						{
							_scoreManager.TargetBoardHit();
							anyHits++;
						}
                        else if (hitObjectTag == "PvPBoost")
                        {
                            Evt<Transform>.Dispatch("PvPBoostManager.PlayerShotBoost", obj.transform);
                        }
					}
				}
				// Sent for every pellet that did not hit a live enemy, including misses where obj
				// is null.
				Evt<Ray, Vector3, GameObject>.Dispatch(Events.SHOT_FIRED, hitRay, hitPosition, obj);
			}

			CancelStopShootingAnimation();
			SetState(State.Shooting_singleShot);
			SetAnimation(WeaponAnim.startShoot, _zoomMode, -1f, 0.033F);
			if (_isCurrentWeaponSpecial)
			{
				_weaponry.CurrWeaponScpecialController.OnShoot();
			}
			// After the shot animation's length, StopShootingAnimation clears Shooting_singleShot
			// and returns to idle, unless this call is cancelled first.
			_shotFinishDelayedCall = Delayed.Call(_animationController.GetCurrentLength(), StopShootingAnimation, gameObject);

			if (anyHits == 0)
			{
				Evt.Dispatch(Events.SHOT_MISSED);
			}

			CheckForReloading();
		}
		else
		{
			StopShootingSound();
			CheckForReloading();
		}
	}

	/// <summary>
	/// Also tells a special weapon's controller, and stopping the sound plays an echo when the
	/// weapon has echo sounds.
	/// </summary>
	private void StopShooting()
	{
		if (IsState(State.Shooting))
		{
			StopShootingSound();
			if (_isCurrentWeaponSpecial)
			{
				_weaponry.CurrWeaponScpecialController.OnShootingStop();
			}
			ClearState(State.Shooting);
		}
	}

	/// <summary>
	/// Stops the looped shot sound on non-single weapons. A random echo clip then plays when the
	/// weapon has one, the object is active and player sounds are on.
	/// </summary>
	private void StopShootingSound()
	{
        currWeaponSounds = _weaponry.CurrWeaponSounds;
		if (!currWeaponSounds.shootSoundIsSingle)
		{
			_audioSource.Stop();
			_isLoopedShootSound = false;
		}

        if (currWeaponSounds.echoSounds.Length > 0 && 
			gameObject.activeInHierarchy &&
			_playerManager.PlayerSoundsEnabled)
        {
            _audioSource.PlayOneShot(currWeaponSounds.echoSounds[UnityEngine.Random.Range(0, currWeaponSounds.echoSounds.Length)]);
        }
	}

	/// <summary>
	/// A mega clip holds back the automatic reload even when the count reads zero.
	/// </summary>
	private void CheckForReloading()
	{
		if (_weaponry.CurrWeaponState.clipBulletsLeft <= 0 && _megaClipItem == null)
		{
			Reload();
		}
	}

	private void CancelReloadSound()
	{
		if (_reloadSoundDelayedCall != null)
		{
			_reloadSoundDelayedCall.Abort();
		}
		_reloadSoundDelayedCall = null;
	}

	/// <summary>
	/// Ends the single-shot flag at once and aborts the delayed idle call, so another animation can
	/// take over straight away.
	/// </summary>
	private void CancelStopShootingAnimation()
	{
		ClearState(State.Shooting_singleShot);
		if (_shotFinishDelayedCall != null)
		{
			_shotFinishDelayedCall.Abort();
			_shotFinishDelayedCall = null;
		}
	}

	private void StopShootingAnimation()
	{
        ClearState( State.Shooting_singleShot );
        SetIdle(0.033f);
		_shotFinishDelayedCall = null;
	}

	/// <summary>
	/// True only when every bit of state is set; for None it is always true.
	/// </summary>
	private bool IsState(State state)
	{
		if ((_state & state) == state)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when at least one of the given bits is set; every flag is a positive bit, so the &gt; 0
	/// test works.
	/// </summary>
	private bool IsAnyState(State combinedStates)
	{
		if ((_state & combinedStates) > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds the mask of every State bit not in combinedStates and tests _state against it.
	/// Example: SetIdle passes Walking | Idle, so idle is refused while any action flag such as
	/// Reloading or Shooting_singleShot is set.
	/// </summary>
	private bool IsAnyStateExcept(State combinedStates)
	{
		State allExceptCombinedStates = State.None;
		foreach (State state in System.Enum.GetValues(typeof(State)))
		{
			if ((combinedStates & state) == 0)
			{
				allExceptCombinedStates |= state;
			}
		}
		if ((_state & allExceptCombinedStates) > 0)
		{
			return true;
		}
		return false;
	}

	private void SetState(State state)
	{
		_state |= state;
	}

	private void ClearState(State state)
	{
		_state &= ~state;
	}

	#endregion

	#region EncueueingMethods

	/// <summary>
	/// Inserted at the front and taken from the back, giving first-in first-out order. A repeated
	/// request is ignored, so an action keeps its first place in the queue.
	/// </summary>
	private void EnqueueAction(State action)
	{
		if (_actionsQueue.Contains(action) == false)
		{
			_actionsQueue.Insert(0, action);
		}
	}

	private void RemoveActionFromQueue(State action)
	{
		if (_actionsQueue.Contains(action))
		{
			_actionsQueue.Remove(action);
		}
	}

	/// <summary>
	/// Takes the oldest queued action and calls its normal entry point, which may queue it again if
	/// it still cannot run. When the entry point returns false, the next queued action is tried in
	/// the same frame, so a chain of refusals can empty the queue in one call. When the action's
	/// state is already set, the next queued action runs first and this one is still dispatched
	/// afterwards.
	/// </summary>
	private void ExecuteEncueuedAction()
	{
		if (_actionsQueue.Count <= 0)
		{
			return;
		}

		int lastActionIndex = _actionsQueue.Count - 1;
		State action = _actionsQueue[lastActionIndex];
		_actionsQueue.RemoveAt(lastActionIndex);

		if (IsState(action))
		{
			ExecuteEncueuedAction();
		}

		bool actionExecuted = true;
		switch (action)
		{
			case State.Reloading:
				actionExecuted = Reload();
				break;
			case State.Switching:
				actionExecuted = SwitchTo(_switchingToIndex);
				break;
			case State.Zooming:
				// A queued zoom toggles the current mode; SetZoomMode queues it only for a
				// zoom-out request.
				actionExecuted = SetZoomMode(!_zoomMode);
				break;
			case State.Shooting:
				actionExecuted = ShootStart();
				break;
			case State.Slashing:
				actionExecuted = UseKnife();
				break;
			case State.Throwing:
				actionExecuted = ThrowGrenade();
				break;
			case State.Injecting:
				// Runs only when UseAdrenaline has stored an item; otherwise the action counts as
				// done.
				if (_bulletTimeItem != null)
				{
					actionExecuted = UseAdrenaline(_bulletTimeItem);
				}
				break;
			case State.Walking:
				actionExecuted = WalkWithWeapon();
				break;
			default:
				DDebug.LogError("Trying to execute action that is not handled. Action \"" + action + "\"", LogTags.defaultTag);
				break;
		}

		if (!actionExecuted)
		{
			ExecuteEncueuedAction();
		}

	}

	#endregion

	#region InputMethods

	/// <summary>
	/// Turns aim mode on or off. It refuses an unchanged value, an uninitialized weapon and a
	/// weapon without aim mode. During a reload, switch, throw, injection or knife action, a
	/// zoom-out is queued and true is returned, while a zoom-in is dropped but also returns true.
	/// With zooming disabled, only zoom-in is refused. Otherwise the mode changes at once,
	/// interrupting shooting or reloading, and Zooming stays set for AIM_ANIM_TIME.
	/// </summary>
	public bool SetZoomMode(bool value)
	{
		if (value == _zoomMode)
		{
			return false;
		}
		if (!_initialized)
		{
			return false;
		}
		if (!_weaponry.CurrWeaponItem.aimModeAvailable)
		{
           return false;
		}


		if (IsState(State.Zooming))
		{
			return _zoomMode == value;
		}
		if (IsAnyState(State.Reloading | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{

			if (value == false)
			{
				EnqueueAction(State.Zooming);
			}
			return true;
		}
		if (_zoomingEnabled == false)
		{
			if (value)
			{
				return false;
			}
		}
		_zoomMode = value;
		_timeSinceZoomingStart = 0f;
		RemoveActionFromQueue(State.Zooming);
		bool interrupted = InterruptInterruptableStates(State.Zooming);
		SetAnimation(WeaponAnim.idle, _zoomMode, -1f, AIM_ANIM_TIME, interrupted);
		SetState(State.Zooming);

		CameraZoom(_zoomMode);
		UpdateAimSign();
		UpdateMuzzleFlash();

		// Hands are hidden while aiming with a collimator weapon and shown otherwise, unless
		// _isMajorHidden is set.
		if (_zoomMode == true && !_weaponry.CurrWeaponItem.noColimator)
		{
            MakeHandsInvisible();
		}else if ( _isMajorHidden == false )
		{
            MakeHandsVisible();
		}

		Evt<bool>.Dispatch("PlayerWeapon.zoom", _zoomMode);

		return true;
	}

	/// <summary>
	/// Leaves zoom mode and snaps to the shot pose with no blend; does nothing outside zoom mode.
	/// </summary>
	public void ForceCorrectPositionForKillCam()
	{
		if (!_initialized)
		{
			return;
		}

		if (_zoomMode)
		{
			SetZoomMode(false);
			SetAnimation(WeaponAnim.startShoot, false, -1f, 0f);
		}
	}

	/// <summary>
	/// Moves only the camera zoom; aim state, hands and sign stay as they are.
	/// </summary>
	public void ZoomCameraWithoutAiming(bool zoom = false, bool setInstantly = false)
	{
		CameraZoom(zoom, setInstantly);
	}

	/// <summary>
	/// Refused when already walking or already queued. During a reload, throw, injection or knife
	/// action it is queued. Walking replaces Idle.
	/// </summary>
	public bool WalkWithWeapon()
	{
		if (IsState(State.Walking) || IsEnqueued(State.Walking))
		{
			return false;
		}
		if (IsAnyState(State.Reloading | State.Throwing | State.Injecting | State.Slashing))
		{
			EnqueueAction(State.Walking);
			return true;
		}
		SetState(State.Walking);

		ClearState(State.Idle);
		
		RemoveActionFromQueue(State.Walking);

		SetAnimation(WeaponAnim.walk, _zoomMode, -1f, 0.15f);
        return true;
	}

    /// <summary>
    /// Allowed only when no flag except Walking or Idle is set. Walking is dropped and any queued
    /// walk is removed.
    /// </summary>
    public bool SetIdle(float blendTime = 0.15f, float duration = -1 , bool rewindFadingOutAnimation = false)
    {
        if (IsAnyStateExcept(State.Walking | State.Idle))
        {
            return false;
        }
 
		SetAnimation(WeaponAnim.idle, _zoomMode ,duration , blendTime , rewindFadingOutAnimation);
        SetState(State.Idle);

		ClearState(State.Walking);

		RemoveActionFromQueue(State.Walking);

        return true;
    }

	

	/// <summary>
	/// Only marks Shooting; Update fires whenever the cooldown allows. During a zoom, reload,
	/// switch or gear action the request is queued. A negative cooldown left over by Update is
	/// clamped to zero.
	/// </summary>
	public bool ShootStart()
	{
		if (!_initialized || _deadlyWeaponsEnabled == false)
		{
			return false;
		}

		if (IsState(State.Shooting))
		{
			return false;
		}
		if (IsAnyState(State.Zooming | State.Reloading | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{
			EnqueueAction(State.Shooting);
			return true;
		}

		_timeLeftToNextShot = _timeLeftToNextShot > 0 ? _timeLeftToNextShot : 0f;
		if (_isCurrentWeaponSpecial)
		{
			_weaponry.CurrWeaponScpecialController.OnShootingStart();
		}
		SetState(State.Shooting);
		RemoveActionFromQueue(State.Shooting);
		return true;
	}

	public void ShootStop()
	{
		if (!_initialized)
		{
			return;
		}
		// Dropping the queued request keeps a released trigger from firing after the current
		// action.
		RemoveActionFromQueue(State.Shooting);
		StopShooting();
	}

	/// <summary>
	/// Refused when disabled, when the clip is full or when already reloading. During a zoom, shot
	/// animation, switch or gear action it is queued, and in zoom mode it is queued and a zoom-out
	/// starts. Otherwise it interrupts shooting, copies the weapon's Cooldown as its duration and
	/// animation length, and schedules the reload sound after the weapon's delay. Update completes
	/// it.
	/// </summary>
	public bool Reload()
	{
		if (!_initialized)
		{
			return false;
		}
		if (_reloadingEnabled == false || _weaponry.CurrWeaponState.clipBulletsLeft == _weaponry.CurrWeaponItem.ClipCapacity)
		{
			return false;
		}

		if (IsState(State.Reloading))
		{
			return false;
		}
		if (IsAnyState(State.Zooming | State.Shooting_singleShot | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{
			EnqueueAction(State.Reloading);
			return true;
		}
		if (_zoomMode)
		{
			EnqueueAction(State.Reloading);
			SetZoomMode(false);
			return true;
		}

		_timeSinceReloadStart = 0f;

		RemoveActionFromQueue(State.Reloading);
		bool interrupted = InterruptInterruptableStates(State.Reloading);
		_currWeaponCooldown = _weaponry.CurrWeaponItem.Cooldown;
		SetState(State.Reloading);
		SetAnimation(WeaponAnim.reload, _zoomMode, _currWeaponCooldown, 0.3f, false);
		if (_isCurrentWeaponSpecial)
		{
			_weaponry.CurrWeaponScpecialController.OnReload();
		}
		if (_weaponry.CurrWeaponSounds.reloadSound && _playerManager.PlayerSoundsEnabled)
		{
			CancelReloadSound();
			_reloadSoundDelayedCall = Delayed.Call(_weaponry.CurrWeaponSounds.reloadSoundDelay, () =>
			{
				_audioSource.PlayOneShot(_weaponry.CurrWeaponSounds.reloadSound);
			});
		}

		return true;
	}

	/// <summary>
	/// Fills the clip without touching the state or playing any animation.
	/// </summary>
	public void ReloadImmediately()
	{
		_weaponry.CurrWeaponState.clipBulletsLeft = _weaponry.CurrWeaponItem.ClipCapacity;
	}

	/// <summary>
	/// Refused, not queued, when deadly weapons or shooting are off or another zoom, switch or gear
	/// action is running. Otherwise the grenade is created inactive on the hand bone, the weapon is
	/// lowered, and Update's throw branch takes over.
	/// </summary>
	public bool ThrowGrenade()
	{
		if (!_initialized || _deadlyWeaponsEnabled == false)
		{
			return false;
		}

		if (ShootingEnabled == false || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{
			return false;
		}
		// In aim mode the throw is queued and runs from the queue once the zoom-out has finished.
		// HandGrenadeUsed is dispatched when that queued throw runs.
		if (_zoomMode)
		{
			EnqueueAction(State.Throwing);
			SetZoomMode(false);
		  
			return true;
		}
		_timeSinceThrowingStart = 0f;
		grenade = (Instantiate(grenadePrefab, grenadeBone.transform.position, Quaternion.identity) as GameObject).GetComponent<HandGrenade>();
		grenade.transform.parent = grenadeBone.transform;
		grenade.gameObject.SetActive(false);


		RemoveActionFromQueue(State.Throwing);
		InterruptInterruptableStates(State.Throwing);
		MoveWeaponDown();
		SetState(State.Throwing);

		Evt.Dispatch("HandGrenadeUsed");
		return true;
	}

	/// <summary>
	/// The item is stored before the zoom check so that a queued injection uses it. Unlike the
	/// grenade and the knife, this does not check _deadlyWeaponsEnabled. The syringe becomes
	/// visible at once while the weapon lowers.
	/// </summary>
	public bool UseAdrenaline(BulletTimeItem bulletTimeItem)
	{
		if (!_initialized)
		{
			return false;
		}

		if (ShootingEnabled == false || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{
			return false;
		}
		_bulletTimeItem = bulletTimeItem;
		if (_zoomMode)
		{
			EnqueueAction(State.Injecting);
			SetZoomMode(false);
			return true;
		}
		_timeSinceUsingSyrineStart = 0f;
		adrenalineRenderer.SetActive(true);
		RemoveActionFromQueue(State.Injecting);
		InterruptInterruptableStates(State.Injecting);
		MoveWeaponDown();
		SetState(State.Injecting);
		
		return true;
	}

	public bool UseKnife()
	{
		if (!_initialized || _deadlyWeaponsEnabled == false)
		{
			return false;
		}

		if (ShootingEnabled == false || IsAnyState(State.Zooming | State.Switching | State.Throwing | State.Injecting | State.Slashing))
		{
			return false;
		}
		// The stab flags are cleared before anything else so a fresh knife timeline starts.
		ClearState(State.Slashing_stabStopped);
		ClearState(State.Slashing_stabStarted);
		if (_zoomMode)
		{
			EnqueueAction(State.Slashing);
			SetZoomMode(false);
			return true;
		}
		_timeSinceUsingKnifeStart = 0f;
		knifeRenderer.SetActive(true);
		RemoveActionFromQueue(State.Slashing);
		InterruptInterruptableStates(State.Slashing);
		MoveWeaponDown();
		SetState(State.Slashing);
		return true;
	}

	/// <summary>
	/// Switches to the previous weapon, the second entry of the most-recently-used list; with a
	/// single weapon it returns false.
	/// </summary>
	public bool Switch()
	{
		cachedDamage = -1f;
		if (!_initialized)
		{
			return false;
		}
		if (_equippedWeapons.Count < 2)
		{
			return false;
		}
		return SwitchTo(_equippedWeapons[1]);
	}

	public bool SwitchTo(string weaponKey)
	{
		cachedDamage = -1f;
		if (!_initialized)
		{
			return false;
		}
		// Looks the index up in Weaponry by item key.
		return SwitchTo(_weaponry.GetWeaponIndex(weaponKey));
	}

	public bool IsEnqueued(State action)
	{
		return _actionsQueue.Contains(action);
	}

	public void SetPlayerBody(GameObject obj)
	{
		playerBody = obj;
	}

	public void SetKnifeRenderer(GameObject obj)
	{
		knifeRenderer = obj;
	}

	public void SetKnifeCollider(GameObject obj)
	{
		knifeCollider = obj;
	}

	public void SetAdrenalineRenderer(GameObject obj)
	{
		adrenalineRenderer = obj;
	}

	public void SetGrenadeBone(GameObject obj)
	{
		grenadeBone = obj;
	}


	#endregion

	/// <summary>
	/// Each registration is paired with an Unregister in UnregisterEvents, called from OnDestroy,
	/// using the same names and handlers.
	/// </summary>
	private void RegisterEvents()
	{
		EvtBase<EvtDelegate>.Register("PlayerWeapon.EnableShooting", EnableShooting);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.DisableShooting", DisableShooting);
		EvtBase<EvtDelegate<bool>>.Register("PlayerWeapon.DeadlyWeaponsEnabled", DeadlyWeaponsEnabled);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandVisible", MakeWeaponsAndHandVisible);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandInvisible", MakeWeaponsAndHandInvisible);

		EvtBase<EvtDelegate<bool>>.Register("PlayerManager.PLAYER_SOUNDS_ENABLED", PlayerSoundsEnabled);

		EvtBase<EvtDelegate>.Register("PlayerWeapon.EnableInfiniteAmmo", EnableInfiniteAmmo);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.DisableInfiniteAmmo", DisableInfiniteAmmo);


	}

	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.EnableShooting", EnableShooting);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.DisableShooting", DisableShooting);
		EvtBase<EvtDelegate<bool>>.Unregister("PlayerWeapon.DeadlyWeaponsEnabled", DeadlyWeaponsEnabled);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandVisible", MakeWeaponsAndHandVisible);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandInvisible", MakeWeaponsAndHandInvisible);

		EvtBase<EvtDelegate<bool>>.Unregister("PlayerManager.PLAYER_SOUNDS_ENABLED", PlayerSoundsEnabled);

		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.EnableInfiniteAmmo", EnableInfiniteAmmo);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.DisableInfiniteAmmo", DisableInfiniteAmmo);

	}

	/// <summary>
	/// Acts only when hidden and initialized: shows the current weapon and the hands and clears
	/// _isMajorHidden.
	/// </summary>
	private void MakeWeaponsAndHandVisible()
	{
		if (!_isMajorHidden || !_initialized)
		{
			return;
		}
		_weaponry.CurrWeaponGO.SetActive(true);

		MakeHandsVisible();

		this._isMajorHidden = false;

	}

	/// <summary>
	/// Finds the child named "hand" on first use and caches it.
	/// </summary>
	private void MakeHandsVisible()
	{
		if (_majorHands == null)
		{
			_majorHands = playerBody.FindGameObjectWithNameInChilds("hand");
		}

		_majorHands.SetActive(true);
	}

	/// <summary>
	/// Also removes a queued zoom. Does nothing when the component is disabled, not initialized or
	/// already hidden.
	/// </summary>
	private void MakeWeaponsAndHandInvisible()
	{
		if (this.enabled && _initialized && this != null)
		{
			if (_isMajorHidden)
			{
				return;
			}
	 
			RemoveActionFromQueue(State.Zooming);
			if (_weaponry != null && _weaponry.CurrWeaponGO != null)
			{
				_weaponry.CurrWeaponGO.SetActive(false);
			}
			MakeHandsInvisible();
			_isMajorHidden = true;
		}
		
	}

	private void MakeHandsInvisible()
	{
		if (_majorHands == null)
		{
		  _majorHands = playerBody.FindGameObjectWithNameInChilds("hand");
		}
		_majorHands.SetActive(false);
	}


	private void EnableShooting()
	{
		this._shootingEnabled = true;
	}

	private void DisableShooting()
	{
		this._shootingEnabled = false;
       
	}


	/// <summary>
	/// While false, ShootStart, ThrowGrenade and UseKnife refuse to start.
	/// </summary>
	private void DeadlyWeaponsEnabled(bool value)
	{
		_deadlyWeaponsEnabled = value;
	}

	/// <summary>
	/// Forwards to the projectile emitter; playback in this class reads PlayerSoundsEnabled from
	/// PlayerManager instead.
	/// </summary>
	private void PlayerSoundsEnabled(bool enabled)
	{
		_projectileEmitter.SoundsEnabled = enabled;
	}

	private void EditorInput()
	{
	}

	/// <summary>
	/// Event names used with Evt; several match the literal strings registered in RegisterEvents
	/// and dispatched above.
	/// </summary>
	public struct Events
	{
		public const string PLAYER_WEAPON_INITIALIZED = "PlayerWeapon.PlayerWeaponInitialized";
		public const string WEAPON_SWITCH = "PlayerWeapon.WeaponSwitch";
		public const string TARGETTING_ENEMY = "PlayerWeapon.TargettingEnemy";
		public const string SHOT_MISSED = "PlayerWeapon.ShotMissed";
		public const string EXPLODING_OBJECT_HIT = "PlayerWeapon.ExplodingObjectHit"; // sends transform of hit object
		public const string ENABLE_SHOOTING = "PlayerWeapon.EnableShooting";
		public const string DISABLE_SHOOTING = "PlayerWeapon.DisableShooting";
		public const string DEADLY_WEAPONS_ENABLED = "PlayerWeapon.DeadlyWeaponsEnabled";
		public const string MAKE_WEAPONS_AND_HANDS_VISIBLE = "PlayerWeapon.MakeWeaponsAndHandVisible";
		public const string MAKE_WEAPONS_AND_HANDS_INVISIBLE = "PlayerWeapon.MakeWeaponsAndHandInvisible";
		public const string SHOT_FIRED = "PlayerWeapon.ShotFired";   //sends Ray, hitPosition, GameObject

		public const string ZOOM = "PlayerWeapon.zoom"; // sends bool, true for zoom mode
		
		public const string ENABLE_INFINITE_AMMO = "PlayerWeapon.EnableInfiniteAmmo";
		public const string DISABLE_INFINITE_AMMO = "PlayerWeapon.DisableInfiniteAmmo";
	}

	private enum WeaponAnim
	{
		idle,
		startShoot,
		reload,
		hideWeapon,
		showWeapon,
		throwGrenade,
		useAdrenaline,
		useKnife,
		walk
	};

	#region LastHitBullet

	/// <summary>
	/// Reused lists cleared at the start of every Shoot. After a shot they hold the hit positions
	/// and bullets of the pellets that hit something.
	/// </summary>
	private BetterList<Vector3> _lastBulletsHitPosition = new BetterList<Vector3>();
	private BetterList<GameObject> _lastBullets = new BetterList<GameObject>();

	#endregion

	/// <summary>
	/// While set, Shoot leaves the clip count unchanged.
	/// </summary>
	private void EnableInfiniteAmmo()
	{
		_infiniteAmmo = true;
	}

	private void DisableInfiniteAmmo()
	{
		_infiniteAmmo = false;
	}
}
