/*
 * Resolves a projectile striking an object from the raycast hit, damage and shooter ID, returning
 * a bool.
 */
using UnityEngine;

public interface IProjectileHitResolver
{
	bool DecalsEnabled
	{
		get;
		set;
	}
	
	bool ParticlesEnabled
	{
		get;
		set;
	}
	
	bool SoundsEnabled
	{
		get;
		set;
	}
	
	bool Hit(GameObject hitObject, RaycastHit hitInfo, Ray projectilePath, float damage, string shooterID, float environmentDamage);
	void SetSounds(IHitSounds sounds);
}
