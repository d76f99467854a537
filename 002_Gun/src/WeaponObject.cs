/*
 * GearObject subtype holding a weapon's sound set, bullet and muzzle-effect objects for normal and
 * zoomed views, and its special weapon controller.
 */
using UnityEngine;

public class WeaponObject : GearObject
{
    public WeaponSoundsSet sounds;
    public GameObject bulletSource;
    public GameObject bulletSourceZoom;
    public GameObject muzzleFX;
    public GameObject muzzleFXZoom;
    public SpecialWeaponController specialWeaponsController;
}
