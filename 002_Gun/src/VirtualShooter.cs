/*
 * Fires shots for a remote shooter. Each shot takes a pooled player bullet, places it at the ray
 * origin, and hands it to the projectile emitter with the computed damage.
 */
using UnityEngine;

public class VirtualShooter : MonoBehaviour, IVirtualShooter
{
	WeaponItem		_currWeapon = null;
	IProjectileEmitter 	_projectileEmitter = null;
	float			_cachedDamage = -1;
	float  			_customDamage = -1;

	string _ownerID = "Unknown";

	/// <summary>
	/// Damage priority: a positive custom damage comes first, then a cached positive value, then 0
	/// when there is no weapon. Otherwise the value is derived from the mission's recommended power
	/// and cached, so later reads return it even after SetWeapon.
	/// </summary>
	public float CurrentDamage { 
		get{ 
			if( _customDamage > 0 )
				return _customDamage;

			if( _cachedDamage > 0 )
				return _cachedDamage;

			if (_currWeapon == null)
				return 0;

			if (_currWeapon.WeaponPower < UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower) 
			{
					float diff = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower - _currWeapon.WeaponPower;
					
					if ( diff > 5) 
						diff = 5;
					
					// A one-point gap counts as two, and gaps are capped at 5. Example:
					// recommended 10 with weapon 7 gives diff 3, so 10 × 0.7³ × damage = 3.43 ×
					// damage.
					if( diff == 1)
						diff++;
					
					float result = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * Mathf.Pow (0.7f, diff) * DamageMultiplayer;

					return _cachedDamage = result;

					
			} else if (_currWeapon.WeaponPower == UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower)
					return _cachedDamage = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * DamageMultiplayer;
			// A weapon above the recommended power gives twice the recommended power, without the
			// damage multiplier.
			return _cachedDamage = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.RecommendedWeaponPower * 2;
		}
	}

	public float DamageMultiplayer { 
		get { 
			if(_currWeapon == null)
				return 0;
			return _currWeapon.damage;
		}
	}

	public void Awake()
	{
		_projectileEmitter = GetComponent<IProjectileEmitter>();
	}

	public GameObject TakeAShot(Ray projectilePath, out Vector3 destinationPoint)
	{
        Transform playerBullet = UnityHelpers.MonoSingleton<BulletsPool>.instance.GetPlayerBullet();
		playerBullet.position = projectilePath.origin;

		return _projectileEmitter.Emit(playerBullet.transform, projectilePath, CurrentDamage, out destinationPoint, 1);
	}

	public void SetWeapon(WeaponItem weapon)
	{
		this._currWeapon = weapon;
	}

	public void SetCustomDamage(float damage)
	{
		_customDamage = damage;
	}

	public void SetOwnerID(string id)
	{
		_ownerID = id;
		// Relies on Awake having already found the emitter.
		_projectileEmitter.SetOwnerID(id);
	}
}
