using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galnovia;
using CodeStage.AntiCheat.ObscuredTypes;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class ChallengeMission : ScriptableObject {
    public const float _DEFAULT_AIMING_TIME_FACTOR = 1.0f;
    const float _REWARD_FACTOR_ON_WIN_AGAIN = 0.1f;
    const float _HEADSHOTS_PERCENTAGE_FOR_STAR = 49f / 100f;
    const float _HEALTH_PERCENTAGE_FOR_STAR = 59f / 100f;

    public const string MISSION_FIRST_UNLOCK_KEY = "chalenge_mission_first_unlock";
    public const string MISSION_RECOMMENDED_TOTAL_POWER_KEY = "challenge_mission_recommended_total_power";
    public const string MISSION_XP_KEY = "challenge_mission_xp_reward";
    public const string MISSION_MAIN_REWARD_KEY = "challenge_mission_main_reward";
    public const string MISSION_AIMING_TIME_FACTOR_KEY = "challenge_mission_aiming_time_factor";
    public const string MISSION_ANIMATED_ON_COMPLETE_KEY = "challenge_mission_animated_on_complete";
    public const string MISSION_INTRODUCED_KEY = "mission_introduced_key";

    private const int SURVIVAL_MINIMUM_DIFFICULTY = 80;

    public MissionScene missionScene;

    public BalanceGlobal globalBalance;

    [SerializeField] private BalanceEnemy enemiesBalance;
    [SerializeField] private BalanceEnemy throwersBalance;

    public WeaponItem gunReward;

    public bool BoostSampleReward = false;
    public int BoostSampleRewardAmount = 1;

    public int mainReward;
    public bool useStoryBriefing = false;

    public int energyRequired = 2;

    public int xpReward = 1;

    public bool  logMissionProgress = false;
    public float playerSkillChangeWeight = 1.0f;


    public string customLoaderName;

    public string customLoaderText;
    public float  minLoadingTime = 0f;

    public int MoneyForFirstStars;
    public int MoneyForSecondStars;


    [System.NonSerialized]
    public ChallengeMissionSet  missionSet = null;

    [System.NonSerialized]
    public ChallengeMission.Type missionType;

    [System.NonSerialized]
    public int missionIndex;

    [Header("Only Sniper Rifle Implemented!")]
    public GearItem.GearItemCategory requiredGearItemCategory = GearItem.GearItemCategory.NONE;

    [SerializeField] private int recommendedWeaponPower;

    [System.NonSerialized]
    public bool enemiesBalancesDirty = true;

    public string MissionTypeName { get { return MissionType2String(missionType); } }

    public string MissionName {
        get {
            if (missionScene != null) {
                return missionScene.missionName;
            }
            DDebug.LogError(name + " has no mission scene set", LogTags.defaultTag);
            return null;
        }
        set {
            missionScene.missionName = value;
        }
    }

    public string SceneName {
        get {
            return missionScene.sceneName;
        }
        set {
            missionScene.sceneName = value;
        }
	}

    public string CheckpointName {
        get {
            return missionScene.checkpointName;
        }
        set {
            missionScene.checkpointName = value;
        }
    }

    public string LocalizedDescriptionInMission {
        get {
            if (missionType == Type.weaponTrial) {
                return Localization.Get("weaponTrialMissionDsc");
            }
            return Localization.Get(missionScene.descriptionInMission);
        }
    }

    public string LocalizedDescription {
        get {
            if (missionType == Type.weaponTrial) {
                return Localization.Get("weaponTrialMissionDsc");
            }
            return Localization.Get(missionScene.description);
        }
    }

    public Task MainTask {
        get {
            return missionScene.mainTask;
        }
        set {
            missionScene.mainTask = value;
        }
	}

    public bool IsWeaponTrial {
        get {
            return missionType == ChallengeMission.Type.weaponTrial;
        }
    }

    public bool IsSurvival {
        get {
            return missionType == ChallengeMission.Type.survival;
        }
    }

    public bool IsSurvivalOrWeaponTrial {
        get {
            return missionType == ChallengeMission.Type.survival || missionType == ChallengeMission.Type.weaponTrial;
        }
    }

    public string LocalizedName {
        get {
            if (missionType == Type.primary) {
                var levelString = Localization.Get("LevelNamePrimary");
                return levelString + " " + (missionIndex + 1);
            } else if (missionType == Type.sniper) {
                var levelString = Localization.Get("LevelNameSniper");
                return levelString + " " + (missionIndex + 1);
            } else if (missionType == Type.survival) {
                string[] surivalKeys = new string[] {"levelnamesurvivala" , "levelnamesurvivalb" , "levelnamesurvivalc"};
                string key = surivalKeys[Random.Range(0, surivalKeys.Length)];
                return Localization.Get(key);
            } else if (missionType == Type.weaponTrial) {
                return Localization.Get("weapontrialmissiontitle");
            }

            string result = Localization.Get(missionScene.localizedNameKey);
            if (result == missionScene.localizedNameKey.ToLower()) {
                return missionScene.localizedNameKey;
            }
            return result;
        }
    }

    public List<ChallengeMission> MissionArray {
        get {
            if (missionType == Type.primary) {
                return missionSet.missions;
            } else if (missionType == Type.specOp) {
                return missionSet.specOps;
            } else if (missionType == Type.sniper) {
                return missionSet.sniper;
            } else if (IsSurvivalOrWeaponTrial) {
                return missionSet.survival; // missionType == Type.survival || missionType == Type.weaponTrial
            } else { // missionType == Type.boss
                return missionSet.boss;
            }
        }
    }

    public string PrefsUniqueKey {
        get {
            return missionSet.uniqueKey + "_" + missionType + "_" + missionIndex;
        }
    }

    public BalanceEnemy EnemiesBalance {
        get {
            if (enemiesBalancesDirty) {
                ChangeEnemiesHitBalances();
            }
            return enemiesBalance;
        }
    }

    public BalanceEnemy ThrowersBalance {
        get {
            if (enemiesBalancesDirty) {
                ChangeEnemiesHitBalances();
            }
            return throwersBalance;
        }
    }

    void ChangeEnemiesHitBalances() {
        var factor = ObscuredPrefs.GetFloat(MISSION_AIMING_TIME_FACTOR_KEY + PrefsUniqueKey, ChallengeMission._DEFAULT_AIMING_TIME_FACTOR);
        enemiesBalancesDirty = false;
        enemiesBalance.SetAimingTimeFactor(factor);
        throwersBalance.SetAimingTimeFactor(factor);
    }

    public void SetAimingTimeFactor(float factor) {
        ObscuredPrefs.SetFloat(MISSION_AIMING_TIME_FACTOR_KEY + PrefsUniqueKey, factor);
        enemiesBalancesDirty = true;
    }

    public void ReseteAimingTimeFactorToDefault() {
        ObscuredPrefs.SetFloat(MISSION_AIMING_TIME_FACTOR_KEY + PrefsUniqueKey, ChallengeMission._DEFAULT_AIMING_TIME_FACTOR);
        enemiesBalancesDirty = true;
    }

    public void ResetXPRewardToDefault() {
        ObscuredPrefs.SetInt(MISSION_XP_KEY + PrefsUniqueKey, xpReward);
    }

    public int XPReward {
        get {
            return ObscuredPrefs.GetInt(MISSION_XP_KEY + PrefsUniqueKey, xpReward);
        }
        set {
            ObscuredPrefs.SetInt(MISSION_XP_KEY + PrefsUniqueKey, value);
        }
    }

    public bool Introduced {
        get {
            return PersistentData.GetBool(MISSION_INTRODUCED_KEY + PrefsUniqueKey, false, PersistentData.StartTrackMode.notEncrypted);
        }
        set {
            PersistentData.SetBool(MISSION_INTRODUCED_KEY + PrefsUniqueKey, value, false);
        }
    }

    public void ResetRecommendedWeaponPowerToDefault() {
        ObscuredPrefs.SetInt(MISSION_RECOMMENDED_TOTAL_POWER_KEY + PrefsUniqueKey, recommendedWeaponPower);
    }

    public int RecommendedWeaponPower {
        get {
            if (missionType == Type.survival) {
                int survivalDiffuculty = SURVIVAL_MINIMUM_DIFFICULTY + (int)(UserPreferences.SurvivalsPassed * UserPreferences.SurvivalInfluenceModifier);
                int result = Mathf.Min(survivalDiffuculty, missionSet.boss[0].RecommendedWeaponPower);
                return result;
            } else if (missionType == Type.weaponTrial) {
                int missionPower = Mathf.Min(EquipmentManager.Instance.GetBestEquippedWeaponForSurvival(), missionSet.GetCurrentMainMission().RecommendedWeaponPower);
                return Mathf.Max(missionPower, missionSet.missions.First().RecommendedWeaponPower);
            }
            return ObscuredPrefs.GetInt(MISSION_RECOMMENDED_TOTAL_POWER_KEY + PrefsUniqueKey, recommendedWeaponPower);
        }
        set {
            ObscuredPrefs.SetInt(MISSION_RECOMMENDED_TOTAL_POWER_KEY + PrefsUniqueKey, value);
            ObscuredPrefs.Save();
        }
    }
    public void ResetMainRewardToDefault() {
        ObscuredPrefs.SetInt(MISSION_MAIN_REWARD_KEY + PrefsUniqueKey, mainReward);
    }

    public int MainReward {
        get {
            return ObscuredPrefs.GetInt(MISSION_MAIN_REWARD_KEY + PrefsUniqueKey, mainReward);
        }
        set {
            ObscuredPrefs.SetInt(MISSION_MAIN_REWARD_KEY + PrefsUniqueKey, value);
        }
    }

    public bool Locked {
        get {
            if (missionSet.Locked) { 
                return true;
            }
            if (missionType == Type.primary) {
                return missionSet.CurrentPrimary < missionIndex;
            } else if (missionType == Type.specOp) {
                return missionSet.CurrentSpecops < missionIndex;
            } else if (missionType == Type.sniper) {
                return missionSet.CurrentSniper < missionIndex;
            } else if (missionType == Type.boss) {
                return false;
            }
            return false;
        }
        set {
            if (value == false) {
                if (missionType == Type.primary) {
                    missionSet.CurrentPrimary = Mathf.Max(missionIndex, missionSet.CurrentPrimary);
                } else if (missionType == Type.specOp) {
                    missionSet.CurrentSpecops = Mathf.Max(missionIndex, missionSet.CurrentSpecops);
                } else if (missionType == Type.sniper) {
                    missionSet.CurrentSniper = Mathf.Max(missionIndex, missionSet.CurrentSniper);
                }
            } else {
                Debug.LogError("Cannot lock mission using this property");
            }
        }
    }

    public bool IsItFirstUnlock {
        get {
            return !Locked && PersistentData.GetBool(MISSION_FIRST_UNLOCK_KEY + PrefsUniqueKey, true);
        }
        set {
            PersistentData.SetBool(MISSION_FIRST_UNLOCK_KEY + PrefsUniqueKey, value);
            PersistentData.Save();
        }
    }

    public bool AnimatedOnComplete {
        get {
            return PlayerPrefs.GetInt(MISSION_ANIMATED_ON_COMPLETE_KEY + PrefsUniqueKey, 0) == 1;
        }
        set {
            PlayerPrefs.SetInt(MISSION_ANIMATED_ON_COMPLETE_KEY + PrefsUniqueKey, value == false ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    int StarsData {
        get {
            return PersistentData.GetInt("missionStars_" + PrefsUniqueKey, 0);
        }
        set {
            PersistentData.SetInt("missionStars_" + PrefsUniqueKey, value);
            PersistentData.Save();
        }
    }

    void ResetStars() {
        StarsData = 0;
    }

	[System.Flags]
	public enum StarsPointer {
        FirstStar = 1 << 1,
        SecondStar = 1 << 2,
        ThirdStar = 1 << 3
    };

    public int StarsTaken {
        get {
            int i = StarsData;
            i = i - ((i >> 1) & 0x55555555);
            i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
            return (((i + (i >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }
    }

    public int StarsAnimated {
        get {
            return PlayerPrefs.GetInt("starsAnimated" + PrefsUniqueKey, 0);
        }
        set {
            PlayerPrefs.SetInt("starsAnimated" + PrefsUniqueKey, value);
            PlayerPrefs.Save();
        }
    }

    public bool HasStarComplete {
        get {
            return (StarsData & (int)StarsPointer.FirstStar) == (int)StarsPointer.FirstStar;
        }
        set {
            if (value) {
                StarsData |= (int)StarsPointer.FirstStar;
            } else {
                StarsData &= ~(int)StarsPointer.FirstStar;
            }
        }
    }

    public bool HasStarHealth {
        get {
            return (StarsData & (int)StarsPointer.SecondStar) == (int)StarsPointer.SecondStar;
        }
        set {
            if (value) {
                StarsData |= (int)StarsPointer.SecondStar;
            } else {
                StarsData &= ~(int)StarsPointer.SecondStar;
            }
        }
    }

    public bool HasStarHeadshots {
        get {
            return (StarsData & (int)StarsPointer.ThirdStar) == (int)StarsPointer.ThirdStar;
        }
        set {
            if (value) {
                StarsData |= (int)StarsPointer.ThirdStar;
            } else {
                StarsData &= ~(int)StarsPointer.ThirdStar;
            }
        }
    }

    public void SendEvents() {
        if (missionScene.sendEventsOnMissionLoaded != null) {
            foreach (string e in missionScene.sendEventsOnMissionLoaded) {
                var eventNameParams = e.Split(new char[] {'$'}, System.StringSplitOptions.RemoveEmptyEntries);
                if (eventNameParams.Length > 1) { // Evt<string>
                    Evt<string>.Dispatch(eventNameParams[0], eventNameParams[1]);
                } else { // Evt
                    Evt.Dispatch(eventNameParams[0]);
                }
            }
        }
    }

    public bool Finished {
        get {
            switch (missionType) {
                case Type.primary:
                    return missionSet.CurrentPrimary > missionIndex;
                case Type.specOp:
                    return missionSet.CurrentSpecops > missionIndex;
                case Type.sniper:
                    return missionSet.CurrentSniper > missionIndex;
                case Type.boss:
                    return missionSet.BossCompleted;
            }
            return false;
        }
        set {
            if (value) {
                switch (missionType) {
                    case Type.primary:
                        missionSet.CurrentPrimary = Mathf.Max(missionIndex + 1, missionSet.CurrentPrimary);
                        break;
                    case Type.specOp:
                        missionSet.CurrentSpecops = Mathf.Max(missionIndex + 1, missionSet.CurrentSpecops);
                        break;
                    case Type.sniper:
                        missionSet.CurrentSniper = Mathf.Max(missionIndex + 1, missionSet.CurrentSniper);
                        break;
                    case Type.boss:
                        missionSet.BossCompleted = true;
                        break;
                }
                CheckAchievementsForMission();
            } else {
                Debug.LogError("Cannot mark mission as not finished using this property");
            }
        }
    }

    void CheckAchievementsForMission() {
        if (!ChallengeBalance.exists) {
            return;
        }
        ChallengeMission currentMission = ChallengeBalance.instance.currentMission;
        if (currentMission == null) {
            return;
        }
        if (currentMission.missionSet.Completed) {
            if (currentMission.missionSet.world == ChallengeMissionSet.World.harbor) {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.harbourCompleted);
            } else if (currentMission.missionSet.world == ChallengeMissionSet.World.metro) {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.metroCompleted);
            } else if (currentMission.missionSet.world == ChallengeMissionSet.World.desert) {
                AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.desertCompleted);
            }
        }
        if (currentMission.missionType == Type.specOp) {
            AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.firstSpecialOpsCompleted);
        }
     }

    public void CheckStarsForMission() {
        var headshots = ScoreManager.lastResults["HeadshotKillCount"];
        var totalKills = ScoreManager.lastResults["KillCount"];
        var playerHealth = PlayerManager.instance.playerHealth.Health;
        bool isTutorial = missionIndex == 0 &&
                          missionType == ChallengeMission.Type.primary &&
                          missionSet.world == ChallengeMissionSet.World.harbor;

        MoneyForFirstStars = 0;
        MoneyForSecondStars = 0;
        int starsNow = 0;
        if (!HasStarComplete) {
            starsNow++;
            HasStarComplete = true;
        }
        if (!HasStarHeadshots) {
            HasStarHeadshots = (headshots > totalKills * _HEADSHOTS_PERCENTAGE_FOR_STAR) || isTutorial; // guarantee players get a star
            if (HasStarHeadshots) {
                starsNow++;
                UserPreferences.SoftCurrency += missionSet.rewardForStar;
                Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionHeadshotStarBonus", missionSet.rewardForStar, 0);
            }
            MoneyForFirstStars++;
        }
        if (!HasStarHealth) {
            HasStarHealth = playerHealth > _HEALTH_PERCENTAGE_FOR_STAR  || isTutorial; // guarantee players get a star
            if (HasStarHealth) {
                starsNow++;
                UserPreferences.SoftCurrency += missionSet.rewardForStar;
                Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionHealthStarBonus", missionSet.rewardForStar, 0);
            }
            MoneyForSecondStars++;
        }
        if (starsNow > 0) {
            StarBonusManager.StarsGathered += starsNow;
        }
    }

    public void CheckStarsForSurvival() {
        float killCount = ScoreManager.lastResults["KillCount"];
        float result = killCount / 20f;
        ResetStars();
        if (result >= 1f/3f) {
            HasStarComplete = true;
        }
        if (result >= 2f/3f) {
            HasStarHeadshots = true;
        }
        if (result >= 1f) {
            HasStarHealth = true;
        }
        StarBonusManager.StarsGathered += StarsTaken;
    }

    public int GetKillReward() {
        return ScoreManager.Instance.KillCount * missionSet.rewardForKillsInMissions;
    }

    public int GetMainReward() {
        if (!IsSurvivalOrWeaponTrial) {
            if (Finished) {
                return Mathf.RoundToInt(MainReward * _REWARD_FACTOR_ON_WIN_AGAIN);
            }
            return MainReward;
        } else { //Survival or Weapon Trial
            int killsReward = ScoreManager.Instance.KillCount * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills;
            int headShotsReward = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
            return killsReward + headShotsReward;
        }
    }

    public int GetExpectedXP() {
        if (Finished && !IsSurvivalOrWeaponTrial) { // restrict xp grind
            return 0;
        }
        return XPReward;
    }

    public void UpdateFinalReward() {
        GetMainReward();
    }

    public enum Type {
        survival = 0,
        primary = 1,
        specOp = 2,
        boss = 3,
        weaponTrial = 4,
        sniper = 5,
        tutorial = 6,
        pvp_sniper = 7,
		shootingRange = 8,
    }
    
    public static string MissionType2String(Type type) {
        switch (type) {
            case Type.primary:
                return "PRIMARY";
            case Type.survival:
                return "SURVIVAL";
            case Type.weaponTrial:
                return "WEAPON_TRIAL";
            case Type.specOp:
                return "SPEC";
            case Type.boss:
                return "BOSS";
            case Type.sniper:
                return "SNIPER";
            case Type.pvp_sniper:
                return "PVP";
        };
        return "MISSION TYPE NOT FOUND";
    }
}
