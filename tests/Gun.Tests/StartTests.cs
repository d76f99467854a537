using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Galnovia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Gun.Tests
{
    /// Job 1, the start: the scenes' objects come from the Player's Scenes.cs, as when the game runs.
    public class StartTests : GameTest
    {
        public StartTests()
        {
            SceneManager.SceneBuilder = Scenes.Build;
        }

        public override void Dispose()
        {
            SystemInfo.systemMemorySize = 4096;
            SystemInfo.graphicsMemorySize = 512;
            SceneManager.SceneBuilder = null;
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            // The managers unregister their static event listeners when destroyed, as on quitting; a reset alone would
            // leave them listening in the next test.
            var all = (List<GameObject>)typeof(EngineLoop).GetField("GameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (GameObject go in all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            EngineLoop.Tick();
            base.Dispose();
        }

        static string Scene { get { return SceneManager.GetActiveScene().name; } }

        List<string> Loading()
        {
            var stages = new List<string>();
            Evt<string>.Register("GameAnalytics.ApplicationLoading", stages.Add);
            return stages;
        }

        [Fact]
        public void FirstRun_GoesThroughBothSplashesToTheTutorialsFirstMission()
        {
            List<string> stages = Loading();
            Launch();
            AwaitSplashSignIn();

            Assert.True(EngineLoop.TickUntil(() => Scene == "City_Mission1", 1500));
            EngineLoop.RunFor(1f);

            Assert.Equal(new[] { "startLevelLoadingFirstHalf", "leavingMiniSplashScene", "startLevelLoadingSecondHalf", "MainMenuActivated", "leavingSplashScene" }, stages);
            Assert.NotNull(Gun.PvP.PhotonMultiplayerManager.Instance);
            Assert.False(TutorialManager.TutorialPassed());
            // The first state hands the player the starter weapons, equipped.
            Assert.Equal("ak-47", PersistentDataAccessors.GetEquippedItemInSlot("weapon"));
            Assert.Equal("m1911", PersistentDataAccessors.GetEquippedItemInSlot("pistol"));
            Assert.Same(ChallengeBalance.instance.currentMission, Gun.Map.MissionView.LastMissionPlayed);
            Assert.NotEmpty(DailyTaskManager.Instance.CurrentTasks); // the day's tasks, drawn at the splash and kept since
            // The splash measured the device (4 GB) and kept high quality; the prefs are brought up to this version.
            Assert.Equal(QualityController.QualityLevel.HIGH, QualityController.GetQuality());
            Assert.Equal(CurrentBundleVersion.bundleVersionCode, PersistentData.GetInt("PrefsUpdater.UPDATED_FOR_VERSION", 0));
            Assert.Equal(CurrentBundleVersion.bundleVersionCode, ObscuredPrefs.GetInt(Initialization.BUNDLE_VERSION_CODE_KEY, 0));
            // Nobody signed in: the platform refuses, Firebase's anonymous sign-in fails (no server) and moves the start on;
            // its logs are the only errors.
            Assert.Equal(new[] { "firebase: Failed to sign in anonymously", "defaultTag: ----------- logged in to Firebase False " }, Errors.Select(e => e.Split('\n')[0]));
        }

        [Fact]
        public void LaterRun_LoadsTheMainMenuWithItsWeaponBundles()
        {
            PersistentData.SetBool("TutorialManager.TutorialPassed", true, true);
            PersistentDataAccessors.EquipItemToSlot("pistol", "m60");
            List<string> stages = Loading();
            Launch();
            AwaitSplashSignIn();

            Assert.True(EngineLoop.TickUntil(() => Scene == "MainMenu", 1500));
            EngineLoop.Tick(5);

            Assert.Equal(new[] { "startLevelLoadingFirstHalf", "leavingMiniSplashScene", "startLevelLoadingSecondHalf", "leavingSplashScene" }, stages);
            Assert.NotNull(Object.FindObjectOfType<UIMap>());
            Assert.NotNull(Gun.FirebaseManagment.FirebaseManager.Instance); // kept from the first scene
            Assert.Equal(new[] { "firebase: Failed to sign in anonymously", "defaultTag: ----------- logged in to Firebase False " }, Errors.Select(e => e.Split('\n')[0]));
        }

        // The first scene's lasting objects serve what follows it: a menu screen shown is logged to the analytics
        // tracker, and a Firebase sign-in sets up the database on the coroutine runner.
        [Fact]
        public void AfterTheFirstScene_AMenuScreenAndAFirebaseSignInGoThrough()
        {
            Launch();
            var map = new GameObject("UIMap"); // the menu's map with one screen
            var node = new GameObject("worldView").AddComponent<UINode>();
            node.transform.SetParent(map.transform, false);
            node.view = new GameObject("worldViewView");
            node.view.transform.SetParent(node.transform, false);
            node.view.SetActive(false);
            map.AddComponent<UIMap>();
            EngineLoop.Tick();

            UIMap.Show("worldView");
            EngineLoop.Tick();
            Assert.Equal("worldView", UIMap.instance.CurrentView);
            Assert.True(node.view.activeSelf);
            Assert.Equal("worldView", GoogleAnalyticsV4.RecordedHits.Last(h => h.Key == "screen").Value);

            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("start-uid");
            Assert.True(OnlineTest.Await(() => Gun.FirebaseManagment.FirebaseManager.Instance.IsSignedIn));
            Assert.Equal("start-uid", Gun.FirebaseManagment.FirebaseManager.Instance.UserId);
            Assert.Empty(Errors);
        }

        /// Only the splash scene, up to its Start: the quality it picks from the reported memory.
        QualityController.QualityLevel SplashQuality(int systemMemory, bool withPopup = true)
        {
            SystemInfo.systemMemorySize = systemMemory;
            SystemInfo.graphicsMemorySize = 128;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> noPopup = (s, m) => Scenes.Set(Object.FindObjectOfType<SplashScreenController>(), "_lowRamPopup", null);
            if (!withPopup) SceneManager.sceneLoaded += noPopup;
            SceneManager.LoadScene("SplashScene");
            EngineLoop.Tick();
            SceneManager.sceneLoaded -= noPopup;
            return QualityController.GetQuality();
        }

        [Fact]
        public void LowMemory_ShowsThePopupBeforeChoosingAQuality()
        {
            QualityController.SetQuality(QualityController.QualityLevel.HIGH, false);
            SplashQuality(512);
            LowRamPopup popup = Object.FindObjectOfType<LowRamPopup>();
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(0, UserPreferences.QualitySetting);

        }

        [Fact]
        public void LowMemory_WithoutThePopupSetsLowQualityAtOnce()
        {
            Assert.Equal(QualityController.QualityLevel.LOW, SplashQuality(512, false));
            Assert.Equal((int)QualityController.QualityLevel.LOW, UserPreferences.QualitySetting);
        }

        [Fact]
        public void UpTo1GB_SetsNormalQualityOnce()
        {
            Assert.Equal(QualityController.QualityLevel.NORMAL, SplashQuality(896));
            Assert.Equal((int)QualityController.QualityLevel.NORMAL, UserPreferences.QualitySetting);
        }

        [Fact]
        public void MoreMemory_OrAQualityAlreadyChosen_RestoresTheSavedOne()
        {
            UserPreferences.QualitySetting = (int)QualityController.QualityLevel.NORMAL;
            Assert.Equal(QualityController.QualityLevel.NORMAL, SplashQuality(512));
            Assert.Null(Object.FindObjectsOfType<LowRamPopup>().FirstOrDefault(p => p.gameObject.activeSelf));
        }

        [Fact]
        public void Initialization_MarksAnUpdateOnlyWhenAnEarlierVersionWasStored()
        {
            UserPreferences.firstRunAfterAppUpdate = false;
            new GameObject("first").AddComponent<Initialization>();
            EngineLoop.Tick();
            Assert.False(UserPreferences.firstRunAfterAppUpdate);
            Assert.Equal(CurrentBundleVersion.bundleVersionCode, ObscuredPrefs.GetInt(Initialization.BUNDLE_VERSION_CODE_KEY, 0));

            ObscuredPrefs.SetInt(Initialization.BUNDLE_VERSION_CODE_KEY, CurrentBundleVersion.bundleVersionCode - 1);
            UserPreferences.SoftCurrency = 50;
            new GameObject("updated").AddComponent<Initialization>();
            EngineLoop.Tick();
            Assert.True(UserPreferences.firstRunAfterAppUpdate);
            Assert.Equal(CurrentBundleVersion.bundleVersionCode, ObscuredPrefs.GetInt(Initialization.BUNDLE_VERSION_CODE_KEY, 0));
            // Version codes above 170 keep the player's prefs.
            Assert.Equal(50f, UserPreferences.SoftCurrency);
            UserPreferences.firstRunAfterAppUpdate = false;
        }
    }
}
