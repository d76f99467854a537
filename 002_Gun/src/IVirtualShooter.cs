/*
 * Fires a shot along a ray using a set weapon, an optional damage override and an owner ID.
 */
using UnityEngine;

public interface IVirtualShooter
{
	GameObject TakeAShot(Ray projectilePath, out Vector3 destinationPoint);
	void SetWeapon( WeaponItem weapon );
	void SetCustomDamage( float damage );
	void SetOwnerID(string ownerID);
}
