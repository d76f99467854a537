/*
 * Tracks a fixed table of achievements, reports their progress to the platform through Unity's
 * Social API, and falls back to ObscuredPrefs when a report cannot be made. Incremental
 * achievements collect steps in memory through IncrementAchievement. IncrementAchievementFromCache
 * then adds those cached steps to a locally stored total and reports the total as a percentage.
 * One-shot achievements go through UnlockAchievement instead. Values left under an achievement's
 * prefs key by a failed report are replayed and cleared by RestoreAchievements. Platform progress
 * and descriptions download asynchronously behind two flags that the lookups and coroutines wait
 * on, and rewards are claimed through an encrypted PersistentData flag per achievement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;

public static class AchievementManager 
{
    /// <summary>
    /// Keys for the achievement table; each value has exactly one entry in availableAchievements,
    /// which every lookup below depends on.
    /// </summary>
    public enum AchievementKeys
    { 
        kill50,         // Kill 50 enemies: +200 soft currency
        kill100,        // Kill 100 enemies: +500 soft currency
        kill500,        // Kill 500 enemies: +5 eagles
        stars20,        // Score total 20 stars: +200 soft currency
        stars100,       // Score total 100 stars: +500 soft currency
        stars500,       // Score total 500 stars: +5 eagles
        headshot50,     // Kill 50 enemies with headshot +200 soft currency
        headshot100,    // Kill 100 enemies with headshot +500 soft currency
        headshot500,    // Kill 500 enemies with headshot +5 eagles
        tutorialCompleted,  // Finish Tutorial: +200 soft currency
        firstSpecialOpsCompleted,   // Finish Special Ops for the first time: +300 soft currency
        harbourCompleted,   // Finish Harbour mission: +5 eagles
        metroCompleted,     // Finish Metro mission: +5 eagles
        enemyHelmetUnlocked,    // Unlock enemy helmet after killing him +200 soft currency
        enemyBazookaUnlocked,   // Unlock enemy bazooka after killing him +200 soft currency
        enemyGrenadeUnlocked,   // Unlock enemy granade after killing him +200 soft currency
        enemyShieldUnlocked,    // Unlock enemy shield after killing him +200 soft currency
        enemyCommanderUnlocked, // Unlock enemy commander after killing him +200 soft currency
        enemyKamikazeUnlocked,  // Unlock enemy kamikaze after killing him +200 soft currency
        desertCompleted,      // Finish Desert mission: +5 eagles
        win10pvp,      // Win 10 PvP Battels: +200 soft currency
        win100pvp,     // Win 100 PvP Battels: +500 soft currency
        win1000pvp,    // Win 1000 PvP Battels: +5 eagles
        silverPvpRank,    // Reach Silver Rank
        goldPvpRank,      // Reach Gold Rank
        platinumPvpRank,  // Reach Platinum Rank
        diamondPvpRank,   // Reach Diamond Rank
        legendaryPvpRank, // Reach Legendary Rank
    }

    /// <summary>
    /// One table row tying a key to its platform id, its prefs key, its reward and the number of
    /// steps that make 100 percent.
    /// </summary>
    public class Achievement
    {
        public AchievementKeys key;
        public string id;
        /// <summary>
        /// Holds step counts or unlock/reveal values waiting to be replayed, and is also the base
        /// of the derived step and claimed-flag keys.
        /// </summary>
        public string prefsKey;
        public TaskReward reward;
        /// <summary>
        /// Divisor when steps are turned into a percentage and multiplier when a percentage is
        /// turned back into steps.
        /// </summary>
        public int stepsRequired;
        /// <summary>
        /// Steps added by IncrementAchievement and not yet reported; drained by GetCachedIncrement.
        /// </summary>
        public int cachedIncrement;

        /// <summary>
        /// The default of one step suits one-shot achievements.
        /// </summary>
        public Achievement(AchievementKeys key, string id, string prefsKey, TaskReward reward, int stepsRequired = 1)
        {
            this.key = key;
            this.key = key;
            this.id = id;
            this.prefsKey = prefsKey;
            this.reward = reward;
            this.stepsRequired = stepsRequired;
        }

        /// <summary>
        /// Returns the pending steps and zeroes them, so the same steps cannot be handed out twice;
        /// after increments of 3 and 3 it returns 6, and the next call returns 0.
        /// </summary>
        public int GetCachedIncrement()
        {
            int incrementValue = cachedIncrement;
            cachedIncrement = 0;

            return incrementValue;
        }
    }

    /// <summary>
    /// Lookups use First on this list, so its order only sets the order in which the sync and count
    /// coroutines walk it.
    /// </summary>
    public static List<Achievement> availableAchievements = new List<Achievement>
    {
        new Achievement(AchievementKeys.kill50, kill50Id, "unsavedKills50Key", new CoinAchievementTaskReward(200), 50),
        new Achievement(AchievementKeys.kill100, kill100Id, "unsavedKills100Key", new CoinAchievementTaskReward(500), 100),
        new Achievement(AchievementKeys.kill500, kill500Id, "unsavedKills500Key", new EaglesAchievementTaskReward(5), 500),
        new Achievement(AchievementKeys.win10pvp, win10PvpId, "unsavedwin10pvpKey", new CoinAchievementTaskReward(200), 10),
        new Achievement(AchievementKeys.win100pvp, win100PvpId, "unsavedWin100pvpKey", new CoinAchievementTaskReward(500), 100),
        new Achievement(AchievementKeys.win1000pvp, win1000PvpId, "unsavedWin1000pvpKey", new EaglesAchievementTaskReward(5), 1000),
        new Achievement(AchievementKeys.silverPvpRank, silverPvpRankId, "unsavedSilverPvpRankKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.goldPvpRank, goldPvpRankkId, "unsavedGoldPvpRankKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.platinumPvpRank, platinumPvpRankId, "unsavedPlatinumPvpRankKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.diamondPvpRank, diamondPvpRankId, "unsavedDiamongPvpRankKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.legendaryPvpRank, legendaryPvpRankId, "unsavedLegendaryPvppKey", new EaglesAchievementTaskReward(5), 1),
        new Achievement(AchievementKeys.stars20, stars20Id, "unsavedStars20Key", new CoinAchievementTaskReward(200), 20),
        new Achievement(AchievementKeys.stars100, stars100Id, "unsavedStars100Key", new CoinAchievementTaskReward(500), 100),
        new Achievement(AchievementKeys.stars500, stars500Id, "unsavedStars500Key", new EaglesAchievementTaskReward(5), 500),
        new Achievement(AchievementKeys.headshot50, headshot50Id, "unsavedHeadshots50Key", new CoinAchievementTaskReward(200), 50),
        new Achievement(AchievementKeys.headshot100, headshot100Id, "unsavedHeadshots100Key", new CoinAchievementTaskReward(500), 100),
        new Achievement(AchievementKeys.headshot500, headshot500Id, "unsavedHeadshots500Key", new EaglesAchievementTaskReward(5), 500),
        new Achievement(AchievementKeys.tutorialCompleted, tutorialCompletedId, "unsavedTutorialCompletedKey", new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.firstSpecialOpsCompleted, firstSpecialOpsCompletedId, "unsavedFirstSpecialOpsCompletedKey", new CoinAchievementTaskReward(300)),
        new Achievement(AchievementKeys.harbourCompleted, harbourCompletedId, "unsavedHarbourCompletedKey", new EaglesAchievementTaskReward(5)),
        new Achievement(AchievementKeys.metroCompleted, metroCompletedId, "unsavedMetroCompletedKey", new EaglesAchievementTaskReward(5)),
        new Achievement(AchievementKeys.desertCompleted, desertCompletedId, "unsavedDesertCompletedKey", new EaglesAchievementTaskReward(5)),
        new Achievement(AchievementKeys.enemyHelmetUnlocked, enemyHelmetId, "unsavedEnemyHelmetUnlockedKey",  new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.enemyBazookaUnlocked, enemyBazookaId, "unsavedEnemyBazookaUnlockedKey", new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.enemyGrenadeUnlocked, enemyGrenadeId, "unsavedEnemyGrenadeUnlockedKey", new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.enemyShieldUnlocked, enemyShieldId, "unsavedEnemyShieldUnlockedKey", new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.enemyCommanderUnlocked, enemyCommanderId, "unsavedEnemyCommanderUnlockedKey", new CoinAchievementTaskReward(200)),
        new Achievement(AchievementKeys.enemyKamikazeUnlocked, enemyKamikazeId, "unsavedEnemyKamikazeUnlockedKey", new CoinAchievementTaskReward(200)),
    };

    /// <summary>
    /// Platform achievement ids, compared with IAchievement.id in the downloaded data.
    /// </summary>
    private const string kill50Id = "CgkI-MfCxZ0bEAIQBQ";
    private const string kill100Id = "CgkI-MfCxZ0bEAIQBg";
    private const string kill500Id = "CgkI-MfCxZ0bEAIQBw";
    private const string stars20Id = "CgkI-MfCxZ0bEAIQHA";
    private const string stars100Id = "CgkI-MfCxZ0bEAIQHQ";
    private const string stars500Id = "CgkI-MfCxZ0bEAIQHg";
    private const string headshot50Id = "CgkI-MfCxZ0bEAIQDQ";
    private const string headshot100Id = "CgkI-MfCxZ0bEAIQDg";
    private const string headshot500Id = "CgkI-MfCxZ0bEAIQDw";
    private const string tutorialCompletedId = "CgkI-MfCxZ0bEAIQAQ";
    private const string firstSpecialOpsCompletedId = "CgkI-MfCxZ0bEAIQAg";
    private const string harbourCompletedId = "CgkI-MfCxZ0bEAIQAw";
    private const string metroCompletedId = "CgkI-MfCxZ0bEAIQBA";
    private const string desertCompletedId = "CgkI-MfCxZ0bEAIQIw";
    private const string enemyHelmetId = "CgkI-MfCxZ0bEAIQFQ";
    private const string enemyBazookaId = "CgkI-MfCxZ0bEAIQFg";
    private const string enemyGrenadeId = "CgkI-MfCxZ0bEAIQFw";
    private const string enemyShieldId = "CgkI-MfCxZ0bEAIQGA";
    private const string enemyCommanderId = "CgkI-MfCxZ0bEAIQGQ";
    private const string enemyKamikazeId = "CgkI-MfCxZ0bEAIQGg";
    private const string win10PvpId = "CgkI-MfCxZ0bEAIQJA";
    private const string win100PvpId = "CgkI-MfCxZ0bEAIQJQ";
    private const string win1000PvpId = "CgkI-MfCxZ0bEAIQJg";
    private const string silverPvpRankId = "CgkI-MfCxZ0bEAIQJw";
    private const string goldPvpRankkId = "CgkI-MfCxZ0bEAIQKA";
    private const string platinumPvpRankId = "CgkI-MfCxZ0bEAIQKQ";
    private const string diamondPvpRankId = "CgkI-MfCxZ0bEAIQKg";
    private const string legendaryPvpRankId = "CgkI-MfCxZ0bEAIQKw";

    /// <summary>
    /// Progress is reported as a percentage: 100 unlocks and 0 only reveals; the same 100 scales
    /// steps to percent and back.
    /// </summary>
    private const float unlockProgressValue = 100f;
    private const float revealProgressValue = 0f;

    /// <summary>
    /// Results of the latest downloads; null until the first callback arrives, replaced by each
    /// later one.
    /// </summary>
    private static IAchievement[] achievementsData;
    private static IAchievementDescription[] achievementsDescriptions;

    /// <summary>
    /// Set true when a download starts and false in its callback; while true, GetAchievementData
    /// and GetAchievementDescription return null.
    /// </summary>
    public static bool IsDownloadingAchievementsData { get; private set; }
    public static bool IsDownloadingAchievementsDescriptions { get; private set; }

    /// <summary>
    /// Replays each achievement whose prefs key exists: incremental ones are reported as steps
    /// straight away, one-shot ones as an unlock or a reveal. Save then persists the zeroed and
    /// rewritten prefs values.
    /// </summary>
    public static void RestoreAchievements()
    {
        // Incremental.
        RestoreIncrementalAchievement(AchievementKeys.kill50);
        RestoreIncrementalAchievement(AchievementKeys.kill100);
        RestoreIncrementalAchievement(AchievementKeys.kill500);
        RestoreIncrementalAchievement(AchievementKeys.stars20);
        RestoreIncrementalAchievement(AchievementKeys.stars100);
        RestoreIncrementalAchievement(AchievementKeys.stars500);
        RestoreIncrementalAchievement(AchievementKeys.headshot50);
        RestoreIncrementalAchievement(AchievementKeys.headshot100);
        RestoreIncrementalAchievement(AchievementKeys.headshot500);
        RestoreIncrementalAchievement(AchievementKeys.win10pvp);
        RestoreIncrementalAchievement(AchievementKeys.win100pvp);
        RestoreIncrementalAchievement(AchievementKeys.win1000pvp);

        // Single trigger.
        RestoreAchievement(AchievementKeys.tutorialCompleted);
        RestoreAchievement(AchievementKeys.firstSpecialOpsCompleted);
        RestoreAchievement(AchievementKeys.harbourCompleted);
        RestoreAchievement(AchievementKeys.metroCompleted);
        RestoreAchievement(AchievementKeys.desertCompleted);
        RestoreAchievement(AchievementKeys.enemyHelmetUnlocked);
        RestoreAchievement(AchievementKeys.enemyBazookaUnlocked);
        RestoreAchievement(AchievementKeys.enemyGrenadeUnlocked);
        RestoreAchievement(AchievementKeys.enemyShieldUnlocked);
        RestoreAchievement(AchievementKeys.enemyCommanderUnlocked);
        RestoreAchievement(AchievementKeys.enemyKamikazeUnlocked);
        RestoreAchievement(AchievementKeys.silverPvpRank);
        RestoreAchievement(AchievementKeys.goldPvpRank);
        RestoreAchievement(AchievementKeys.platinumPvpRank);
        RestoreAchievement(AchievementKeys.diamondPvpRank);
        RestoreAchievement(AchievementKeys.legendaryPvpRank);

        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Adds the failed steps to whatever is already waiting under the prefs key; 3 waiting plus a
    /// failed report of 2 leaves 5 for the next restore.
    /// </summary>
    private static void OnAchievementReportFailure(AchievementKeys achievement, int value = 1)
    {
        string prefsKey = GetAchievementPrefsKey(achievement);

        // If previous value exists, increment it.
        if (ObscuredPrefs.HasKey(prefsKey))
            ObscuredPrefs.SetInt(prefsKey, ObscuredPrefs.GetInt(prefsKey) + value);
        else
            ObscuredPrefs.SetInt(prefsKey, value);
    }
    
    /// <summary>
    /// Set progress according to prefs value for achievements that had progressed pushed to prefs.
    /// </summary>
    private static void RestoreAchievement(AchievementKeys achievement)
    {
        // Restore only if achievement's data exists in prefs.
        if (ObscuredPrefs.HasKey(GetAchievementPrefsKey(achievement)))
        {
            float prefsProgress = ObscuredPrefs.GetInt(GetAchievementPrefsKey(achievement));
            // Assume revealed achievement, if progress's not full (should be only 0.0f).
            UnlockAchievement(achievement, !Mathf.Approximately(prefsProgress, unlockProgressValue));
        }
    }

    /// <summary>
    /// Increments achievement, which was restored from prefs.
    /// </summary>
    private static void RestoreIncrementalAchievement(AchievementKeys achievement)
    {
        // Restore only if achievement's data exists in prefs.
        if (ObscuredPrefs.HasKey(GetAchievementPrefsKey(achievement)))
        {
            // The stored value is a step count, not a percentage, because
            // OnAchievementReportFailure and the sync coroutine both write steps here.
            int value = ObscuredPrefs.GetInt(GetAchievementPrefsKey(achievement));

            // Increment achievement if it has value to increment. Not all incremental achievements was
            // used as incremental ones, so incrementing 0 could cause unwanted achievements unlocking.
            if (value > 0)
                IncrementAchievement(achievement, value);

            // Clear achievement progress, so it wont be reused with next restore.
            ObscuredPrefs.SetInt(GetAchievementPrefsKey(achievement), 0);
            // Handed out now: a report that fails stores the steps again, so none live only in memory.
            IncrementAchievementFromCache(achievement);
        }
    }

    /// <summary>
    /// All four lookups scan the table with First, which throws InvalidOperationException for a key
    /// with no entry.
    /// </summary>
    public static string GetAchievementId(AchievementKeys key)
    {
        Achievement achievement = availableAchievements.First(x => x.key == key);
        return achievement.id;
    }

    public static string GetAchievementPrefsKey(AchievementKeys key)
    {
        Achievement achievement = availableAchievements.First(x => x.key == key);
        return achievement.prefsKey;
    }

    public static TaskReward GetAchievementReward(AchievementKeys key)
    {
        Achievement achievement = availableAchievements.First(x => x.key == key);
        return achievement.reward;
    }

    public static Achievement GetAchievement(AchievementKeys key)
    {
        Achievement achievement = availableAchievements.First(x => x.key == key);
        return achievement;
    }

    /// <summary>
    /// Returns null during a download, before any download has finished, or when the platform data
    /// has no entry with this achievement's id.
    /// </summary>
    public static IAchievement GetAchievementData(AchievementKeys achievement)
    {
        if (IsDownloadingAchievementsData || achievementsData == null)
            return null;

        return achievementsData.FirstOrDefault(x => x.id == GetAchievementId(achievement));
    }

    public static IAchievementDescription GetAchievementDescription(AchievementKeys achievement)
    {
        if (IsDownloadingAchievementsDescriptions || achievementsDescriptions == null)
            return null;

        return achievementsDescriptions.FirstOrDefault(x => x.id == GetAchievementId(achievement));
    }

    /// <summary>
    /// Runs on the shared CoroutineRunner, so callers need no MonoBehaviour of their own.
    /// </summary>
    public static void SyncIosAchievementProgress()
    {
        CoroutineRunner.Instance.StartCoroutine(SyncIosAchievementProgressCoroutine());
    }

    private static IEnumerator SyncIosAchievementProgressCoroutine()
    {
        // Both downloads start together, and the wait below holds until both callbacks have
        // cleared their flags.
        DownloadAchievementsData();
        DownloadAchievementsDescriptions();

        yield return new WaitWhile(() => IsDownloadingAchievementsData || IsDownloadingAchievementsDescriptions);

        for (int i = 0; i < availableAchievements.Count; i++)
        {
            IAchievement achievementProgress = GetAchievementData(availableAchievements[i].key);
            if (achievementProgress != null)
            {
                Achievement achievement = availableAchievements.FirstOrDefault(x => x.id == achievementProgress.id);
                if (achievement != null)
                {
                    // Turns the platform percentage back into whole steps, rounding down: kill50
                    // at 40 percent gives floor(50 × 40 / 100) = 20, and a one-step achievement at
                    // 100 percent gives 1.
                    int newStepsValue = Mathf.FloorToInt(((achievement.stepsRequired * (float)achievementProgress.percentCompleted) / unlockProgressValue));
                    int currentStepsValue = ObscuredPrefs.GetInt(achievement.prefsKey, 0);
                    // Overwrite prefs step value only if achievment steps have changed.
                    if (newStepsValue > 0 && newStepsValue > currentStepsValue)
                        ObscuredPrefs.SetInt(achievement.prefsKey, newStepsValue);
                }
            }
        }

        // Restore achievements after version migration.
        RestoreAchievements();
    }

    /// <summary>
    /// Opens the platform achievements UI, or signs in first and passes ShowAchievementsOnSignIn as
    /// the sign-in callback.
    /// </summary>
    public static void ShowAchievements()
    {
        if (SocialManager.IsSignedIn)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            SocialManager.SignIn(SocialManager.ShowAchievementsOnSignIn);
        }
    }

    public static void DownloadAchievementsData()
    {
        // The flag is raised before the Social call, so a coroutine polling it cannot see false
        // before the download has begun.
        IsDownloadingAchievementsData = true;
        Social.LoadAchievements(OnAchievementsDataDownloaded);
    }

    public static void DownloadAchievementsDescriptions()
    {
        IsDownloadingAchievementsDescriptions = true;
        Social.LoadAchievementDescriptions(OnAchievementsDescriptionsDownloaded);
    }

    public static void ClaimAchievementReward(AchievementKeys achievement)
    {
        // The prefix keeps the claimed flag apart from the progress value stored under the bare
        // prefs key. The flag is set before Claim runs, so later calls for this key do nothing,
        // and the enum name goes to Claim as the reason, which the currency rewards forward to
        // analytics.
        string claimedAchievementPrefsKey = "achievementIsClaimed_" + GetAchievementPrefsKey(achievement);
        if (!PersistentData.GetBool(claimedAchievementPrefsKey, false, PersistentData.StartTrackMode.encrypted))
        {
            // Mark reward as claimed.
            PersistentData.SetBool(claimedAchievementPrefsKey, true, true);
            // Claim reward.
            GetAchievementReward(achievement).Claim(achievement.ToString());
        }
    }

    /// <summary>
    /// Reads the flag that ClaimAchievementReward writes, reading false when it was never set.
    /// </summary>
    public static bool HasClaimedAchievementReward(AchievementKeys achievement)
    {
        string claimedAchievementPrefsKey = "achievementIsClaimed_" + GetAchievementPrefsKey(achievement);
        return PersistentData.GetBool(claimedAchievementPrefsKey, false, PersistentData.StartTrackMode.encrypted);
    }

    /// <summary>
    /// Reports 100 to unlock or 0 to only reveal. The prefs fallback runs when the player is not
    /// signed in, or when the callback has not reported success by the time failure is checked.
    /// </summary>
    public static void UnlockAchievement(AchievementKeys achievement, bool onlyReveal = false)
    {
        bool failure = true;
        if (SocialManager.IsSignedIn)
        {
            Social.ReportProgress(GetAchievementId(achievement), !onlyReveal ? unlockProgressValue : revealProgressValue, success =>
            {
                if (success)
                    failure = false;
            });
        }

        if (failure)
        {
            string achievementPrefsKey = GetAchievementPrefsKey(achievement);
            // Stored as 100 for an unlock and 0 for a reveal, so RestoreAchievement later reports
            // the same kind of progress.
            ObscuredPrefs.SetInt(achievementPrefsKey, (int)(!onlyReveal ? unlockProgressValue : revealProgressValue));
        }
    }

    /// <summary>
    /// Does nothing when not signed in, and onDownloaded is then never called; otherwise the
    /// download runs on the given MonoBehaviour.
    /// </summary>
    public static void GetAchievementsToClaimCount(MonoBehaviour coroutineRunner, Action<int> onDownloaded)
    {
        if (SocialManager.IsSignedIn)
            coroutineRunner.StartCoroutine(UnclaimedAchievementsDownloadCoroutine(onDownloaded));
    }

    private static IEnumerator UnclaimedAchievementsDownloadCoroutine(Action<int> onDownloaded)
    {
        int unclaimedCount = 0;

        DownloadAchievementsData();
        DownloadAchievementsDescriptions();

        yield return new WaitWhile(() => IsDownloadingAchievementsData || IsDownloadingAchievementsDescriptions);

        for (int i = 0; i < availableAchievements.Count; i++)
        {
            IAchievement achievementProgress = GetAchievementData(availableAchievements[i].key);
            if (achievementProgress != null)
            {
                bool claimed = HasClaimedAchievementReward(availableAchievements[i].key);

                // Counts achievements the platform marks completed whose reward is still
                // unclaimed; achievements missing from the download are skipped.
                if (!claimed && achievementProgress.completed)
                {
                    unclaimedCount++;
                }
            }
        }

        onDownloaded(unclaimedCount);
    }

    /// <summary>
    /// Only adds to the in-memory cache; nothing reaches the platform or prefs until
    /// IncrementAchievementFromCache runs.
    /// </summary>
    public static void IncrementAchievement(AchievementKeys achievement, int value = 1)
    {
        GetAchievement(achievement).cachedIncrement += value;
    }

    public static void IncrementAchievementFromCache(AchievementKeys achievement)
    {
        Achievement data = GetAchievement(achievement);
        int value = data.GetCachedIncrement();
        if (value <= 0)
            return;

        // Steps already reported are kept locally; the platform gets the total as a percentage.
        string stepsKey = "achievementSteps_" + data.prefsKey;
        // kill50 with 20 steps stored and 10 cached gives 30 steps and a report of 100 × 30 / 50 =
        // 60; any total beyond stepsRequired is capped at 100.
        int steps = ObscuredPrefs.GetInt(stepsKey, 0) + value;
        bool failure = true;
        if (SocialManager.IsSignedIn)
        {
            Social.ReportProgress(data.id, Math.Min(unlockProgressValue, unlockProgressValue * steps / data.stepsRequired), success =>
            {
                if (success)
                    failure = false;
            });
        }

        // On failure only the new steps go to the fallback key and the local total stays as it
        // was; on success the new total is kept for the next percentage.
        if (failure)
            OnAchievementReportFailure(achievement, value);
        else
            ObscuredPrefs.SetInt(stepsKey, steps);
    }

    /// <summary>
    /// Download callbacks clear their flag and keep the array for the lookups above.
    /// </summary>
    private static void OnAchievementsDataDownloaded(IAchievement[] downloadedAchievements)
    {
        IsDownloadingAchievementsData = false;
        achievementsData = downloadedAchievements;
    }

    private static void OnAchievementsDescriptionsDownloaded(IAchievementDescription[] downloadedAchievements)
    {
        IsDownloadingAchievementsDescriptions = false;
        achievementsDescriptions = downloadedAchievements;
    }
}
