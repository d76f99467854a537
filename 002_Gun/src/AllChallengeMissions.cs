/*
 * Stores the game's challenge mission lists as a ScriptableObject asset: world mission sets,
 * shooting range scenes, and a PvP list that belongs to no world. PvP missions are read by index
 * into that list, and RandomizeElements can shuffle any list in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Full list of Sniper Silent Guardian's Missions
/// </summary>
[Serializable]
public class AllChallengeMissions : ScriptableObject
{
    public List<ChallengeMissionSet> missionSets = new List<ChallengeMissionSet>();
    public List<ShootingRangeMissionScene> ShootingRangeMissions = new List<ShootingRangeMissionScene>();
    [SerializeField][Tooltip("PvP missions are worlds independent")] List<ChallengeMission> pvpSniperChallengeMission = new List<ChallengeMission>();
    List<int> _pvpMissonsOrder = new List<int>();

    public ChallengeMission GetPvPSniperChallengeMission()
    {
        // This always returns index 1, the second entry, so it throws ArgumentOutOfRangeException
        // when fewer than two PvP missions are configured.
        return pvpSniperChallengeMission[1];
    }

    public ChallengeMission GetPvPSniperChallengeMission(int level)
    {
        return pvpSniperChallengeMission[level];
    }

    public int GetNumOfPvPMissions()
    {
        return pvpSniperChallengeMission.Count;
    }

    void RandomizeElements<T>(List<T> elements)
    {
        int count = elements.Count;
        List<T> temp = new List<T>();
        for (int i = 0; i < count; i++)
        {
            // Each element goes into one of the temp.Count + 1 gaps. For example, the third
            // element lands at 0, 1 or 2. The integer Random.Range excludes its maximum, and the
            // +1 is what lets an element land at the end.
            temp.Insert(UnityEngine.Random.Range(0, temp.Count + 1), elements[i]);
        }

        elements.Clear();
        elements.AddRange(temp);
    }
}
