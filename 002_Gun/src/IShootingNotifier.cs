/*
 * Receives the ray of a shot that has been fired.
 */
using UnityEngine;

public interface IShootingNotifier
{
	void NotifyShotFired(Ray shot);
}
