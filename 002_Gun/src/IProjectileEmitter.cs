/*
 * Emits projectiles along a ray with decal, particle and sound toggles; Emit returns a GameObject
 * and outputs the destination point.
 */
using UnityEngine;

public interface IProjectileEmitter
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
	
	GameObject Emit(Transform projectile, Ray projectilePath, float projectileDamage, out Vector3 projectileDestination, float environmentDamage);
	void SetProjectileSpeed(float speed);
	void SetSounds(PlayerSoundSet sounds);
	void SetOwnerID(string ownerID);
}
