/*
 * Applies the effects of one projectile impact, chosen by the hit object's tag. Enemies take
 * damage through EnemyHitHelpers, grenades and missiles are set off, exploding objects and target
 * boards react, and other surfaces get a sound, a bullet decal and particles. Sound volume falls
 * with distance from the shot origin. Particles come from the shared ParticlesPool. The decal and
 * particle switches can be set directly or through two global bool events, which Awake registers
 * and OnDestroy removes. Hit returns false for a null object, a dead enemy and every environment
 * surface, and true otherwise.
 */
using UnityEngine;

public class ProjectileHitResolver : MonoBehaviour, IProjectileHitResolver 
{
    /// <summary>
    /// DECALS_ENABLED and PARTICLES_ENABLED are the bool events this component listens to.
    /// </summary>
    public struct Events
    {
        public const string EXPLODING_OBJECT_HIT = "PlayerWeapon.ExplodingObjectHit";
        public const string DECALS_ENABLED = "PlayerWeapon.DecalsEnabled";
        public const string PARTICLES_ENABLED = "PlayerWeapon.ParticlesEnabled";
    }

    [SerializeField]
    private AudioSource _ProjectileImpactAudioSource;

    /// <summary>
    /// Stays null until SetSounds is called; until then every Play*Sound method plays nothing.
    /// </summary>
    private IHitSounds _playerSoundSet;
    private PlayerBulletDecals _bulletDecals;
    
    /// <summary>
    /// Time, in seconds since level load, of the last environment hit that passed the rate limit.
    /// It is shared by all Hit calls on this component.
    /// </summary>
    private float _lastHitTime;

    /// <summary>
    /// Scratch fields reused by every Hit call. They hold only the latest impact's values.
    /// </summary>
    private Vector3 _hitPosition;
    private string _hitObjectTag;
    private Vector3 _shotDistance;
    private EnemyPointer _pointer;
    private Enemy _enemy;
    private AudioClip _sound;
    private float _timeSinceLevelLoad;

    private Vector3 _particleRotation;
    private Transform _particle;
    private Transform _particleAround;
    private float _volume;

    private bool _decalsEnabled = true;
    public bool DecalsEnabled {
        get {
            return _decalsEnabled;
        }
        set {
            _decalsEnabled = value;
        }
    }

    private bool _particlesEnabled = true;
    public bool ParticlesEnabled {
        get {
            return _particlesEnabled;
        }
        set {
            _particlesEnabled = value;
        }
    }

    private bool _soundsEnabled = true;
    public bool SoundsEnabled {
        get {
            return _soundsEnabled;
        }
        set {
            _soundsEnabled = value;
        }
    }

    public void Awake()
    {
        _bulletDecals = gameObject.GetComponent<PlayerBulletDecals>();
        RegisterEvents();
    }

    public void OnDestroy()
    {
        UnregisterEvents();
    }

    public void SetSounds(IHitSounds sounds) {
        _playerSoundSet = sounds;
    }

    public bool Hit(GameObject hitObject, RaycastHit hitInfo, Ray projectilePath, float damage, string shooterID = "unknown", float environmentDamage = 0.5f) {
        if (hitObject == null) {
            return false;
        }

        _hitPosition = hitInfo.point;
        _hitObjectTag = hitObject.tag;
        // Vector from the ray origin to the impact point. Its length sets the sound volume and
        // whether surface particles spawn.
        _shotDistance = _hitPosition - projectilePath.origin;

        if (_hitObjectTag == "Enemy") {
            // An enemy-tagged object without an EnemyPointer gets no damage but still makes Hit
            // return true.
            _pointer = hitObject.GetComponent<EnemyPointer>();
            if (_pointer) {
                _enemy = _pointer.enemyPointer;
                if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
                    return false;

                EnemyHitHelpers.HitEnemyLogic(_enemy, damage, _hitPosition, false, 1); // 1 is base wound
            }
        }

        else if (_hitObjectTag == "EnemyHead") {
            _pointer = hitObject.GetComponent<EnemyPointer>();
            if (_pointer) {
                _enemy = _pointer.enemyPointer;
                if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
                    return false;

                EnemyHitHelpers.HeadshotHitEnemyLogic(_enemy, damage, _hitPosition);
            }
        }

        else if (_hitObjectTag == "EnemyLimb") {
            _pointer = hitObject.GetComponent<EnemyPointer>();
            if (_pointer) {
                _enemy = _pointer.enemyPointer;
                if (_enemy == null || _enemy.Equals(null) || !_enemy.alive)
                    return false;

                EnemyHitHelpers.LimbHitEnemyLogic(_enemy, damage, _hitPosition, false, 1); // 1 is base wound
            }
        }


        //will be destroyed but we need to disable tag so multiple shots on it won't blow it twice
        else if (_hitObjectTag == "Grenade" || _hitObjectTag == "RpgMissle") {
            // The dispatch happens before the retag. Once the object is tagged "AlreadyShot", a
            // later Hit on it falls into the environment branch instead of setting it off again.
            Evt<GameObject>.Dispatch("PlayerWeapon.projectileDestroyed", hitObject);
            hitObject.tag = "AlreadyShot";
            EnemyHitHelpers.GrenadeHit(hitObject);
        }

        else if (_hitObjectTag == "Exploding Object") {
            if (_soundsEnabled)
                PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
            // The ObjectExplosion is also searched for in the object's children.
            var explosion = hitObject.GetComponentInChildren<ObjectExplosion>();
            if (explosion) {
                explosion.StartExplosion();
            }
        }

        else if (_hitObjectTag == "TargetMetalBoard") {
            if (_soundsEnabled)
                PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
            if (_particlesEnabled) {
                // Sparks head along the shot vector mirrored about the surface normal.
                _particleRotation = Vector3.Reflect(_shotDistance, hitInfo.normal);

                TriggerMetalSparksAroundParticles(_hitPosition, _particleRotation);
                TriggerWoodenSmokeParticles(_hitPosition);
            }

            // Any object tagged as a target board must carry an AbstractTargetBoard, because the
            // result is used without a check.
            hitObject.GetComponent<AbstractTargetBoard>().MakeHit(damage, projectilePath, hitInfo.collider, _hitPosition, shooterID);
        }

        else if (_hitObjectTag == "TargetWoodenBoard") {
            if(_soundsEnabled)
                PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
            if(_particlesEnabled) { 
                _particleRotation = Vector3.Reflect(_shotDistance, hitInfo.normal);

                TriggerWoodenSmokeParticles(_hitPosition);
            }
            hitObject.GetComponent<AbstractTargetBoard>().MakeHit(damage, projectilePath, hitInfo.collider, _hitPosition, shooterID);
        }
		
        //Shooting any the environment
        else {
            // environmentDamage outside (0, 1] suppresses all environment effects. At exactly 1
            // there is no delay. Otherwise hits need a gap of 0.16 × environmentDamage seconds: at
            // 0.5 the gap is 0.08 s, so a hit 0.05 s after the last one is dropped. _lastHitTime
            // moves only when a hit passes.
            if (environmentDamage > 0 && environmentDamage <= 1){
				_timeSinceLevelLoad = Time.timeSinceLevelLoad;
				if(environmentDamage != 1){ // If player puts the value all the way up, ignore delay...
					if(_timeSinceLevelLoad - _lastHitTime < (0.16f * environmentDamage))
						return false;
				}
				_lastHitTime = _timeSinceLevelLoad;
			}
			else{
				return false;
			}
				
            // Untagged surfaces get metal sound and particles but the generic decal.
            if (string.IsNullOrEmpty(_hitObjectTag) || _hitObjectTag == "Untagged") {
                if (_soundsEnabled)
                    PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
                if(_decalsEnabled)
                    _bulletDecals.CreateGenericBullet(_hitPosition, projectilePath, hitInfo);
                if (_particlesEnabled)
                    MetalHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
            }

            else if (_hitObjectTag == "Metal" || _hitObjectTag == "MetalNoDecals") {
                if(_soundsEnabled)
                    PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
                // MetalNoDecals behaves like Metal except that no decal is made.
                if(_hitObjectTag != "MetalNoDecals" && _decalsEnabled)
                    _bulletDecals.CreateMetalBullet(_hitPosition, projectilePath, hitInfo);
                if (_particlesEnabled)
                    MetalHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
            }

            else if (_hitObjectTag == "Wood") {
                if (_soundsEnabled)
                    PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
                if (_decalsEnabled)
                    _bulletDecals.CreateWoodenBullet(_hitPosition, projectilePath, hitInfo);
                if (_particlesEnabled)
                    WoodenHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
            }

            else if (_hitObjectTag == "WoodNoDecals") {
                if (_soundsEnabled)
                    PlayWoodSound(GetHitVolume(_shotDistance.magnitude));
                if (_particlesEnabled)
                    WoodenHitParticles(_hitPosition, _shotDistance, hitInfo.normal);
            }

            else if (_hitObjectTag == "Object") {
                if (_soundsEnabled)
                    PlayObjectSound(GetHitVolume(_shotDistance.magnitude));
                if(_decalsEnabled)
                    _bulletDecals.CreateGenericBullet(_hitPosition, projectilePath, hitInfo);
            }

            else if (_hitObjectTag == "Concrete") {
                if (_soundsEnabled)
                    PlayMetalSound(GetHitVolume(_shotDistance.magnitude));
                if (_decalsEnabled)
                    _bulletDecals.CreateConcreteBullet(_hitPosition, projectilePath, hitInfo);
            }

            return false; // Return before hit has been called
        }

        return true; // Hit called
    }

    /// <summary>
    /// A quarter turn about X, composed after LookRotation for every spark effect.
    /// </summary>
    private static readonly Quaternion x90 = Quaternion.Euler(90, 0,0);

    /// <summary>
    /// Particles appear only within 15 units. The integer Random.Range(0, 9) returns 0 to 8, so 5
    /// of 9 hits play focused sparks and 4 of 9 play the surrounding sparks.
    /// </summary>
    private void MetalHitParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal) {
        if (shotDistance.magnitude < 15) {
            _particleRotation = Vector3.Reflect(shotDistance, normal);
            if (Random.Range(0, 9) < 5) {
                TriggerMetalSparksParticles(hitPosition, _particleRotation);
            }
            else {
                TriggerMetalSparksAroundParticles(hitPosition, _particleRotation);
            }
        }
    }

    private void TriggerMetalSparksParticles(Vector3 hitPosition, Vector3 particleRotation) {
        _particle = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetMetalSparksParticles();

        // The pooled transform is moved and turned before the pool's current system plays, so the
        // effect starts at the impact.
        _particle.position = hitPosition;
        _particle.rotation = Quaternion.LookRotation(particleRotation) * x90;
        UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualMetalSparksParticleSystem().Play();
    }

    private void TriggerMetalSparksAroundParticles(Vector3 hitPosition, Vector3 particleRotation) {
        _particleAround = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetMetalSparksAroundParticles();
        _particleAround.position = hitPosition;
        _particleAround.rotation = Quaternion.LookRotation(particleRotation) * x90;
        UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualMetalSparksAroundParticleSystem().Play();
    }

    private void WoodenHitParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal) {
        // Same scheme as the metal case with a 10-unit limit: 5 of 9 hits give smoke and 4 of 9
        // give wooden sparks.
        if (shotDistance.magnitude < 10) {
            if (Random.Range(0, 9) < 5) {
                TriggerWoodenSmokeParticles(hitPosition);
            }
            else {
                TriggerWoodenSparksParticles(hitPosition, shotDistance, normal);
            }
        }
    }

    private void TriggerWoodenSmokeParticles(Vector3 hitPosition) {
        _particle = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetWhiteSmokeParticles();
        _particle.position = hitPosition;
        UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualWhiteSmokeParticleSystem().Play();
    }

    private void TriggerWoodenSparksParticles(Vector3 hitPosition, Vector3 shotDistance, Vector3 normal) {
        _particleAround = UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetWoodenSparksParticles();

        _particleAround.position = hitPosition;
        _particleAround.rotation = Quaternion.LookRotation(Vector3.Reflect(shotDistance, normal)) * x90;
        UnityHelpers.MonoSingleton<ParticlesPool>.instance.GetActualWoodenSparkParticleSystem().Play();
    }

    /// <summary>
    /// Linear falloff: a distance of 3 gives 0.9, 18 gives 0.45, and 0 gives 0.99. Past about 29.7
    /// units the result is clamped up to 0.1.
    /// </summary>
    private float GetHitVolume(float distance) {
        _volume = (1 - (distance - 3) / 30) * 0.9f;
        if(_volume <= 0.1f) {
			_volume = 0.1f; // Never "silent"...
		}
		return _volume;
    }

    private void PlayMetalSound(float volume) {
        // A missing sound set or clip skips the sound silently. All three sound methods play
        // through _ProjectileImpactAudioSource, which must be assigned.
        if (_playerSoundSet != null) {
            _sound = _playerSoundSet.GetMetalSound();
            if (_sound) {
                _ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
            }
        }
    }

    private void PlayWoodSound(float volume) {
        if (_playerSoundSet != null) {
            _sound = _playerSoundSet.GetWoodSound();
            if (_sound) {
                _ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
            }
        }
    }

    private void PlayObjectSound(float volume) {
        if (_playerSoundSet != null) {
            _sound = _playerSoundSet.GetObjectSound();
            if (_sound) {
                _ProjectileImpactAudioSource.PlayOneShot(_sound, volume);
            }
        }
    }

    /// <summary>
    /// Handlers for the global bool events registered below.
    /// </summary>
    private void EnableParticles(bool value) {
        ParticlesEnabled = value;
    }

    private void EnableDecals(bool value) {
        DecalsEnabled = value;
    }

    private void RegisterEvents() {
        EvtBase<EvtDelegate<bool>>.Register(Events.DECALS_ENABLED, EnableDecals);
        EvtBase<EvtDelegate<bool>>.Register(Events.PARTICLES_ENABLED, EnableParticles);
    }

    private void UnregisterEvents() {
        EvtBase<EvtDelegate<bool>>.Unregister(Events.DECALS_ENABLED, EnableDecals);
        EvtBase<EvtDelegate<bool>>.Unregister(Events.PARTICLES_ENABLED, EnableParticles);
    }

}
