/*
 * Holds the player's health and armour and applies incoming damage, splitting it between the two.
 * It handles deaths from damage and from hostage kills, and runs a timed DieHard immortality
 * boost. Health exposes a ratio of current to starting health, while HealthValue gives raw points.
 * Damage, death and boost progress are reported through Evt dispatches that other systems listen
 * for. Matching one-shot sounds play from an AudioSource on this GameObject, which is added if
 * none is present.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class PlayerHealth : MortalGameObject {
	public GameObject CameraControllerOwner;
	public CameraShaker cameraShaker;

	public int DefaultStartingHostageCount = 3;

	public float DefaultStartingArmour = 0f;

	float _health;
	float _startHealth;
	float _armour;
	public PlayerSoundSet playerSoundSet;

	AudioSource audioSource;

	/// <summary>
	/// Non-null while a DieHard boost is active. previousHealth keeps the health that is restored
	/// when the boost ends.
	/// </summary>
	DieHardItem immortal;
	float immortalElapsed;
	public bool HasImmortal
	{
		get { return immortal != null; }
	}

	public bool IsUnkillable { get; private set; }

	public KevlarItem kevlarItem;

	PlayerWeapon playerWeapon;

	public void Awake()
	{
		cameraShaker = GetComponent<CameraShaker>();

		audioSource = gameObject.GetComponent<AudioSource>();
		if (!audioSource)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}

		// The forced reset must run before _startHealth is copied below, so that the full health
		// becomes the ratio's denominator. In pvp_sniper missions, _startHealth is instead fixed
		// at 10 while _health keeps the reset value.
		revivePlayerLogic(true);
		playerWeapon = gameObject.GetComponent<PlayerWeapon>();

		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			_armour = 0;
			_startHealth = 10;
		}
		else
		{
			_startHealth = _health;
		}
	}


	public void Update()
	{
		if (MonoSingleton<PlayerManager>.instance.paused)
			return;

		UpdateImmortal();
	}
	public float Health
	{
		get
		{
			// Returns a ratio, not points. For example, 50 current over 100 starting gives 0.5.
			return _health / _startHealth;
		}
		set
		{
			_health = value;
		}
	}

	public float HealthValue
	{
		get
		{
			return _health;
		}
	}

	public float Armour
	{
		get
		{
			return _armour;
		}
		set
		{
			_armour = value;
		}
	}


	/// <summary>
	/// Fails for a dead player. Pre-boost health is saved only on the first boost, so a stacked
	/// boost never saves the inflated value. A new item replaces the active one only if its
	/// duration is at least as long, which also restarts the timer.
	/// </summary>
	public bool ApplyDieHard(DieHardItem dieHard)
	{
		if (_health <= 0)
		{
			return false;
		}

		if (immortal == null)
		{
			previousHealth = _health;
		}

		if (immortal == null || immortal.duration <= dieHard.duration)
		{
			immortal = dieHard;
			immortalElapsed = 0;
		}

		_health = 666777f;

		return true;
	}

	private void UpdateImmortal()
	{
		// The timer advances only while shooting is enabled and boosts are not paused. The elapsed
		// fraction, from 0 to 1, goes out under the item's key.
		if (playerWeapon.ShootingEnabled && immortal != null && !MonoSingleton<PlayerManager>.instance.boostsArePaused)
		{
			immortalElapsed += Time.deltaTime;
			Evt<float>.Dispatch(immortal.itemKey + "_timeUpdate", ( immortalElapsed / immortal.Duration ));

			if (immortalElapsed >= immortal.Duration)
			{
				CancelImmortal();
			}
		}
	}

	public void CancelImmortal()
	{
		if (immortal != null)
		{
			_health = previousHealth;
			Evt.Dispatch(immortal.itemKey + "_end");
			immortal = null;
		}
	}

	/// <summary>
	/// restorePercentage is a fraction of starting health. For example, a start of 100 and 0.25
	/// adds 25 points, capped at 100.
	/// </summary>
	public void RestoreHealth(float restorePercentage)
	{
		_health += (_startHealth * restorePercentage);
		if (_health > _startHealth) {
			_health = _startHealth;
		}
	}

	public float damageGrabedByArmour = 0.5f;
	public float previousHealth;

	public override bool TakeDamage(float damageValue, Vector3 hitPosition)
	{
		float minHealth = -1f;

		ChallengeMission mission = MonoSingleton<ChallengeBalance>.instance.currentMission;

		// && binds tighter than ||, so this reads as (tutorial not passed and the mission is
		// neither a tutorial nor a weapon trial) or a pvp_sniper mission. In those cases health is
		// floored at 0.001, so the player cannot die.
		if (!TutorialManager.TutorialPassed() && mission.missionType != ChallengeMission.Type.tutorial && mission.missionType != ChallengeMission.Type.weaponTrial || mission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			IsUnkillable = true;
			minHealth = 0.001f;
		}
		else
		{
			IsUnkillable = false;
		}

		if (immortal)
		{
			Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major shot but immortal");
			return false;
		}

		if (_health <= 0)
		{
			return false;
		}

		if (damageValue <= 0)
		{
			return false;
		}

		// Armour absorbs up to its own value, and only damageGrabedByArmour of the absorbed part
		// is spared from health. For example, with damage 30, armour 10 and a ratio of 0.5, armour
		// drops to 0 and health loses 10 × 0.5 + 20 = 25.
		float armourDamage = damageValue;
		if (_armour <= damageValue)
		{
			armourDamage = _armour;
		}

		float healthDamage = damageValue - armourDamage;
		_armour -= armourDamage;

		_health -= armourDamage * (1f - damageGrabedByArmour) + healthDamage;
		// With the default floor of -1, health may go negative here. The check below then clamps
		// it to 0.
		_health = Mathf.Max(minHealth, _health);

		if (_armour < 0)
		{
			_armour = 0;
		}

		if (_health < 0)
		{
			_health = 0;
		}

		if (_health <= 0)
		{
			Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major takes damage: " + damageValue + " and dies");
			PlayerDeathSound();
			MonoSingleton<PlayerManager>.instance.PlayerDie(true);
		}
		else
		{
			cameraShaker.Shake(hitPosition);
			Evt<string>.Dispatch("GameAnalytics.MissionProgress", "major takes damage: " + damageValue + "; health left: " + _health);
			Evt<float>.Dispatch("PlayerHealth.HealthChanged", _health);
			PlayerHitSound();
		}

		// Both the death path and the hit path dispatch these, with the health ratio used for
		// blood splatter.
		Evt.Dispatch("PlayerTookDamage");
		Evt<float>.Dispatch("CurrentHealthForBloodSplatter", Health);

		return true;
	}


	/// <summary>
	/// Kills the player through PlayerManager without changing _health here. Only a live player can
	/// be killed this way.
	/// </summary>
	public bool HostageKilled(bool ally)
	{
		if (_health <= 0)
		{
			return false;
		}

		PlayerDeathSound();

		MonoSingleton<PlayerManager>.instance.PlayerDieByHostages(ally);

		return true;
	}

	public void revivePlayer()
	{
		PlayerReviveSound();

		revivePlayerLogic();
	}

	/// <summary>
	/// Without forceReset, this does nothing unless the player is dead. Health becomes the
	/// preference value plus any kevlar bonus, and armour is reset.
	/// </summary>
	public void revivePlayerLogic(bool forceReset = false)
	{
		if (_health <= 0 || forceReset)
		{
			_health = UserPreferences.PlayerHP + (kevlarItem == null ? 0f : kevlarItem.Health);
			_armour = DefaultStartingArmour;
		}
	}

	void PlayerHitSound()
	{
		SoundAsset clipToPlay = playerSoundSet.getBeingHitSound();
		if (clipToPlay)
		{
			audioSource.PlayOneShot(clipToPlay.clip, clipToPlay.volume);
		}
	}

	void PlayerDeathSound()
	{
		SoundAsset clipToPlay = playerSoundSet.getDeathSound();
		if (clipToPlay)
		{
			audioSource.PlayOneShot(clipToPlay.clip, clipToPlay.volume);
		}
	}
	void PlayerReviveSound()
	{
		SoundAsset clipToPlay = playerSoundSet.getReviveSound();
		if (clipToPlay)
		{
			audioSource.PlayOneShot(clipToPlay.clip, clipToPlay.volume);
		}
	}

	public void PlayerLevelStartSound()
	{
		SoundAsset clipToPlay = playerSoundSet.getLevelStartSound();
		if (clipToPlay)
		{
			audioSource.PlayOneShot(clipToPlay.clip, clipToPlay.volume);
		}
	}

	void PlayerHealedSound(bool bigMedikit)
	{
		SoundAsset clipToPlay = bigMedikit ? playerSoundSet.getHealedSound() : playerSoundSet.getHealedSound();
		if (clipToPlay)
		{
			audioSource.PlayOneShot(clipToPlay.clip, clipToPlay.volume);
		}
	}
}
