/*
 * Holds one world's mission lists and turns the player's saved counters into progress figures.
 * OnEnable stamps each listed mission with this set, its kind and its position, so a mission
 * reached through any list can find its way back here. Progress counters live in PersistentData
 * under a key prefix joined with uniqueKey; each setter writes and saves at once, and each getter
 * defaults to 0 or false. The reading methods clamp those counters to the list sizes, so
 * completion, current-mission lookups and progress ratios stay in range even when a counter runs
 * past its list. Locked asks PersistentAssets for the world order to find the set before this one.
 */
using System.Collections.Generic;
using Galnovia;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// One world of the campaign: its missions by kind, its art and rewards, and the player's progress
/// in it (how many primary, spec-ops and sniper missions are done, the boss), saved in the player's
/// data under the world's unique key. Each mission learns its set, kind and index from here.
/// </summary>
[System.Serializable]
public class ChallengeMissionSet : ScriptableObject
{
    public enum World
    {
        harbor,
        city,
        metro,
        desert,
        menu_tutorial
    }

    /// <summary>
    /// Each prefix is joined with uniqueKey, so two sets given the same uniqueKey read and write
    /// the same progress entries.
    /// </summary>
    private const string PRIMARY_KEY = "missionSetPrimary_";
    private const string SPECOPS_KEY = "missionSetSpecOps_";
    private const string SNIPER_KEY = "missionSetSniper_";
    private const string BOSS_KEY = "missionSetBoss_";
    private const string UNCOVERED_KEY = "missionSetUncovered_";
    private const string SURVIVALS_KEY = "missionSetSurvivals_";

    public World world;
    public string uniqueKey;
    public string missionSetName;
    public string missionNameLocalizationKey;
    public string missionViewName;
    public string resourcesBundleName;
    public string bossIconSpriteName;
    public string mapScreenTexture;
    public string lockScreenTexture;
    public string[] loadingScreenTextures = new string[0];
    public int weaponTier = 1;
    public int rewardForStar;
    public int rewardForKillsInMissions;
    public int survivalRewardForKills;
    public ChallengeMissionSet nextMissionSet;
    [SerializeField] private bool isBundled;
    [SerializeField] private bool isWorldPreview;

    /// <summary>
    /// sniperPVP gets its missions stamped in OnEnable but is left out of GetAllMissions and of
    /// every finished count and progress figure below.
    /// </summary>
    public List<ChallengeMission> missions = new List<ChallengeMission>();
    public List<ChallengeMission> specOps = new List<ChallengeMission>();
    public List<ChallengeMission> sniper = new List<ChallengeMission>();
    public List<ChallengeMission> boss = new List<ChallengeMission>();
    public List<ChallengeMission> survival = new List<ChallengeMission>();
    public List<ChallengeMission> sniperPVP = new List<ChallengeMission>();

    /// <summary>
    /// A mission placed in two lists keeps the stamps of the later Assign call in this order, e.g.
    /// one in both sniper and boss ends up as boss.
    /// </summary>
    private void OnEnable()
    {
        Assign(missions, ChallengeMission.Type.primary);
        Assign(specOps, ChallengeMission.Type.specOp);
        Assign(sniper, ChallengeMission.Type.sniper);
        Assign(boss, ChallengeMission.Type.boss);
        Assign(survival, ChallengeMission.Type.survival);
        Assign(sniperPVP, ChallengeMission.Type.pvp_sniper);
    }

    private void Assign(List<ChallengeMission> list, ChallengeMission.Type type)
    {
        if (list == null)
        {
            return;
        }
        // Null entries are skipped but still use up an index, so missionIndex matches the list
        // position: [A, null, B] gives A index 0 and B index 2.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                list[i].missionSet = this;
                list[i].missionType = type;
                list[i].missionIndex = i;
            }
        }
    }

    public bool IsBundled
    {
        get { return isBundled; }
    }

    public bool IsWorldPreview
    {
        get { return isWorldPreview; }
    }

    /// <summary>
    /// Number of primary missions finished, which is also the index of the next one.
    /// </summary>
    public int CurrentPrimary
    {
        get { return PersistentData.GetInt(PRIMARY_KEY + uniqueKey, 0); }
        // A value larger than missions.Count is stored as is; GetFinishedPrimaryCount and
        // CurrentIndex cap it when read.
        set { PersistentData.SetInt(PRIMARY_KEY + uniqueKey, value); PersistentData.Save(); }
    }

    public int CurrentSpecops
    {
        get { return PersistentData.GetInt(SPECOPS_KEY + uniqueKey, 0); }
        set { PersistentData.SetInt(SPECOPS_KEY + uniqueKey, value); PersistentData.Save(); }
    }

    public int CurrentSniper
    {
        get { return PersistentData.GetInt(SNIPER_KEY + uniqueKey, 0); }
        set { PersistentData.SetInt(SNIPER_KEY + uniqueKey, value); PersistentData.Save(); }
    }

    public bool BossCompleted
    {
        get { return PersistentData.GetBool(BOSS_KEY + uniqueKey, false); }
        set { PersistentData.SetBool(BOSS_KEY + uniqueKey, value); PersistentData.Save(); }
    }

    public bool IsWorldUncovered
    {
        get { return PersistentData.GetBool(UNCOVERED_KEY + uniqueKey, false); }
        set { PersistentData.SetBool(UNCOVERED_KEY + uniqueKey, value); PersistentData.Save(); }
    }

    public int SurvivalMissionFinishedCount
    {
        get { return PersistentData.GetInt(SURVIVALS_KEY + uniqueKey, 0); }
    }

    public void UpdateSurvivalMissionFinishedCounter()
    {
        // Reads the stored count, adds one and saves, e.g. 3 becomes 4.
        PersistentData.SetInt(SURVIVALS_KEY + uniqueKey, SurvivalMissionFinishedCount + 1);
        PersistentData.Save();
    }

    /// <summary>
    /// A world is done once all its primary missions and its boss are.
    /// </summary>
    public bool Completed
    {
        // Example: 5 primary missions with CurrentPrimary at 5 and an empty boss list gives true
        // without looking at BossCompleted; with a boss mission BossCompleted must also be true. A
        // set with no primary missions passes the first test at once.
        get { return GetFinishedPrimaryCount() >= missions.Count && (boss.Count == 0 || BossCompleted); }
    }

    public bool AllSpecCompleted
    {
        get { return GetFinishedSpecCount() >= specOps.Count; }
    }

    /// <summary>
    /// The first world is always open; a later one opens when the world before it is completed
    /// (or it was uncovered otherwise). A preview world stays locked.
    /// </summary>
    public bool Locked
    {
        get
        {
            // The preview check comes first, so a preview world stays locked even after it has
            // been uncovered.
            if (isWorldPreview)
            {
                return true;
            }
            if (IsWorldUncovered)
            {
                return false;
            }
            ChallengeMissionSet previous = PreviousSet();
            // With no PersistentAssets, or when this set is first or not in allWorldsMissions,
            // there is no previous set and the world is open.
            return previous != null && !previous.Completed;
        }
    }

    private ChallengeMissionSet PreviousSet()
    {
        if (!MonoSingleton<PersistentAssets>.exists || MonoSingleton<PersistentAssets>.instance.allWorldsMissions == null)
        {
            return null;
        }
        List<ChallengeMissionSet> sets = MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
        int index = sets.IndexOf(this);
        // IndexOf gives -1 for a set that isn't in the list, which also lands on null here.
        return index > 0 ? sets[index - 1] : null;
    }

    private static int CurrentIndex(int finished, List<ChallengeMission> list)
    {
        // Turns a finished count into a valid index that stays on the last mission once all are
        // done, e.g. 7 finished of 5 gives 4. An empty list gives 0, so callers check Count before
        // indexing.
        return Mathf.Clamp(finished, 0, Mathf.Max(0, list.Count - 1));
    }

    public int GetCurrentMainMissionIndex()
    {
        return CurrentIndex(CurrentPrimary, missions);
    }

    public ChallengeMission GetCurrentMainMission()
    {
        return missions.Count > 0 ? missions[GetCurrentMainMissionIndex()] : null;
    }

    public int GetCurrentSpecOpsMissionIndex()
    {
        return CurrentIndex(CurrentSpecops, specOps);
    }

    public ChallengeMission GetCurrentSpecOpsMission()
    {
        return specOps.Count > 0 ? specOps[GetCurrentSpecOpsMissionIndex()] : null;
    }

    public ChallengeMission GetCurrentSniperMission()
    {
        return sniper.Count > 0 ? sniper[CurrentIndex(CurrentSniper, sniper)] : null;
    }

    public ChallengeMission GetCurrentBossMission()
    {
        // Boss and survival always hand out their first entry; their progress isn't counted per
        // mission.
        return boss.Count > 0 ? boss[0] : null;
    }

    public ChallengeMission GetSurvivalMission()
    {
        return survival.Count > 0 ? survival[0] : null;
    }

    public List<ChallengeMission> GetAllMissions()
    {
        // The order is primary, spec-ops, sniper, boss, survival; sniperPVP is not included.
        List<ChallengeMission> all = new List<ChallengeMission>();
        all.AddRange(missions);
        all.AddRange(specOps);
        all.AddRange(sniper);
        all.AddRange(boss);
        all.AddRange(survival);
        return all;
    }

    public int GetFinishedPrimaryCount()
    {
        return Mathf.Min(CurrentPrimary, missions.Count);
    }

    public int GetFinishedSpecCount()
    {
        return Mathf.Min(CurrentSpecops, specOps.Count);
    }

    public int GetFinishedSniperCount()
    {
        return Mathf.Min(CurrentSniper, sniper.Count);
    }

    public int GetFinishedBossCount()
    {
        // Boss progress is all or nothing: BossCompleted counts the whole boss list as finished.
        return BossCompleted ? boss.Count : 0;
    }

    public int GetFinishedMissionsCount()
    {
        return GetFinishedPrimaryCount() + GetFinishedSpecCount() + GetFinishedSniperCount() + GetFinishedBossCount();
    }

    private static float Progress(int finished, int count)
    {
        // An empty list counts as fully done (1), e.g. 2 finished of 8 gives 0.25.
        return count > 0 ? (float) finished / count : 1f;
    }

    public float GetMainMissionProgress()
    {
        return Progress(GetFinishedPrimaryCount(), missions.Count);
    }

    public float GetSpecOpsProgress()
    {
        return Progress(GetFinishedSpecCount(), specOps.Count);
    }

    public float GetSniperProgress()
    {
        return Progress(GetFinishedSniperCount(), sniper.Count);
    }

    /// <summary>
    /// Share of the world's primary, spec-ops, sniper and boss missions that are finished.
    /// </summary>
    public float GetWorldProgress()
    {
        // Survival missions count neither as finished nor in the total. Example: 5 primary, 3
        // spec-ops, no sniper and 1 boss, with 5, 1 and the boss done, gives 7 / 9, about 0.78.
        return Progress(GetFinishedMissionsCount(), missions.Count + specOps.Count + sniper.Count + boss.Count);
    }
}
