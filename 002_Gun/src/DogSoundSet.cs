/*
 * Holds dog death sounds and returns one chosen at random.
 */
using UnityEngine;

[System.Serializable]
public class DogSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] death;

	public SoundAsset getDeathSound()
	{
		// Throws on an empty array.
		return death[Random.Range(0, death.Length)];
	}
}
