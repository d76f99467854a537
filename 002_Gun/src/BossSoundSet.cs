/*
 * Holds a boss's intro and taunt sounds and picks one at random, with taunts gated by a chance
 * roll.
 */
using UnityEngine;

[System.Serializable]
public class BossSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] intro;
	[SerializeField]
	public SoundAsset[] taunt;
	[SerializeField]
	public float tauntChance = 0.3f;


	public SoundAsset getIntroSound()
	{
		// Needs a non-empty array, or the index throws.
		return intro[Random.Range(0, intro.Length)];
	}

	public SoundAsset getTauntSound()
	{
		// Returns null when the roll misses, so with the default 0.3 about seven calls in ten give
		// no taunt; callers must handle null.
		if (Random.Range(0f, 1f) <= tauntChance)
		{
			return taunt[Random.Range(0, taunt.Length)];
		}
		return null;
	}

}
