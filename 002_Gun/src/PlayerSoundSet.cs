/*
 * Holds the player's voice lines and footstep or impact clips and picks from them at random.
 * Taunts and hit sounds are gated by chance fields, kill taunts can come from a world-specific
 * pool, and a picked taunt is dropped or swapped when its name matches a stored last-played name.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSoundSet : ScriptableObject, IHitSounds
{
	[SerializeField]
	public SoundAsset[] death;
	[SerializeField]
	public SoundAsset[] beingHit;
	[SerializeField]
	public SoundAsset[] headshotTaunt;
	[SerializeField]
	public SoundAsset[] killTaunt;
	[SerializeField]
	public SoundAsset[] targetBoardTaunt;
	[SerializeField]
	public SoundAsset[] killTauntHarbor;
	[SerializeField]
	public SoundAsset[] killTauntMetro;
	[SerializeField]
	public SoundAsset[] killTauntDesert;
	[SerializeField]
	public SoundAsset[] healed;
	[SerializeField]
	public SoundAsset[] revive;
	[SerializeField]
	public SoundAsset[] levelStart;
	[SerializeField]
	public SoundAsset[] waveStart;
	[SerializeField]
	public AudioClip[] walkSounds;
	[SerializeField]
	public AudioClip[] climbSounds;
	[SerializeField]
	public AudioClip[] metalSounds;
	[SerializeField]
	public AudioClip[] woodSounds;
	[SerializeField]
	public AudioClip[] objectSounds;
	[SerializeField]
	public float beingHitSoundChance = 0.3f;
	[SerializeField]
	public float headshotTauntChance = 0.3f;
	[SerializeField]
	public float killTauntChance = 0.3f;


	private string lastNameKillTauntSound = string.Empty;
	private string lastNameHeadshotTauntSound = string.Empty;

	public AudioClip GetMetalSound()
	{
		// The clip getters return null for a null or empty array, while the SoundAsset getters
		// below do not check and throw when empty.
		if(metalSounds == null || metalSounds.Length <= 0) return null;
		return metalSounds[Random.Range(0, metalSounds.Length)];
	}

	public AudioClip GetWoodSound()
	{
		if(woodSounds == null || woodSounds.Length <= 0) return null;
		return woodSounds[Random.Range(0, woodSounds.Length)];
	}

	public AudioClip GetObjectSound()
	{
		if(objectSounds == null || objectSounds.Length <= 0) return null;
		return objectSounds[Random.Range(0, objectSounds.Length)];
	}

	public SoundAsset getDeathSound()
	{
		return death[Random.Range(0, death.Length)];
	}

	public SoundAsset getBeingHitSound()
	{
		if (Random.Range(0f, 1f) <= beingHitSoundChance)
		{
			return beingHit[Random.Range(0, beingHit.Length)];
		}
		return null;
	}

	/// <summary>
	/// Even after the chance roll passes, this returns null if the picked sound's name equals
	/// lastNameHeadshotTauntSound.
	/// </summary>
	public SoundAsset getHeadshotTauntSound()
	{
		if (Random.Range(0f, 1f) <= headshotTauntChance)
		{
			SoundAsset sound = headshotTaunt[Random.Range(0, headshotTaunt.Length)];
			if(lastNameHeadshotTauntSound == sound.name)
			{
				sound = null;
			}
			return sound;
		}
		return null;
	}

	public SoundAsset getTargetBoardTauntSound(bool alwaysPlay = false)
	{
		// alwaysPlay skips the chance roll. This uses killTauntChance, not a separate chance
		// field.
		if (Random.Range(0f, 1f) <= killTauntChance || alwaysPlay)
		{
			return targetBoardTaunt[Random.Range(0, targetBoardTaunt.Length)];
		}
		return null;
	}

	/// <summary>
	/// Two rolls decide the result. With the default 0.3, about 15% of calls try a world-specific
	/// taunt, about 15% pick from the generic list, and about 70% return null.
	/// </summary>
	public SoundAsset getKillTauntSound()
	{
		if (Random.Range(0f, 1f) <= killTauntChance)
		{
			if (Random.Range(0f, 1f) <= .5)
			{
				
				// A world taunt whose name matches the last kill taunt is replaced by a generic
				// one, which is itself not checked again.
				if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.city)
				{
					SoundAsset sound = killTauntHarbor[Random.Range(0,killTauntHarbor.Length)];
					if (IsChangingKillTauntSound(sound.name))
					{
						sound = killTaunt[Random.Range(0,killTaunt.Length)];
					}
					return sound;
				}
				else if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.metro)
				{
					SoundAsset sound = killTauntMetro[Random.Range(0,killTauntMetro.Length)];
					if (IsChangingKillTauntSound(sound.name))
					{
						sound = killTaunt[Random.Range(0,killTaunt.Length)];
					}
					return sound;
				}
				else if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.desert)
				{
					SoundAsset sound = killTauntDesert[Random.Range(0,killTauntDesert.Length)];
					if (IsChangingKillTauntSound(sound.name))
					{
						sound = killTaunt[Random.Range(0,killTaunt.Length)];
					}
					return sound;
				}
				else
				{
					// Worlds other than city, metro and desert use the generic list.
					return killTaunt[Random.Range(0, killTaunt.Length)];
				}
			}
			else
			{
				return killTaunt[Random.Range(0, killTaunt.Length)];
			}
		}
		return null;
	}

	/// <summary>
	/// Uses plain string equality against lastNameKillTauntSound.
	/// </summary>
	private bool IsChangingKillTauntSound(string soundName)
	{
		if(soundName == lastNameKillTauntSound)
		{
			return true;
		}
		return false;
	}

	public SoundAsset getHealedSound()
	{
		return healed[Random.Range(0, healed.Length)];
	}

	public SoundAsset getReviveSound()
	{
		return revive[Random.Range(0, revive.Length)];
	}

	public SoundAsset getLevelStartSound()
	{
		return levelStart[Random.Range(0, levelStart.Length)];
	}

	public SoundAsset getWaveStartSound()
	{
		return waveStart[Random.Range(0, waveStart.Length)];
	}
}
