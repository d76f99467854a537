using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galnovia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Gun.Tests
{
    public class ContentAndRankTests : GameTest
    {
        public override void Dispose()
        {
            AssetBundles.AssetBundleManager.AssetSource = null;
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) UnityEngine.Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }

        static T Make<T>(string name, Action<T> fields = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            fields?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        static ChallengeMission Mission(string scene)
        {
            var mission = ScriptableObject.CreateInstance<ChallengeMission>();
            mission.name = scene;
            mission.missionScene = ScriptableObject.CreateInstance<MissionScene>();
            mission.missionScene.missionName = mission.missionScene.sceneName = scene;
            return mission;
        }

        // Job 2: the world's download button with no bundle server: all counts as cached, the caller's callback runs and
        // the button is ready for the next download, not left waiting to cancel one that ended.
        [Fact]
        public void DownloadButton_CachedWorld_FinishesAndCanDownloadAgain()
        {
            var manager = Make<BundleDownloadManager>("BundleDownloadManager");
            var set = ScriptableObject.CreateInstance<ChallengeMissionSet>();
            set.sniperPVP.Add(Mission("City_PvP1"));
            set.sniperPVP.Add(Mission("City_PvP2"));
            var button = Make<BundleDownloader>("DownloadButton", b => b.buttonLabel = new GameObject("Label").AddComponent<UILabel>());
            int finished = 0;
            button.SetBundleDownloader(set, () => finished++);

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal(1, finished);
            Assert.False(manager.PreloadingWorld);

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal(2, finished);
        }

        // The first start removes the old bundles' cache folders once, and leaves the others.
        [Fact]
        public void FirstStart_RemovesOldBundleFoldersOnce()
        {
            string shared = Path.Combine(DataFolder, "UnityCache", "Shared");
            foreach (string bundle in new[] { "harborMission328475", "metroMission56789", "cityMission1" })
            {
                Directory.CreateDirectory(Path.Combine(shared, bundle + "-folder"));
                File.WriteAllText(Path.Combine(shared, bundle + "-folder", bundle + ".bundle"), "x");
            }

            Make<BundleDownloadManager>("BundleDownloadManager");
            Assert.Equal(new[] { "cityMission1-folder" }, Array.ConvertAll(Directory.GetDirectories(shared), Path.GetFileName));

            Directory.CreateDirectory(Path.Combine(shared, "desertMission97089-folder"));
            File.WriteAllText(Path.Combine(shared, "desertMission97089-folder", "desertMission97089"), "x");
            Make<BundleDownloadManager>("BundleDownloadManager");
            Assert.Equal(2, Directory.GetDirectories(shared).Length);
        }

        // The old bundles' removal leaves the saved data beside an old bundle's file at the data folder's top.
        [Fact]
        public void FirstStart_OldBundleFileAtTheDataRoot_KeepsTheSavedData()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "harborMission328475.manifest"), "x");
            PlayerPrefs.SetInt("coins", 7);
            PlayerPrefs.Save();

            Make<BundleDownloadManager>("BundleDownloadManager");
            PlayerPrefs.Reload();
            Assert.Equal(7, PlayerPrefs.GetInt("coins"));
        }

        // A PvP preload asked for while a weapons preload runs goes on once that one ends.
        [Fact]
        public void PvpPreload_DuringAWeaponsPreload_FinishesWhenItEnds()
        {
            var manager = Make<BundleDownloadManager>("BundleDownloadManager");
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.allWorldsMissions = ScriptableObject.CreateInstance<AllChallengeMissions>();
            manager.PreloadingWeapons = true;   // a weapons preload is downloading
            int finished = 0;
            manager.PreloadPvp(() => finished++);
            EngineLoop.Tick();

            manager.PreloadingWeapons = false;  // and ends
            EngineLoop.Tick(2);
            Assert.Equal((1, false), (finished, manager.PreloadingPvp));
        }

        // Job 28: a won mission's XP crosses a rank threshold: the success popup's rank check animates the bar, then the
        // rewards popup (from the popup bundle) pays the new rank's reward and the XP is added.
        /// The mission scene at its win: the lasting managers, the mission played, the success popup from the popup bundle.
        MissionSuccessPopup WinMission(int missionXp, int playerXp, bool finishedBefore)
        {
            // A fresh start makes the ad bridge anew (its instance is static).
            typeof(Adunion4Unity).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // The lasting managers of the first scene, without its loading bar (the mission scene stays).
            Scenes.Build("MiniSplashScene");
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<MiniSplashSceneController>().gameObject);
            new GameObject("GearLoader").AddComponent<GearLoader>();
            EngineLoop.Tick();
            var bundle = new GameObject("popup-bundle");
            bundle.SetActive(false);
            AssetBundles.AssetBundleManager.AssetSource = name =>
            {
                GameObject prefab = name == "RewardsController-Prefab" ? RewardsPrefab() : name == "MissionSuccessPopup-Prefab" ? MissionEndTests.SuccessPrefab(bundle) : null;
                prefab?.transform.SetParent(bundle.transform, false);
                prefab?.SetActive(true);
                return prefab;
            };
            ChallengeMission mission = PersistentAssets.instance.allWorldsMissions.missionSets[0].missions[1];
            mission.XPReward = missionXp;
            if (finishedBefore) mission.Finished = true;
            ChallengeBalance.instance.currentMission = mission;
            UserPreferences.XpCount = playerXp;
            MissionSuccessPopup popup = null;
            PopupLoader.Instance.GetPopup<MissionSuccessPopup>(p => popup = p);
            EngineLoop.Tick(2);
            return popup;
        }

        // Job 28: a won mission's XP crosses a rank threshold: the success popup's rank check animates the bar, then the
        // rewards popup (from the popup bundle) pays the new rank's reward and the XP is added.
        [Fact]
        public void MissionXp_CrossingAThreshold_RanksUpAndPaysTheReward()
        {
            MissionSuccessPopup popup = WinMission(30, 90, false);
            float eagles = UserPreferences.HardCurrency;
            int grenades = UserPreferences.Grenades;

            // The player taps "next" while the stars still animate: the rank check runs at once.
            popup.transform.Find("nextButton").gameObject.SendMessage("OnClick");
            Assert.Equal(90, UserPreferences.XpCount);
            EngineLoop.RunFor(3f);

            Assert.Equal(120, UserPreferences.XpCount);
            Assert.Equal(1, UserPreferences.UserRank);
            Assert.Equal(eagles + 2, UserPreferences.HardCurrency);
            Assert.Equal(grenades + 1, UserPreferences.Grenades);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // A story mission won again gives no XP (no grinding), so nothing ranks up.
        [Fact]
        public void MissionXp_ReplayedMission_GivesNoXp()
        {
            MissionSuccessPopup popup = WinMission(30, 90, true);
            float eagles = UserPreferences.HardCurrency;

            popup.transform.Find("nextButton").gameObject.SendMessage("OnClick");
            EngineLoop.RunFor(3f);

            Assert.Equal((90, 0, eagles), (UserPreferences.XpCount, UserPreferences.UserRank, UserPreferences.HardCurrency));
            Assert.Null(UnityEngine.Object.FindObjectOfType<RewardsController>());
        }

        internal static GameObject RewardsPrefab()
        {
            var prefab = new GameObject("RewardsController-Prefab");
            prefab.SetActive(false);
            prefab.AddComponent<Animator>();
            prefab.AddComponent<AudioSource>();
            var rewards = prefab.AddComponent<RewardsController>();
            rewards.RewardsButton = Child<UIButtonDelegate>(prefab, "open");
            rewards.CollectButton = Child<UIButtonDelegate>(prefab, "collect");
            rewards.RankIcon = Child<UITexture>(prefab, "rank");
            rewards.RankUpMessage = Child<UILabelExt>(prefab, "message");
            rewards.RankUpDescription = Child<UILabelExt>(prefab, "description");
            return prefab;
        }
    }

    /// Job 24: the whole start, as StartTests launches it, after a restart from an earlier session's saved tutorial.
    public class TutorialResumeTests : GameTest
    {
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        public TutorialResumeTests() { SceneManager.SceneBuilder = Scenes.Build; }

        public override void Dispose()
        {
            SceneManager.SceneBuilder = null;
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) UnityEngine.Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }

        /// What a restarted game holds: the prefs read from disk, PersistentData's key index and caches read anew.
        static void Restart()
        {
            PlayerPrefs.Reload();
            typeof(PersistentData).Assembly.GetType("Galnovia.AllKeysData").GetField("_initialized", AnyStatic).SetValue(null, false);
            ((List<string>)typeof(PersistentData).GetField("_keysNeverSaved", AnyStatic).GetValue(null)).Clear();
            typeof(PersistentData).GetField("_cachedData", AnyStatic).SetValue(null, null);
        }

        [Fact]
        public void Restart_ResumesAtTheFirstUnfinishedState()
        {
            // Saved by the earlier session as each state finished; one later state finished out of turn.
            foreach (string id in new[] { "FirstMission", "DailyBonus" })
                PersistentData.SetBool("TutorialState.Complete." + id, true);
            PersistentData.Save();
            Restart();

            Launch();
            AwaitSplashSignIn();

            Assert.True(EngineLoop.TickUntil(() => SceneManager.GetActiveScene().name == "City_Mission2", 1500));
            EngineLoop.RunFor(1f);
            Assert.False(TutorialManager.TutorialPassed());
            Assert.True(PersistentData.GetBool("TutorialState.Complete.FirstMission", false));
            Assert.Equal("City_Mission2", ChallengeBalance.instance.currentMission.name);
            Assert.Equal(new[] { "firebase: Failed to sign in anonymously", "defaultTag: ----------- logged in to Firebase False " }, Errors.Select(e => e.Split('\n')[0]));
        }
    }
}
