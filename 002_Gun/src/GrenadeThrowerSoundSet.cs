/*
 * Picks grenade-throw and bazooka-launch sounds at random; only grenade throws are gated by a
 * chance roll.
 */
using UnityEngine;

[System.Serializable]
public class GrenadeThrowerSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] bazookaLaunch;
	[SerializeField]
	public SoundAsset[] grenadeThrow;
	[SerializeField]
	public float grenadeSoundChance = 0.7f;

	public SoundAsset getGrenadeThrowSound()
	{
		// Returns null when the roll misses, which happens about three times in ten with the
		// default 0.7.
		if (Random.Range(0f, 1f) <= grenadeSoundChance)
		{
			return grenadeThrow[Random.Range(0, grenadeThrow.Length)];
		}
		return null;
	}

	public SoundAsset getBazookaLaunchSound()
	{
		// Always returns a sound, and throws on an empty array.
		return bazookaLaunch[Random.Range(0, bazookaLaunch.Length)];
	}
}
