/*
 * Adds no members; it is GearSkin under its own serializable type.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponSkin : GearSkin
{
}
