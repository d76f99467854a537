/*
 * A powerup item type that carries a multiplier, 2 by default.
 */
using UnityEngine;

public class AwesomeAmmoItem : PowerupItem
{
	public float multiplier = 2;
}
