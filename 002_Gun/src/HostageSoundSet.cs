/*
 * Holds a hostage's help, thanks and extra-kill sounds and returns one from the requested group,
 * chosen uniformly at random.
 */
using UnityEngine;

[System.Serializable]
public class HostageSoundSet : ScriptableObject
{
	[SerializeField]
	public SoundAsset[] helpMe;
	[SerializeField]
	public SoundAsset[] thankYou;
	[SerializeField]
	public SoundAsset[] hostageExtraKillSound;

	public SoundAsset getHelpMeSound()
	{
		// Each getter in this class throws if its array is empty.
		return helpMe[Random.Range(0, helpMe.Length)];
	}

	public SoundAsset getThankYouSound()
	{
		return thankYou[Random.Range(0, thankYou.Length)];
	}

	public SoundAsset getHostageExtraKillSound()
	{
		return hostageExtraKillSound[Random.Range(0, hostageExtraKillSound.Length)];
	}
}
