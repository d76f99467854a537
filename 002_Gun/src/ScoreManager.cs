/*
 * Counts one session's shots, hits, kills, rescues, powerups and coins in a single persistent
 * instance reached through Instance. Gameplay code calls the counting methods as events happen,
 * and Reset zeroes the counters. RefreshLastResults copies selected counts into the static
 * lastResults and lastWeapons dictionaries, adds them to lifetime totals in UserPreferences and
 * posts two leaderboards. Awake keeps the first instance alive across scene loads and subscribes
 * to the prespawn and missed-shot events, which OnDestroy unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ScoreManager : MonoBehaviour
{
	
	
	private int shootCount;
	private int hitCount;
	private int missCount;
	private int hostageHitCount;
	private int headshotCount;
	private int targetBoardHitCount;
	public int headshotKillCount;
	private int killCount;
	private int pvpKillCount;
	private int pvpDeathCount;
	private int enemiesToKill;
	private int rescueCount;
	private int hostageKillCount;
	private int disappearingEnemiesKillCount;
	private int flyingObjectHitCount;
	private int reloadCount;
	private int reviveCount;
	
	public int KillCount {
		get {
			return killCount;
		}
	}
	
	public int PvPKillCount {
		get {
			return pvpKillCount;
		}
	}
	

	
	public int PvPDeathCount {
		get {
			return pvpDeathCount;
		}
	}
	
	
	
	public int RescueCount {
		get {
			return rescueCount;
		}
		
	}

	/// <summary>
	/// Maps each enemy statsGroupName to its kill count, stored as a boxed int.
	/// </summary>
	private Hashtable enemiesKillsGroups = new Hashtable();
	private int usedPowerupsCount;
	private int usedMedikitCount;
	private int usedDieHardCount;

	public static Dictionary<string, float> lastResults;

	private int usedKevlarCount;
	private int usedMegaClipCount;
	private int usedSlowMotionCount;
	private int usedSpotterCount;

	private string weaponUsed = string.Empty;
	private int coinsCollected;
	private int coinsCollectedEnemies;
	private int coinsCollectedHostages;
	public int CoinsCollected {
		get { return coinsCollected; }
	}

	public int CoinsCollectedEnemies {
		get { return coinsCollectedEnemies; }
	}
	
	public int CoinsCollectedHostages {
		get { return coinsCollectedHostages; }
	}

	public static Dictionary<string, string> lastWeapons;

	/// <summary>
	/// Both static dictionaries are replaced on every call, and the current counts are added to the
	/// lifetime totals again each time, so one run's kills are counted as often as this method
	/// runs.
	/// </summary>
	public void RefreshLastResults () {
		lastResults = new Dictionary<string, float> ();
		lastWeapons = new Dictionary<string, string>();

		lastResults.Add("CoinsCollectedEnemies", CoinsCollectedEnemies);
		lastResults.Add("CoinsCollectedHostages", CoinsCollectedHostages);
		lastResults.Add("CoinsCollected", CoinsCollected);
		lastResults.Add("KillCount", KillCount);
		lastResults.Add("HeadshotKillCount", headshotKillCount);
		lastResults.Add("RescueCount", RescueCount);



		lastWeapons.Add("PrimaryWeapon", weaponUsed);



		UserPreferences.LifetimeHeadshots += headshotKillCount;
		UserPreferences.LifetimeKills += killCount;
		UserPreferences.LifetimeHostagesRescued += rescueCount;
		UserPreferences.LifetimeHits += hitCount;
		UserPreferences.LifetimeMisses += missCount;

		LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeHeadshots, UserPreferences.LifetimeHeadshots);
		LeaderboardManager.PostLeaderboardScore(LeaderboardManager.Leaderboards.lifetimeKills, UserPreferences.LifetimeKills);
	}
	
	/// <summary>
	/// A later copy moves the existing instance under its own parent and destroys itself, so the
	/// first instance survives.
	/// </summary>
	void Awake() {
		if (instance != null) {
			instance.gameObject.transform.parent = gameObject.transform.parent;
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		Evt<int>.Register("EnemiesPool.EnemiesPrespawned", SetEnemiesToKill);
		Evt.Register("PlayerWeapon.ShotMissed", Miss);
		instance = this;
	}
	
	void OnDestroy() {
		// Only the instance that owns the static reference clears it.
		if (instance == this) {
			instance = null;	
		}
		Evt<int>.Unregister("EnemiesPool.EnemiesPrespawned", SetEnemiesToKill);
		Evt.Unregister("PlayerWeapon.ShotMissed", Miss);

	}
	private static ScoreManager instance;
	
	public static ScoreManager Instance {
		get {
			return instance;
		}
	}
	
	
	/// <summary>
	/// reviveCount is kept unless cleanReviveCounter is true, and enemiesToKill is kept because it
	/// comes from the prespawn event.
	/// </summary>
	public void Reset (bool cleanReviveCounter = false) {
		enemiesKillsGroups = new Hashtable();
		if (cleanReviveCounter) {
			reviveCount = 0;
		}
		shootCount = 0;
		hitCount = 0;
		missCount = 0;
		hostageHitCount = 0;
		headshotCount = 0;
		targetBoardHitCount = 0;
		headshotKillCount = 0;
		killCount = 0;
		pvpKillCount = 0;
		pvpDeathCount = 0;
		hostageKillCount = 0;
		disappearingEnemiesKillCount = 0;
		flyingObjectHitCount = 0;
		reloadCount = 0;
		usedPowerupsCount = 0;
		usedMedikitCount = 0;
		usedDieHardCount = 0;
		usedMegaClipCount = 0;
		usedSlowMotionCount = 0;
		coinsCollected = 0;
		coinsCollectedEnemies = 0;
		coinsCollectedHostages = 0;

		rescueCount = 0;
		weaponUsed = string.Empty;
	}
	
	private void SetEnemiesToKill(int amount) {
		enemiesToKill = amount;
	}
	
	/// <summary>
	/// Kills as a truncated percentage of enemiesToKill. Example: 7 of 10 gives 70. enemiesToKill
	/// stays 0 until the prespawn event sets it.
	/// </summary>
	public int LevelCompletion() { // in %, could be > 100
		return (int) (((float) killCount / (float)enemiesToKill) * 100.0f);
	}
	
	public void ResetForLevelEnd() {

	}

	/// <summary>
	/// Records the run's results and lifetime totals when the player dies.
	/// </summary>
	public void PlayerDie() {
		if (lastResults == null) {
			lastResults = new Dictionary<string, float>();
		}

		RefreshLastResults();


	}
	
	
	private int pause;
	/// <summary>
	/// Pause and Resume set the flag rather than count, so a single Resume clears any number of
	/// Pauses.
	/// </summary>
	public bool paused {
		get {
			return pause > 0;	
		}
	}

	public void Pause() {
		pause = 1;
	}

	public void Resume() {
		pause = 0;
	}

	public void Reload() {
		reloadCount++;
	}
	
	public void Revive() {
		reviveCount++;
	}
	
	public void Shoot() {
		shootCount++;
	}
	public void Miss() {
		missCount++;
	}
	
	
	public void EnemyNormalHit() {
		hitCount++;
	}
	
	/// <summary>
	/// Headshots, and helmet shots below, also count as hits for GetHitRatio.
	/// </summary>
	public void HeadshotHit() {
		hitCount++;
		headshotCount++;
	}
	
	public void TargetBoardHit() {
		targetBoardHitCount++;
	}
	
	public void UsedPowerupMedikit() {
		usedPowerupsCount++;
		usedMedikitCount++;
	}
	
	public void UsedPowerupSpotter() {
		usedPowerupsCount++;
		usedSpotterCount++;
	}
	
	public void UsedPowerupDieHard() {
		usedPowerupsCount++;
		usedDieHardCount++;
	}
	
	public void UsedPowerupKevlar() {
		usedPowerupsCount++;
		usedKevlarCount++;
	}
	
	public void UsedPowerupAswsomeAmmo() {
		usedPowerupsCount++;
		usedMedikitCount++;
	}
	
	public void UsedPowerupMegaClip() {
		usedPowerupsCount++;
		usedMegaClipCount++;
	}
	
	public void UsedPowerupSlowMotion() {
		usedPowerupsCount++;
		usedSlowMotionCount++;
	}

	public void UsedPowerupScoreBooster() {
		usedPowerupsCount++;
	}
	
	public void HelmetshotHit() {
		AchievementManager.UnlockAchievement(AchievementManager.AchievementKeys.enemyHelmetUnlocked, false);
		hitCount++;
	}

	public void FlyingObjectHit() {
		flyingObjectHitCount++;
	}
	
	/// <summary>
	/// Each kill adds one to all three kill achievements, reports progress to analytics and counts
	/// the enemy's stats group.
	/// </summary>
	public void EnemyNormalKill(Enemy e) {
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill50, 1);
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill100, 1);
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.kill500, 1);
		
		killCount++;
	
		Evt<string>.Dispatch("GameAnalytics.MissionProgress", "killed enemy \"" + e.name + "\" nr " + killCount);
		if (e.scheduledForDisappear) {
			disappearingEnemiesKillCount++;
		}

		// The first kill in a group stores 1; later kills unbox the count and add one.
		if (enemiesKillsGroups.ContainsKey (e.statsGroupName)) {
			enemiesKillsGroups[e.statsGroupName] = (int) enemiesKillsGroups[e.statsGroupName] + 1;
		} else {
			enemiesKillsGroups[e.statsGroupName] = 1;
		}
	}
	
	public void PvPEnemyKill() {
		pvpKillCount++;
	}
	
	public void PvPPlayerDied() {
		pvpDeathCount++;
	}
	
	public void EnemyHeadshotKill(Enemy e) {
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot50, 1);
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot100, 1);
		AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.headshot500, 1);
		// Goes through EnemyNormalKill, so a headshot kill is also counted in killCount and the
		// kill achievements.
		EnemyNormalKill(e);
		headshotKillCount++;
		Evt.Dispatch("EnemyHeadshotKill");
	}
	
	public void BossKill(Enemy e) {
	}
	
	public void HostageHit(Enemy e) {
		DDebug.Log("HostageHit", LogTags.defaultTag);
		hostageHitCount++;
		//not adding to the accuracy
	}
	
	public void HostageKill(Enemy e) {
		DDebug.Log("HostageKill", LogTags.defaultTag);
		hostageKillCount++;
		Evt.Dispatch("HostageKill");
	}
	
	public void HostageRescue(Enemy e) {
		rescueCount++;
	}

	public void WeaponUsed(string weaponName) {
		weaponUsed = weaponName;
	}
	
	/// <summary>
	/// Returns 0 when no shots were fired, instead of dividing. Example: 3 hits from 4 shots gives
	/// 0.75.
	/// </summary>
	private float GetHitRatio() {
		if (shootCount == 0) {
			return 0.0f;
		}
		float ratio = ((float) hitCount) / ((float) shootCount);
		return ratio;
	
	}
	
	private float GetHeadshotRatio() {
		if (shootCount == 0) {
			return 0.0f;
		}
		float ratio = ((float) headshotCount) / ((float) shootCount);
		return ratio;
	
	}
	
	/// <summary>
	/// Share of kills that were headshots, and 0 when there are no kills.
	/// </summary>
	private float GetHeadshotKillRatio() {
		if (killCount == 0) {
			return 0.0f;
		}
		float ratio = ((float) headshotKillCount) / ((float) killCount);
		return ratio;
	}

	/// <summary>
	/// Mean of GetWorldProgress over all mission sets. With no sets, 0 is divided by 0, which gives
	/// NaN.
	/// </summary>
	public float GetGameCompletion(){
		float percent = 0;
		float worlds = 0;

		foreach(var world in UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets) {
			percent += world.GetWorldProgress();
			worlds++;
		}

		percent /= worlds;

		return percent;
	}

}
