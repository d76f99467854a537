/*
 * Abstract base for weapon emitters. Subclasses implement Emit. This class forwards the decal,
 * particle and sound switches to an IProjectileHitResolver that Awake finds on the same
 * GameObject. It also holds shared shot settings such as speed and owner ID. Through
 * PrecomputeEnemyDamage it predicts an enemy's health before the projectile lands, and flags the
 * shot for the final kill camera when it would finish the last enemy that counts.
 */
using UnityEngine;

public abstract class ProjectileEmitter : MonoBehaviour, IProjectileEmitter
{
	/// <summary>
	/// Emits a projectile along the given path
	/// </summary>
	/// <param name="projectile">Transform component containing renderer of projectile model</param>
	/// <param name="projectilePath">Ray of projectile path inc casting direction and penetration distance</param>
	/// <param name="projectileDamage">Base damage of projectile</param>
	/// <param name="projectileDestination">Destination of flight</param>
	public abstract GameObject Emit(Transform projectile, Ray projectilePath, float projectileDamage, out Vector3 projectileDestination, float damageEnvironment);

	#region Interface

	/// <summary>
	/// These three properties use the resolver directly, so they need an IProjectileHitResolver on
	/// the same GameObject. Only SetSounds tolerates its absence.
	/// </summary>
	public bool DecalsEnabled 
	{
		get { return _projectileHitResolver.DecalsEnabled; }
		set { _projectileHitResolver.DecalsEnabled = value; }
	}
	public bool ParticlesEnabled {
		get { return _projectileHitResolver.ParticlesEnabled; }
		set { _projectileHitResolver.ParticlesEnabled = value; }
	}    
	public bool SoundsEnabled {
		get { return _projectileHitResolver.SoundsEnabled; }
		set { _projectileHitResolver.SoundsEnabled = value; }
	}

	#endregion

	#region Sounds, statistic, particles

	protected IProjectileHitResolver _projectileHitResolver;

	/// <summary>
	/// Runs before any property or SetSounds call can reach the resolver, because it caches the
	/// resolver that all of them go through.
	/// </summary>
	public void Awake()
    {
		_projectileHitResolver = GetComponent<IProjectileHitResolver>();
    }

	public void SetSounds(PlayerSoundSet sounds) {
		if(_projectileHitResolver != null) {
			_projectileHitResolver.SetSounds(sounds);
		}
	}

	#endregion

	#region Serialize fields

	/// <summary>
	/// Origin projectile speed
	/// </summary>
	[SerializeField]
	protected float _projectileSpeed = -1.0f;

	/// <summary>
	/// Mask of all hittable objects
	/// </summary>
	protected int _hittableObjectsMask;

	#endregion

	#region Emitter interface

	/// <summary>
	/// Zero or negative speeds are ignored and the previous value is kept. The serialized default
	/// is -1.
	/// </summary>
	public void SetProjectileSpeed(float speed)
	{
		if (speed > 0)
			_projectileSpeed = speed;
	}

	protected string _ownerID = "Unknown";

	public void SetOwnerID(string ownerID)
	{
		_ownerID = ownerID;
	}

	#endregion

	#region Damage

	protected Enemy _enemy;
	protected EnemyPointer _pointer;
	protected Enemy.BodyPart _bodyPart;

	protected bool isUberEpicBullet = false;

	#region Precompute

	/// <summary>
	/// Looks up the enemy through the hit object's EnemyPointer. For a live enemy it then lowers
	/// futureHp, or clears futureHelmet, on that enemy. It leaves _enemy, _pointer and _bodyPart
	/// set for the subclass to use afterwards.
	/// </summary>
	protected void PrecomputeEnemyDamage(float bulletDamage, GameObject enemyGO, Vector3 hitPos){
		_enemy = null;
        _pointer = null;
        _pointer = enemyGO.GetComponent<EnemyPointer>();
		if(_pointer != null){
			_enemy = _pointer.enemyPointer;
		}
        else {
			DDebug.LogWarning("Enemy should have EnemyPointer script attached", LogTags.defaultTag);
		}
		
		if(_enemy != null && !_enemy.Equals(null) && _enemy.alive){
			_bodyPart = Enemy.BodyPart.body;
			// The body part comes from the hit collider's tag. "EnemyHead" maps to head and
			// "EnemyLimb" maps to limb; any other tag counts as body.
			if(enemyGO.tag == "EnemyHead"){
				_bodyPart = Enemy.BodyPart.head;
			}
			else if(enemyGO.tag == "EnemyLimb"){
				_bodyPart = Enemy.BodyPart.limb;
			}	

			// A head hit on an enemy with a predicted helmet only removes the helmet and predicts
			// no damage. The next head hit subtracts ComputeDamage(damage, head).
			if (_bodyPart == Enemy.BodyPart.head && _enemy.futureHelmet) {
				_enemy.futureHelmet = false;
			}
			else {
				_enemy.futureHp -= EnemyHitHelpers.ComputeDamage(bulletDamage, _bodyPart);
				// Immortal enemies are clamped to at least 1. For example, a futureHp of 0.5 minus
				// 3 becomes 1, so they never count as predicted dead.
				if (_enemy.immortal) {
					_enemy.futureHp = Mathf.Max(_enemy.futureHp, 1.0f); // Make sure we don't precompute being dead
				}
			}

			// The shot is flagged only if the weapon's CameraAnimations has the final kill camera
			// enabled. One of two cases must also hold: a snowman is the single enemy left on the
			// last wave, or the main kill task reports this enemy as the last to kill.
			if (_enemy != null && _enemy.futureHp <= 0) {
				var task = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MainTask as TaskKill;
				var isLastLifeEnemyId = UnityHelpers.MonoSingleton<PlayerManager>.instance.EnemiesLeftInCurrentWave == 1
					&& Enemy.EnemyType.snowman == _enemy.type
					&& UnityHelpers.MonoSingleton<PlayerManager>.instance.IsOnLastWave;
				bool isTaskKillLastEnemy = task != null && task.IsLastEnemyToKill(_enemy);
				var weapon = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon;
				var camAnim = weapon.gameObject.GetComponent<CameraAnimations>();
				if(camAnim.finalKillCamEnabled){					
					if(isLastLifeEnemyId || isTaskKillLastEnemy){
						isUberEpicBullet = true;
					}						
				}
			}
			
		}
	}

	#endregion

	#region Hits

	/// <summary>
	/// Dispatches the board under "AbstractTargetBoard.WILL_BE_TARGET_SHOT". Objects without an
	/// AbstractTargetBoard are ignored.
	/// </summary>
	protected void TargetBoardWillBeHit(GameObject targetBoard) {
		var board = targetBoard.GetComponent<AbstractTargetBoard>();
		if (board) {
			Evt<AbstractTargetBoard>.Dispatch("AbstractTargetBoard.WILL_BE_TARGET_SHOT", board);
		}
	}

	#endregion

	#endregion
}
