/*
 * A plain holder for a weapon's shot delay and the bullets left in its clip.
 */
using UnityEngine;
using UnityHelpers;
using Ticker = System.Action<System.Action>;

internal class WeaponState {
	public float shootDelay;
	public int clipBulletsLeft;
}
