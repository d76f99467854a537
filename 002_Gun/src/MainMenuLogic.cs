/*
 * Main menu controller. On load, it records a one-time genuineness analytics event, frees memory,
 * silences the PvP mixer, unloads weapon bundles and preloads the ones the menu needs. It also
 * keeps a list of opened panels used as a back stack. It exposes public developer actions that
 * wipe or edit saved progress, currency, energy, timers and skill level, and some of these quit
 * the app afterwards.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using Galnovia;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Signing;
using Firebase.Analytics;
using Gun.Map;
using Facebook.Unity;
using UnityHelpers;

public class MainMenuLogic : MonoBehaviour
{
    /// <summary>
    /// Used as a stack of opened panels; the last entry is the current one.
    /// </summary>
    private List<GameObject> panels = new List<GameObject>();

    private const string GENUINE_KEY = "MainMenuLogic.GENUINE_KEY";
    private const string GENUINE_CHECK_KEY = "MainMenuLogic.GENUINE_CHECK_KEY";

    /// <summary>
    /// Static so the rewarded ad is preloaded once per app run, not on every menu load.
    /// </summary>
    private static bool _rewardedPreloaded;

    public UILabel skillLevelLabel;

    public void Awake()
    {
        // Lets the device's own sleep setting apply while in the menu.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        if (IntegrityChecker.IntegrityCheckAvailable())
        {
            // GENUINE_KEY makes the "not" event fire at most once until the obscured prefs are
            // cleared.
            if (!IntegrityChecker.Valid() && !ObscuredPrefs.GetBool(GENUINE_KEY))
            {
                ObscuredPrefs.SetBool(GENUINE_KEY, true);
                Evt<string>.Dispatch("GameAnalytics.Genuine", "not");
            }
        }
        else
        {
            // The key includes the bundle version code, so the "can't tell" event is sent once per
            // version.
            if (!ObscuredPrefs.GetBool(GENUINE_CHECK_KEY + CurrentBundleVersion.bundleVersionCode))
            {
                ObscuredPrefs.SetBool(GENUINE_CHECK_KEY + CurrentBundleVersion.bundleVersionCode, true);
                Evt<string>.Dispatch("GameAnalytics.Genuine", "can't tell for version: " + CurrentBundleVersion.bundleVersionCode);
            }
        }
    }

    void Start()
    {
        // Frees assets and managed memory left from the previous scene before new bundles are
        // preloaded.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        
        // Fades the PvP mixer to its Silent snapshot over half a second when a mixer is assigned.
        if (PersistentAssets.instance.pvpAudioMixer)
        {
            var snap = PersistentAssets.instance.pvpAudioMixer.FindSnapshot("Silent");
            snap.TransitionTo(0.5f);
        }

        var names = AssetBundleManager.GetLoadedAssetBundleNames();

        // Unloads every loaded weapon bundle, except that ak-47 is kept while the tutorial has not
        // been passed.
        foreach (var n in names.Where(x => x.Contains("weapon_")))
        {
            if (!n.Contains("ak-47") || TutorialManager.TutorialPassed())
            {
                AssetBundleManager.UnloadAssetBundle(n);
            }
        }

        PopupLoader.Instance.UnloadPopup<MissionSuccessPopup>();
        PopupLoader.Instance.UnloadPopup<RewardsController>();

        if (TutorialManager.TutorialPassed() && !_rewardedPreloaded)
        {
            Adverts.instance.PreloadRewarded();
            _rewardedPreloaded = true;
        }

        // ak-47 and m60 are always preloaded, plus the bundles of the equipped primary and
        // secondary weapons.
        AssetBundleManager.PreLoadAssetBundle("weapon_ak-47");
        AssetBundleManager.PreLoadAssetBundle("weapon_m60");
        AssetBundleManager.PreLoadAssetBundle(EquipmentManager.Instance.GetPrimaryWeapon().WeaponBundleName);
        AssetBundleManager.PreLoadAssetBundle(EquipmentManager.Instance.GetSecondaryWeapon().WeaponBundleName);
    }

    /// <summary>
    /// Pushes a panel onto the stack; null or destroyed objects are ignored.
    /// </summary>
    public void SetCurrentPanel(GameObject panel)
    {
        if (panel)
        {
            panels.Add(panel);
        }
    }

   
    /// <summary>
    /// Hides the top panel but leaves it on the stack.
    /// </summary>
    public GameObject DeactivateCurrentPanel()
    {
        var currentPanel = panels.Count > 0 ? panels[panels.Count - 1] : null;
        if (currentPanel)
        {
            currentPanel.SetActive(false);
        }
        return null;
    }

    /// <summary>
    /// Back step: the stack [A, B] hides B, removes both entries and returns A, which is not
    /// reactivated here. With fewer than two entries nothing changes and null is returned.
    /// </summary>
    public GameObject PopPreviousPanel()
    {
        var currentPanel = panels.Count > 0 ? panels[panels.Count - 1] : null;
        var previousPanel = panels.Count > 1 ? panels[panels.Count - 2] : null;

        if (previousPanel)
        {
            if (currentPanel)
            {
                currentPanel.SetActive(false);
            }

            panels.RemoveAt(panels.Count - 1);
            panels.RemoveAt(panels.Count - 1);

            return previousPanel;
        }

        return null;
    }

    /// <summary>
    /// Pops and hides the top panel without revealing the one below.
    /// </summary>
    public GameObject ForgetCurrentPanel()
    {
        var currentPanel = panels.Count > 0 ? panels[panels.Count - 1] : null;
        if (currentPanel)
        {
            panels.RemoveAt(panels.Count - 1);
            currentPanel.SetActive(false);
        }

        return null;
    }

    /// <summary>
    /// Deletes all PlayerPrefs, zeroes both currencies, and quits after 0.3 s.
    /// </summary>
    public void ResetAll()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        UserPreferences.SoftCurrency = 0;
        UserPreferences.HardCurrency = 0;

        var delay = 0.3f;
        Delayed.Call(delay, () =>
        {
            Application.Quit();
        });
    }

    /// <summary>
    /// Same wipe as ResetAll, but the app keeps running.
    /// </summary>
    public void ResetAllWithoutExit()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        UserPreferences.SoftCurrency = 0;
        UserPreferences.HardCurrency = 0;
    }

    /// <summary>
    /// Uses one energy only when some is left, so this call never takes energy below zero.
    /// </summary>
    public void ConsumeEnergy()
    {
        if (DailyChallengeController.GetCurrentEnergy() > 0)
        {
            DailyChallengeController.UseEnergy(1);
        }
    }

    public void AddEnergy()
    {
        if (!DailyChallengeController.HasMaxEnergy())
        {
            DailyChallengeController.AddFreeEnergy();
        }
    }

    public void ConsumeBoosts()
    {
        // Zeroes the saved counts of the three boosts.
        PersistentData.SetInt("mega_clip", 0);
        PersistentData.SetInt("die_hard", 0);
        PersistentData.SetInt("slowMotion", 0);
    }
	
	public void ResetStarBonus()
	{
		StarBonusTimeManager.ResetTimer();
	}

    public void ResetFreeBonus()
    {
        DailyRewardController.ResetTimer();
    }

    public void ResetMoney()
    {
        UserPreferences.SoftCurrency = 0;
        UserPreferences.HardCurrency = 0;
    }

    public void AddSoftCurrency()
    {
        UserPreferences.SoftCurrency += 25000;
    }

    public void AddHardCurrency()
    {
        UserPreferences.HardCurrency += 100;
    }

    public void ClearCache()
    {
        Caching.CleanCache();
    }

    public void FpsCounterToggle()
    {
        DeveloperOptions.ShowFpsCounter = !DeveloperOptions.ShowFpsCounter;
    }

    public void DisplayDDNAInfo()
    {
        DDebug.Log("\nDDNA Config params:\n\n");
        // The leading newline makes the first logged chunk start on its own line.
        string ddnaConfigParams = "\n" + GameAnalytics.GetDDNAConfigParamsList();
        int charsPerLog = 1000;
        int startPos = 0;
        int toPos = 0;

        // Logs in chunks of at most 1000 characters, each ending at the last newline in range. For
        // example, with a length of 2500 and a newline at 950, the first chunk is 950 characters,
        // and the final chunk takes whatever remains.
        while (startPos < ddnaConfigParams.Length)
        {
            if (startPos + charsPerLog >= ddnaConfigParams.Length)
            {
                toPos = ddnaConfigParams.Length - startPos;
            }
            else
            {
                // Searches from the string start; a chunk with no newline after startPos is cut at
                // the limit instead.
                int backSlashNPos = ddnaConfigParams.Substring(0, startPos + charsPerLog).LastIndexOf("\n");
                toPos = backSlashNPos - startPos;
                if (toPos <= 0)
                {
                    toPos = charsPerLog;
                }
            }

            DDebug.Log(ddnaConfigParams.Substring(startPos, toPos));
            startPos += toPos;
        }

        // Tokens are broken every 40 characters so they wrap inside the popup text.
        string iosNotificationToken = BreakLongString(DeltaDNA.DDNA.Instance.PushNotificationToken);
        string androidRegistrationID = BreakLongString(DeltaDNA.DDNA.Instance.AndroidRegistrationID);

        PopupLoader.PopupDelegate<MenuTutorialPopup> tutorialPopup = delegate(MenuTutorialPopup majorPopup)
        {
            majorPopup.Show("DDNA INFO",
                "user id:\n" + DeltaDNA.DDNA.Instance.UserID.ToUpper() +
                "\nsession id:\n" + DeltaDNA.DDNA.Instance.SessionID.ToUpper() +
                "\npush token:\n" + (!string.IsNullOrEmpty(iosNotificationToken) ? iosNotificationToken.ToUpper() : "-") +
                "\nandroid id:\n" + (!string.IsNullOrEmpty(androidRegistrationID) ? androidRegistrationID.ToUpper() : "-"),
                "OKEJOZA");
            // Toggles the developer options menu once the popup has been filled.
            MenuDeveloperOptions.Instance.Toggle();
        };

        PopupLoader.Instance.GetPopup(tutorialPopup);
    }

    /// <summary>
    /// Counts the input's characters and inserts a newline at the index equal to the count whenever
    /// it is a multiple of 40, so a 40-character string gains a trailing newline. The loop walks
    /// the original string even though str is reassigned. Null and empty input come back unchanged.
    /// </summary>
    string BreakLongString(string str) 
    { 
        if(string.IsNullOrEmpty(str)) 
        { 
            return str; 
        } 

        int lineLength = 0; 
        foreach(char c in str) 
        { 
            lineLength++; 
            if(lineLength%40 == 0) 
            { 
                str = str.Insert(lineLength,"\n"); 
            } 
        } 

        return str; 
    }
	
    public void UnlockPrimaryMissions()
    {
        // Finds the mission set whose view name matches the current mission's; the first match
        // wins.
        var missions = PersistentAssets.instance.allWorldsMissions.missionSets;
        ChallengeMissionSet mission = null;
        for (int i = 0; i < missions.Count; i++)
        {
            if (missions[i].missionViewName == MissionView.CurrentMission.missionSet.missionViewName)
            {
                mission = missions[i];
                break;
            }
        }

        // Sets the primary progress counter to the number of primary missions, saves the obscured
        // prefs and quits.
        mission.CurrentPrimary = mission.missions.Count;
        ObscuredPrefs.Save();
        Application.Quit();
    }

    public void IncreaseSkillLevel()
    {
        // Moves in steps of 0.2 with no bound here; the label shows the raw float value.
        Autobalance.PlayerSkill += 0.2f;
        skillLevelLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
    }

    public void DecreaseSkillLevel()
    {
        Autobalance.PlayerSkill -= 0.2f;
        skillLevelLabel.text = "SKILL LEVEL: " + Autobalance.PlayerSkill;
    }

    public void UnlockChallenge()
    {
        WeaponTrialMissionTimer.ResetTimer();
    }

    public void ResetDailyTasks()
    {
        DailyTaskManager.HardReset();
    }

	public void UnlockSpecopsMissions()
	{
		var missions = PersistentAssets.instance.allWorldsMissions.missionSets;
		ChallengeMissionSet mission = null;

		for (int i = 0; i < missions.Count; i++)
		{			
			if(missions[i].missionViewName == MissionView.CurrentMission.missionSet.missionViewName)
			{
				mission = missions[i];
				break;
			}
		}
		
		// Same as UnlockPrimaryMissions, but for the spec ops counter.
		mission.CurrentSpecops = mission.specOps.Count;
		ObscuredPrefs.Save();
		Application.Quit();
	}
	
	public void UnlockNextWorld()
	{
		// If the tutorial is not yet passed, it is forced through first and both currencies are
		// set to fixed large amounts.
		if (!TutorialManager.TutorialPassed())
		{
			TutorialManager.instance.ForcePassTutorial();
			UserPreferences.SoftCurrency = 4500000;
			UserPreferences.HardCurrency = 1000000;
		}
		
		var missions = PersistentAssets.instance.allWorldsMissions.missionSets;
		ChallengeMissionSet mission = null;

		for (int i = 0; i < missions.Count; i++)
		{			
			if(missions[i].missionViewName == MissionView.CurrentMission.missionSet.missionViewName)
			{
				mission = missions[i];
				break;
			}
		}

		// Unlike the other unlock methods, a missing match returns before any progress or weapon
		// keys are written.
		if (mission == null)
		{
			return;						
		}
		
		mission.CurrentPrimary = mission.missions.Count;
		mission.CurrentSpecops = mission.specOps.Count;
		
		// Sets the flag key of ak-47, mk11 and f2000 to 1 and each of their five stat keys to 7,
		// then saves once.
		PersistentData.SetInt("ak-47", 1);
		PersistentData.SetInt("ak-47_accuracy", 7);
		PersistentData.SetInt("ak-47_damage", 7);
		PersistentData.SetInt("ak-47_clipCapacity", 7);
		PersistentData.SetInt("ak-47_fireRate", 7);
		PersistentData.SetInt("ak-47_cooldown", 7);
		
		PersistentData.SetInt("mk11", 1); 		
		PersistentData.SetInt("mk11_accuracy", 7);
		PersistentData.SetInt("mk11_damage", 7);
		PersistentData.SetInt("mk11_clipCapacity", 7);
		PersistentData.SetInt("mk11_fireRate", 7);
		PersistentData.SetInt("mk11_cooldown", 7);
		
		PersistentData.SetInt("f2000", 1);
		PersistentData.SetInt("f2000_accuracy", 7);
		PersistentData.SetInt("f2000_damage", 7);
		PersistentData.SetInt("f2000_clipCapacity", 7);
		PersistentData.SetInt("f2000_fireRate", 7);
		PersistentData.SetInt("f2000_cooldown", 7);
		
		PersistentData.Save();
	}
	
	public void UnlockAll()
	{	
		if (!TutorialManager.TutorialPassed())
		{
			TutorialManager.instance.ForcePassTutorial();
			UserPreferences.SoftCurrency = 4500000;
			UserPreferences.HardCurrency = 1000000;
		}

		var missions = PersistentAssets.instance.allWorldsMissions.missionSets;

		// Applies to every mission set: the world is uncovered, the primary, spec ops and sniper
		// counters are set to their list sizes, and the boss is marked completed.
		foreach (var mission in missions)
		{
            mission.IsWorldUncovered = true;
			mission.CurrentPrimary = mission.missions.Count;
			mission.CurrentSpecops = mission.specOps.Count;
            mission.CurrentSniper = mission.sniper.Count;
            mission.BossCompleted = true;
		}
		
		PersistentData.SetInt("ak-47", 1);
		PersistentData.SetInt("ak-47_accuracy", 7);
		PersistentData.SetInt("ak-47_damage", 7);
		PersistentData.SetInt("ak-47_clipCapacity", 7);
		PersistentData.SetInt("ak-47_fireRate", 7);
		PersistentData.SetInt("ak-47_cooldown", 7);
		
		PersistentData.SetInt("mk11", 1); 		
		PersistentData.SetInt("mk11_accuracy", 7);
		PersistentData.SetInt("mk11_damage", 7);
		PersistentData.SetInt("mk11_clipCapacity", 7);
		PersistentData.SetInt("mk11_fireRate", 7);
		PersistentData.SetInt("mk11_cooldown", 7);
		
		PersistentData.SetInt("f2000", 1);
		PersistentData.SetInt("f2000_accuracy", 7);
		PersistentData.SetInt("f2000_damage", 7);
		PersistentData.SetInt("f2000_clipCapacity", 7);
		PersistentData.SetInt("f2000_fireRate", 7);
		PersistentData.SetInt("f2000_cooldown", 7);
		
		// Saves and then quits; UnlockNextWorld saves the same keys but leaves the app running.
		PersistentData.Save();
        Application.Quit();
    }
}
