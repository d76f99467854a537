/*
 * On the first query, builds a cached list of every weapon given as a reward. It covers primary,
 * spec ops, sniper and boss missions in each world, plus rank rewards, each with a localized
 * reason. Duplicate weapon keys are then removed. Both public queries scan that list for a
 * matching item key. The list is built only once; if PersistentAssets was missing, the empty list
 * is cached and later queries return false or an empty string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// <summary>
/// Gathers the locations for every weapon reward that the player can achieve in the game.
/// The rewards are gathered on the first query, after which you can ask whether a weapon is a reward and why.
/// </summary>
public static class WeaponRewardManager
{
	#region Constants
	/// <summary>
	/// Placeholder left in the reason by the first Format call and replaced per mission; if the
	/// localized text were "Stage {0}, mission {1}", world 2, mission 3 would read "Stage 2,
	/// mission 3".
	/// </summary>
	private const string REPLACE_KEY_INDEX = "[index]";
	#endregion

	private static List<WeaponReward> _allWeaponRewards;
	/// <summary>
	/// Cached count of the deduplicated list, used as the loop bound in both queries.
	/// </summary>
	private static int _numWeaponRewards;
	

	public static bool IsWeaponAReward(string weaponKey)
	{
		if (_allWeaponRewards == null)
			GetAllWeaponRewards();

		for (int i = 0; i < _numWeaponRewards; i++)
		{
			if (_allWeaponRewards[i].weapon.itemKey == weaponKey)
				return true;
		}

		return false;
	}

	public static string GetWeaponRewardReason(string weaponKey)
	{
		if (_allWeaponRewards == null)
			GetAllWeaponRewards();

		for (int i = 0; i < _numWeaponRewards; i++)
		{
			if(_allWeaponRewards[i].weapon.itemKey == weaponKey)
				return _allWeaponRewards[i].reason;
		}

		return string.Empty;
	}

	private static void GetAllWeaponRewards()
	{
		_allWeaponRewards = new List<WeaponReward>();

		if (PersistentAssets.instance != null)
		{
			// Go through all missions
			List<ChallengeMissionSet> worldMissions = PersistentAssets.instance.allWorldsMissions.missionSets;
			ChallengeMissionSet worldMissionSet;
			for (int i = 0; i < worldMissions.Count; i++)
			{
				worldMissionSet = worldMissions[i];

				IncludeWeaponRewardsFrom(worldMissionSet.missions, string.Format(Localization.Get("completeStagePrimaryMission"), (i + 1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				IncludeWeaponRewardsFrom(worldMissionSet.specOps, string.Format(Localization.Get("completeStageSpecOp"), (i + 1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				IncludeWeaponRewardsFrom(worldMissionSet.sniper, string.Format(Localization.Get("completeStagesSniperMission"), (i + 1).ToString(), REPLACE_KEY_INDEX), ref _allWeaponRewards);
				// Boss reasons get an empty string instead of the placeholder, so no mission
				// number appears in them.
				IncludeWeaponRewardsFrom(worldMissionSet.boss, string.Format(Localization.Get("completeStagesBossMission"), (i + 1).ToString(), string.Empty), ref _allWeaponRewards);
			}

			// Go through all ranks
			List<RanksDefinition.Rank> allRanks = PersistentAssets.instance.ranks.ranks;
			int rankCount = allRanks.Count;
			WeaponReward weaponReward;
			for (int i = 0; i < rankCount; i++)
			{
				if (allRanks[i].gunReward != null)
				{
					weaponReward = new WeaponReward();
					weaponReward.weapon = allRanks[i].gunReward;
					// Rank numbers are one-based, so the first rank in the list is reported as
					// level 1.
					weaponReward.reason = string.Format(Localization.Get("reachRankLevel"), (i + 1).ToString());

					_allWeaponRewards.Add(weaponReward);
				}
			}
		}
		else
		{
			DDebug.LogError("Trying to get weapon rewards but PersistantObject not yet initialized - returning empty list");
		}

		// Scans from the end and keeps the last entry for each key. Ranks are added after
		// missions, so a weapon given by both a mission and a rank keeps the rank reason.
		RemoveWeaponRewardDuplicates();
		_numWeaponRewards = _allWeaponRewards.Count;
	}

	private static void IncludeWeaponRewardsFrom(List<ChallengeMission> missions, string reasonPrefix, ref List<WeaponReward> weaponRewards)
	{
		int count = missions.Count;
		WeaponReward weaponReward;
		ChallengeMission mission;
		for (int i = 0; i < count; i++)
		{
			mission = missions[i];
			if (mission.gunReward != null)
			{
				weaponReward = new WeaponReward();
				weaponReward.weapon = missions[i].gunReward;
				// Mission numbers are one-based positions within that mission list.
				weaponReward.reason = reasonPrefix.Replace(REPLACE_KEY_INDEX, (i + 1).ToString());

				weaponRewards.Add(weaponReward);
			}
		}
	}

	private static void RemoveWeaponRewardDuplicates()
	{
		if (_allWeaponRewards == null)
			return;

		int count = _allWeaponRewards.Count;
		string weaponKey;
		List<string> weaponKeys = new List<string>();
		// Iterating backward keeps the remaining indices valid after RemoveAt.
		for (int i = count - 1; i > -1; i--)
		{
			weaponKey = _allWeaponRewards[i].weapon.itemKey;

			if (weaponKeys.Contains(weaponKey))
			{
				_allWeaponRewards.RemoveAt(i);
			}
			else
			{
				weaponKeys.Add(weaponKey);
			}
		}
	}

	/// <summary>
	/// Pairs a rewarded weapon with the localized text explaining how it is earned.
	/// </summary>
	public class WeaponReward
	{
		[NonSerialized]
		public WeaponItem weapon;
		[NonSerialized]
		public string reason;
	}
}
