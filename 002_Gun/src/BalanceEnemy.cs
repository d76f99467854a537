/*
 * Enemy tuning asset. Most getters read only the first step's value of their property, not the
 * per-module cache from the base class. The hit-timing getters also multiply by an aiming-time
 * factor and, outside sniper, survival and weapon-trial missions, divide by
 * Autobalance.PlayerSkill. A kill-count table of BalanceChange entries supplies the path-limit
 * increase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

[Serializable]
public class BalanceEnemy : Balance
{
	[SerializeField]
	public List<BalanceProperty> prop_killScore;

	[SerializeField]
	public List<BalanceProperty> prop_hp;

	[SerializeField]
	public List<BalanceProperty> prop_shotsPerSecond;

	[SerializeField]
	public List<BalanceProperty> prop_serieDuration;

	[SerializeField]
	public List<BalanceProperty> prop_delayBetweenSeries;

	[SerializeField]
	public List<BalanceProperty> prop_accurancy;

	[SerializeField]
	public List<BalanceProperty> prop_startDelay;

	[SerializeField]
	public List<BalanceProperty> prop_damage;

	[SerializeField]
	public List<BalanceProperty> prop_reloadingDuration;

	[SerializeField]
	public List<BalanceProperty> prop_bulletVelocityRPG;

	[SerializeField]
	public List<BalanceProperty> prop_bulletVelocityGrenade;

	[SerializeField]
	public List<BalanceProperty> prop_velocityWalk;

	public float def_velocityWalk = 1f;

	[SerializeField]
	public List<BalanceProperty> prop_velocityRun;

	public float def_velocityRun = 6f;

	[SerializeField]
	public List<BalanceProperty> prop_velocityRoll;

	public float def_velocityRoll = 3.4f;

	[SerializeField]
	public List<BalanceProperty> prop_velocityRunStrafe;

	public float def_velocityRunStrafe = 3f;

	[SerializeField]
	public List<BalanceProperty> prop_startHitMin;

	[SerializeField]
	public List<BalanceProperty> prop_startHitMax;

	[SerializeField]
	public List<BalanceProperty> prop_continueHitMin;

	[SerializeField]
	public List<BalanceProperty> prop_continueHitMax;

	[SerializeField]
	private BalanceChange[] balanceSteps;

	/// <summary>
	/// Multiplier set by SetAimingTimeFactor and applied only to the four hit-timing getters.
	/// </summary>
	private float _aimingTimeFactor = 1f;

	public void SetAimingTimeFactor(float factor)
	{
		_aimingTimeFactor = factor;
	}

	/// <summary>
	/// Each of these getters needs at least one step in its list.
	/// </summary>
	public float GetSerieDuration()
	{
		return prop_serieDuration[0]._value;
	}

	public float GetDelayBetweenSeries()
	{
		return prop_delayBetweenSeries[0]._value;
	}

	public float GetAccuracy()
	{
		return prop_accurancy[0]._value;
	}

	public float GetStartDelay()
	{
		return prop_startDelay[0]._value;
	}

	public float GetDamage()
	{
		return prop_damage[0]._value;
	}

	public float GetReloadingDuration()
	{
		return prop_reloadingDuration[0]._value;
	}

	public float GetBulletVelocityGrenade()
	{
		return prop_bulletVelocityGrenade[0]._value;
	}

	public float GetBulletVelocityRPG()
	{
		return prop_bulletVelocityRPG[0]._value;
	}

	public float GetShotsPerSecond()
	{
		return prop_shotsPerSecond[0]._value;
	}

	/// <summary>
	/// Example: a first value of 2, a factor of 1.5 and a PlayerSkill of 2 give 1.5 in normal
	/// missions and 3 in sniper, survival or weapon-trial missions.
	/// </summary>
	public float GetStartHitMin()
	{
		ChallengeMission currentMission = MonoSingleton<ChallengeBalance>.instance.currentMission;
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper || currentMission.IsSurvivalOrWeaponTrial)
		{
			return prop_startHitMin[0]._value * _aimingTimeFactor;
		}
		return prop_startHitMin[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
	}

	public float GetStartHitMax()
	{
		ChallengeMission currentMission = MonoSingleton<ChallengeBalance>.instance.currentMission;
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper || currentMission.IsSurvivalOrWeaponTrial)
		{
			return prop_startHitMax[0]._value * _aimingTimeFactor;
		}
		return prop_startHitMax[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
	}

	public float GetContinueHitMin()
	{
		ChallengeMission currentMission = MonoSingleton<ChallengeBalance>.instance.currentMission;
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper || currentMission.IsSurvivalOrWeaponTrial)
		{
			return prop_continueHitMin[0]._value * _aimingTimeFactor;
		}
		return prop_continueHitMin[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
	}

	public float GetContinueHitMax()
	{
		ChallengeMission currentMission = MonoSingleton<ChallengeBalance>.instance.currentMission;
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper || currentMission.IsSurvivalOrWeaponTrial)
		{
			return prop_continueHitMax[0]._value * _aimingTimeFactor;
		}
		return prop_continueHitMax[0]._value * _aimingTimeFactor / Autobalance.PlayerSkill;
	}

	/// <summary>
	/// Returns 0 when no step's threshold has been reached or no steps are set.
	/// </summary>
	public int GetPathLimitIncrease(int numKills)
	{
		BalanceChange balanceChangeFor = GetBalanceChangeFor(numKills);
		if (balanceChangeFor == null)
		{
			return 0;
		}
		return balanceChangeFor.pathLimitIncrease;
	}

	/// <summary>
	/// Walks the steps in order and keeps the last one whose threshold numKills meets, stopping at
	/// the first one it does not, so thresholds must be ascending. Example: thresholds 10 and 25
	/// give null for 5 kills, the first step for 12 and the second for 30.
	/// </summary>
	private BalanceChange GetBalanceChangeFor(int numKills)
	{
		if (balanceSteps == null || balanceSteps.Length == 0)
		{
			return null;
		}
		BalanceChange result = null;
		for (int i = 0; i < balanceSteps.Length; i++)
		{
			if (numKills >= balanceSteps[i].killThreshold)
			{
				result = balanceSteps[i];
				continue;
			}
			break;
		}
		return result;
	}
}
