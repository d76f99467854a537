/*
 * Picks terrorist death and hit sounds at random; only the hit getter handles an empty array.
 */
using UnityEngine;

[System.Serializable]
public class TerroristSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] death;
	[SerializeField]
	public SoundAsset[] beingHit;

	public SoundAsset getDeathSound()
	{
		return death[Random.Range(0, death.Length)];
	}

	public SoundAsset getBeingHitSound()
	{
		// An empty hit list gives null instead of an index error.
		if (beingHit.Length == 0)
		{
			return null;
		}

		return beingHit[Random.Range(0, beingHit.Length)];
	}
}
