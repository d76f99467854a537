/*
 * Fires a player bullet as a ray along the given path against the enemy, default, floor and shield
 * layers, then moves the pooled bullet transform toward the result. On a hit, tag-specific work
 * runs first. For an exploding object, it collects live enemies within the blast radius into
 * CameraAnimations and may flag a final kill. The bullet then travels by a MoveTo followed by a
 * Call that resolves the hit and returns it to BulletsPool. When the final-kill flag is set, the
 * Call is held for the UberEpicHit event instead.
 */
using UnityEngine;
using UnityHelpers;

public class BulletEmitter : ProjectileEmitter {

	public const float BULLET_SPEED = 100;

	float _time;
	Sequence _sequence;
	MoveTo _moveTo;
	/// <summary>
	/// Hold the last hit's Call and bullet between Emit and UberEpicHit, which replays that Call
	/// when the event fires; each Emit that hits replaces _call.
	/// </summary>
	Call _call;
	Transform _bullet;
	bool isUberEpicBarrel;

	public new void Awake() {
		base.Awake();
		_hittableObjectsMask = LayerMask.GetMask("Enemies", "Default", "Floor", "Shield");
		Evt.Register("UberEpicHit", UberEpicHit);
	}

	public void Start() {
		// A negative _projectileSpeed falls back to BULLET_SPEED.
		if(_projectileSpeed < 0.0f) {
			_projectileSpeed = BULLET_SPEED;
		}
	}

	void OnDestroy() {
		Evt.Unregister("UberEpicHit", UberEpicHit);
	}

	private void UberEpicHit() {
		if (_call != null && _bullet!= null) {
			this._call.Start(this._bullet.gameObject);
		}
	}

	public sealed override GameObject Emit(Transform bullet, Ray bulletPath, float bulletDamage, out Vector3 bulletDestination, float environmentDamage = 0.5f) {
		RaycastHit hitInfo;
		if(Physics.Raycast(bulletPath, out hitInfo, float.PositiveInfinity, _hittableObjectsMask)) {
			GameObject obj = hitInfo.collider.gameObject;
			Vector3 hitPointWorldSpace = hitInfo.point;
			bulletDestination = hitPointWorldSpace;
			if(obj.tag == "Enemy" || obj.tag == "EnemyHead" || obj.tag == "EnemyLimb") {
				PrecomputeEnemyDamage(bulletDamage, obj, hitPointWorldSpace);
			} else if(obj.tag == "TargetWoodenBoard" || obj.tag == "TargetMetalBoard") {
				TargetBoardWillBeHit(obj.gameObject);
			} else if(obj.tag == "Exploding Object"){
				Transform dynamicObject = null;
				CameraAnimations cameraAnimations = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.gameObject.GetComponent<CameraAnimations>();
				dynamicObject = GameObject.Find("Dynamic").transform;

				// Running count of enemies caught by this blast; a ground enemy on the last wave
				// counts as the final kill once the count reaches the enemies left, e.g. with 2
				// left the second one found in range gives 2 <= 2.
				int enemiesAffectedByExplosiveBarrel = 0;
				foreach (Transform item in dynamicObject) {
					Enemy enemyInArray = item.GetComponent<Enemy>();
					if (!item.gameObject.activeSelf || !enemyInArray) {
						continue;
					}
					Vector3 distance = item.position - obj.transform.position;
					// Compares squared lengths so no square root is needed: radius 5 accepts a
					// sqrMagnitude below 25.
					if (distance.sqrMagnitude < Mathf.Pow(obj.GetComponentInChildren<ObjectExplosion>().explosionRadius, 2) && enemyInArray != null &&
					    enemyInArray.alive && !enemyInArray.immuneToBarrelDamage) {
						enemiesAffectedByExplosiveBarrel++;
						TaskKill lastEnemyToKillMission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.MainTask as TaskKill;
						bool isLastEnemyKilledConditional1 =
							UnityHelpers.MonoSingleton<PlayerManager>.instance.EnemiesLeftInCurrentWave <= enemiesAffectedByExplosiveBarrel &&
							enemyInArray.type == BaseEnemy.EnemyType.Ground &&
							UnityHelpers.MonoSingleton<PlayerManager>.instance.IsOnLastWave;
						bool isLastEnemyKilledConditional2 = (lastEnemyToKillMission != null) ? lastEnemyToKillMission.IsLastEnemyToKill(enemyInArray) : false;
						// Every enemy in range is listed for the barrel kill cam, whether or not
						// it is the final kill.
						cameraAnimations.enemiesInExplosionRadius.Add(enemyInArray);
						if (cameraAnimations.finalKillCamEnabled) {
							if (isLastEnemyKilledConditional1 || isLastEnemyKilledConditional2) {
								isUberEpicBullet = true;
								cameraAnimations.lastEnemyInExplosionRadius = enemyInArray;
							}
						}
					}
				}
			}
			this._time = (hitPointWorldSpace - bulletPath.origin).magnitude / _projectileSpeed;
			this._time = 0.01f;

			bullet.LookAt(hitPointWorldSpace);

			// The closure captures this hit's object, hit info and bullet, so running it later
			// still resolves this shot.
			_call = new Call (delegate {
				_projectileHitResolver.Hit(obj, hitInfo, bulletPath, bulletDamage, _ownerID, environmentDamage);
				MonoSingleton<BulletsPool>.instance.ReleasePlayerBullet(bullet);
			});

			if (!isUberEpicBullet) {
				_moveTo = new MoveTo(hitPointWorldSpace, _time, false);
				_sequence = new Sequence(_moveTo, _call);
				_sequence.Start(bullet.gameObject);
			} else {
				this._bullet = bullet;
			}

			return obj;
		} else {
			// A miss flies the bullet 20 units along the ray; at the default speed of 100 that
			// takes 20 / 100 = 0.2 seconds before release.
			Vector3 destination = bulletPath.origin + bulletPath.direction * 20.0f;
			bulletDestination = destination;

			bullet.LookAt(destination);
			
			_time = (destination - bulletPath.origin).magnitude / _projectileSpeed;

			_moveTo = new MoveTo(destination, _time, false);

			_call = new Call (delegate ()  {
				MonoSingleton<BulletsPool>.instance.ReleasePlayerBullet(bullet);
			});

			_sequence = new Sequence(_moveTo, _call);
			_sequence.Start(bullet.gameObject);
			return null;
		}
	}
}
