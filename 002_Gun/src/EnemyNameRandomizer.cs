/*
 * Draws random names from two fixed pools, one for enemies and one for pvp bots, without repeats.
 * Each pool has its own list of names not yet drawn. When that list runs empty, it is refilled
 * with the whole pool, so every name comes out once before any comes again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out names for enemies' health bars and for bots: every name is used once before any
/// comes back.
/// </summary>
public static class EnemyNameRandomizer
{
    private static readonly string[] names =
    {
        "Viktor", "Rashid", "Boris", "Omar", "Dmitri", "Carlos", "Hassan", "Igor", "Marco", "Yusuf",
        "Sergei", "Pablo", "Karim", "Anton", "Diego", "Farid", "Nikolai", "Tariq", "Luca", "Emil"
    };

    private static readonly string[] pvpNames =
    {
        "GhostShot", "SilentWolf", "NightOwl", "IronSight", "RedFalcon", "DeadEye", "ColdSteel",
        "ShadowHunter", "LoneRanger", "BlackMamba", "StormRider", "QuickScope", "FrostBite", "Viper77",
        "Nomad", "Sarge", "TheJackal", "HawkEye", "Bullseye", "Reaper"
    };

    /// <summary>
    /// These lists start empty, so the first draw from a pool fills its list.
    /// </summary>
    private static readonly List<string> namesLeft = new List<string>();
    private static readonly List<string> pvpNamesLeft = new List<string>();

    public static string NextRandomName
    {
        get { return Next(names, namesLeft); }
    }

    public static string NextRandomPvpName
    {
        get { return Next(pvpNames, pvpNamesLeft); }
    }

    private static string Next(string[] all, List<string> left)
    {
        if (left.Count == 0)
        {
            left.AddRange(all);
        }
        // The integer Random.Range excludes its upper bound. With 3 names left, the index is 0, 1
        // or 2.
        int index = Random.Range(0, left.Count);
        string name = left[index];
        // Removing the drawn name keeps it from coming back before the list is refilled.
        left.RemoveAt(index);
        return name;
    }
}
