/*
 * ScriptableObject that holds a weapon's shooting, reload, echo and ricochet clips plus the reload
 * delay, as data only with no behavior.
 */
using UnityEngine;

public class WeaponSoundsSet : ScriptableObject
{
	public float reloadSoundDelay;

	public AudioClip[] startShootingSounds;

	public AudioClip[] stopShootingSounds;

	public AudioClip[] shootSounds;

	public AudioClip[] betweenShotsSounds;

	public AudioClip[] echoSounds;

	public AudioClip reloadSound;

	public AudioClip[] ricochetSound;

	public bool shootSoundIsSingle = true;
}
