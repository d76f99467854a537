/*
 * Drives the game's data layer and reward flows through the engine loop: PersistentData saving
 * across simulated restarts, whole-data images, the ad and payment bridge callbacks, analytics
 * forwarding, daily tasks and login rewards. Each test begins from a simulated restart with the ad
 * bridge's static instance cleared and every analytics recorder emptied, so nothing from an
 * earlier test shows up in its assertions. Restart reloads the prefs and resets PersistentData's
 * private key index and cache by reflection, so a value survives it only if it reached the saved
 * prefs. Teardown destroys the daily-task and analytics objects and ticks once before the base
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DeltaDNA;
using Galnovia;
using Gun.Features.DailyRewards;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Saving and loading (job 29), analytics (30), the ad and pay bridge (31), daily tasks (18), login rewards (19).
    public class DataAndRewardsTests : GameTest
    {
        /// <summary>
        /// Covers public and non-public static fields, so SetStatic and Restart can reach private
        /// statics by name.
        /// </summary>
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public DataAndRewardsTests()
        {
            // Drops PersistentData's in-memory index and cache, so values cached by an earlier
            // test are not seen here.
            Restart();
            // With mInstance null, the next Adunion4Unity.Instance builds the bridge anew, which
            // is what lets the bridge tests find its setHandleName calls in this test's log.
            SetStatic(typeof(Adunion4Unity), "mInstance", null);
            // Emptied so the Contains and Last assertions only see events recorded by this test.
            DDNA.RecordedEvents.Clear();
            AppsFlyer.RecordedEvents.Clear();
            Fabric.Answers.Answers.RecordedEvents.Clear();
        }

        /// <summary>
        /// The single Tick lets the destroys queued above be carried out before the base teardown
        /// runs.
        /// </summary>
        public override void Dispose()
        {
            // What the scene's end would do: the game's objects take their handlers off the events.
            foreach (var manager in UnityEngine.Object.FindObjectsOfType<DailyTaskManager>()) UnityEngine.Object.Destroy(manager.gameObject);
            foreach (var tracker in UnityEngine.Object.FindObjectsOfType<GameAnalytics>()) UnityEngine.Object.Destroy(tracker.gameObject);
            EngineLoop.Tick();
            base.Dispose();
        }

        /// <summary>
        /// FieldInfo.SetValue takes a null target for a static field.
        /// </summary>
        static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, AnyStatic).SetValue(null, value);
        }

        /// What a restarted game holds: the prefs read from disk, PersistentData's key index and caches read anew.
        static void Restart()
        {
            // Re-reads the prefs, so anything not saved is gone, as the country in
            // OnlyWhatWasSavedSurvivesARestart shows.
            PlayerPrefs.Reload();
            // AllKeysData is reached by name through PersistentData's assembly; resetting
            // _initialized makes its key index start again from the prefs on next use.
            SetStatic(typeof(PersistentData).Assembly.GetType("Galnovia.AllKeysData"), "_initialized", false);
            ((List<string>)typeof(PersistentData).GetField("_keysNeverSaved", AnyStatic).GetValue(null)).Clear();
            // Clearing the cache makes later reads go to the prefs rather than to values held in
            // memory.
            SetStatic(typeof(PersistentData), "_cachedData", null);
        }

        // Job 29: saving and loading the player's data.
        [Fact]
        public void PlayerDataWrittenThroughComesBackAfterARestart()
        {
            UserPreferences.SoftCurrency = 1500;
            UserPreferences.HardCurrency = 30;
            UserPreferences.XpCount = 250;
            UserPreferences.QualitySetting = 2;
            UserPreferences.UserCountry = "DE";
            // One explicit Save, so every value set above is on disk before the restart.
            PlayerPrefs.Save();

            Restart();

            Assert.Equal((1500f, 30f, 250, 2, "DE"), (UserPreferences.SoftCurrency, UserPreferences.HardCurrency,
                UserPreferences.XpCount, UserPreferences.QualitySetting, UserPreferences.UserCountry));
            // The index is one semicolon-joined pref; each entry is a key plus a suffix, here
            // "xpCountKey_ie" for the XP count and "countryIsoCode_s" for the country.
            string index = PlayerPrefs.GetString("PersistentDataAllKeys");
            Assert.Contains("xpCountKey_ie", index.Split(';'));
            Assert.Contains("countryIsoCode_s", index.Split(';'));
        }

        [Fact]
        public void OnlyWhatWasSavedSurvivesARestart()
        {
            UserPreferences.SoftCurrency = 700;
            UserPreferences.UserCountry = "FR";

            // No Save comes before this restart: the soft currency still reads 700 after it, so
            // its setter writes through, while the country's key is gone.
            Restart();

            Assert.Equal(700f, UserPreferences.SoftCurrency);
            Assert.False(PersistentData.HasKey("countryIsoCode"));
        }

        [Fact]
        public void AnUntrackedKeyIsAdoptedIntoTheStoreItsReaderAsksFor()
        {
            // Written straight to PlayerPrefs, so PersistentData's index does not list these keys
            // yet.
            PlayerPrefs.SetInt("oldPlain", 7);
            PlayerPrefs.SetString("oldName", "Ann");

            // A PersistentData read finds the untracked key and adopts it, indexed as
            // "oldPlain_ie".
            Assert.Equal(7, PersistentData.GetInt("oldPlain"));
            // The mode argument picks the store it is adopted into: read as notEncrypted, the key
            // is indexed as "oldName_s".
            Assert.Equal("Ann", PersistentData.GetString("oldName", "", PersistentData.StartTrackMode.notEncrypted));
            // A missing key just returns the default 3 and is not adopted, so after the restart it
            // is still untracked.
            Assert.Equal(3, PersistentData.GetInt("neverSaved", 3));
            PersistentData.Save();
            Restart();

            // Adopted entries are listed in the order they were first read.
            Assert.Equal(new[] { "oldPlain_ie", "oldName_s" }, PlayerPrefs.GetString("PersistentDataAllKeys").Split(';'));
            Assert.Equal((7, "Ann"), (PersistentData.GetInt("oldPlain"), PersistentData.GetString("oldName")));
            Assert.False(PersistentData.IsTracked("neverSaved"));
        }

        [Fact]
        public void DeleteKeyAndDeleteAllRemoveTrackedValuesOnly()
        {
            PersistentData.SetInt("a", 1);
            PersistentData.SetString("b", "two", false);
            PersistentData.SetLong("c", 3L);
            PlayerPrefs.SetInt("untracked", 4);

            // After "a" is removed the index lists the remaining two as c before b, not in the
            // order they were written.
            PersistentData.DeleteKey("a");
            Assert.False(PersistentData.HasKey("a"));
            Assert.Equal(new[] { "c_le", "b_s" }, PlayerPrefs.GetString("PersistentDataAllKeys").Split(';'));

            PersistentData.DeleteAll();
            // DeleteAll empties the index and removes b and c from the prefs, but leaves the key
            // PersistentData never tracked at 4.
            Assert.Equal(0, AllKeysCount());
            Assert.False(PlayerPrefs.HasKey("b") || PlayerPrefs.HasKey("c"));
            Assert.Equal(4, PlayerPrefs.GetInt("untracked"));
        }

        static int AllKeysCount()
        {
            // GetNumKeys is static, so Invoke takes a null target and no arguments.
            return (int)typeof(PersistentData).Assembly.GetType("Galnovia.AllKeysData").GetMethod("GetNumKeys").Invoke(null, null);
        }

        [Fact]
        public void AWholeDataImageRestoresEveryTypeAndStoreOnFreshPrefs()
        {
            // With CacheAllData on, the setters below are held in memory: the first flush returns
            // true because there is pending data, the second false because nothing is left.
            PersistentData.CacheAllData = true;
            try
            {
                PersistentData.SetFloat("coins", 12.5f);
                PersistentData.SetBool("music", true, false);
                PersistentData.SetLong("stamp", 1L << 40);
                PersistentData.SetString("a.b", "dot");
                Assert.True(PersistentData.FlushCachedData());
                Assert.False(PersistentData.FlushCachedData());
            }
            finally
            {
                // In finally, so a failed assertion cannot leave the static caching flag on for
                // later tests.
                PersistentData.CacheAllData = false;
            }
            Dictionary<string, object> image = PersistentData.GetWholeSavedData();
            // Image keys carry the same suffixes, in write order; the dot in "a.b" shows up
            // escaped as "a%_db_se", and "music", set with the extra false argument, carries "_b".
            Assert.Equal(new[] { "coins_fe", "music_b", "stamp_le", "a%_db_se" }, image.Keys);

            // DeleteAll, Save and Restart leave empty prefs on disk, so every value read back
            // below comes from the image alone.
            PersistentData.DeleteAll();
            PlayerPrefs.Save();
            Restart();
            PersistentData.SetDataImage(image);

            Assert.Equal((12.5f, true, 1L << 40, "dot"), (PersistentData.GetFloat("coins"), PersistentData.GetBool("music"),
                PersistentData.GetLong("stamp"), PersistentData.GetString("a.b")));
            // The value set with the extra false argument is stored under its plain name in
            // PlayerPrefs.
            Assert.True(PlayerPrefs.HasKey("music"));
        }

        [Fact]
        public void ABadEntryInADataImageIsSkippedAndTheRestWrittenWithoutThrowing()
        {
            // "bad_le" holds a boxed int like its neighbours but carries the "le" suffix; it alone
            // fails, while the entries before and after it are still written and one ERROR line is
            // logged.
            PersistentData.SetDataImage(new Dictionary<string, object> { { "first_ie", 5 }, { "bad_le", 5 }, { "late_ie", 6 } });

            Assert.Equal(5, PersistentData.GetInt("first"));
            Assert.False(PersistentData.HasKey("bad"));
            Assert.Equal(6, PersistentData.GetInt("late"));
            Assert.Contains(Log, l => l.StartsWith("ERROR SAVING DATA IMAGE"));
        }

        // Job 31: the ad and pay bridge of 001_part.
        [Fact]
        public void TheBridgeMakesItsCallbacksAndAWatchedVideoPaysItsReward()
        {
            // Reading Instance builds the bridge, which registers both callback objects by name
            // through CallStatic(setHandleName, ...), as the log checks show.
            Adunion4Unity bridge = Adunion4Unity.Instance;
            Assert.Contains(Log, l => l.Contains("UnityCallAsideOnline.CallStatic(setHandleName") && l.EndsWith("AdVedioCallBack)"));
            Assert.Contains(Log, l => l.Contains("PayCallAsideOnline.CallStatic(setHandleName, PayCallback)"));
            Assert.Equal("AdVedioCallBack", AdVedioCallBack.Instance.gameObject.name);
            Assert.Equal("PayCallback", AdPayCallback.Instance.gameObject.name);

            AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.freeCoins);
            // The icon name is only set after two ticks.
            EngineLoop.Tick(2);
            Assert.Equal("freeCoins_icon", bridge.curIconName);
            // A "0" result pays nothing; each "1" pays 5000, so the two below give 10000, matching
            // the alert text.
            AdVedioCallBack.Instance.handleResult("0");
            Assert.Equal(0f, UserPreferences.SoftCurrency);
            AdVedioCallBack.Instance.handleResult("1");
            AdVedioCallBack.Instance.handleResult("1");

            Assert.Equal(10000f, UserPreferences.SoftCurrency);
            Assert.Contains(Log, l => l.Contains("showAlertDialog, Get 5000 Coins!"));
        }

        [Fact]
        public void AFreeGunNeedsItsCountOfVideos()
        {
            Assert.NotNull(Adunion4Unity.Instance);
            AdVedioCallBack.Instance.ShowGetGunIcon();
            // Each watched video counts into "fnFal"; the AWP is granted only on the fourth result
            // (0 after three, 1 after four), and the icon then moves on to the PKM.
            AdVedioCallBack.Instance.handleResult("1");
            Assert.Equal(1, PersistentData.GetInt("fnFal"));
            Assert.Equal("FREEGUN_AWP_pop0", Adunion4Unity.Instance.curIconName);

            AdVedioCallBack.Instance.handleResult("1");
            AdVedioCallBack.Instance.handleResult("1");
            Assert.Equal(0, PersistentData.GetInt("awp"));
            AdVedioCallBack.Instance.handleResult("1");
            Assert.Equal(1, PersistentData.GetInt("awp"));
            Assert.Equal("FREEGUN_PKM_pop0", Adunion4Unity.Instance.curIconName);
        }

        [Fact]
        public void AMalformedVideoResultThrowsAndPaysNothing()
        {
            Assert.NotNull(Adunion4Unity.Instance);
            AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.freeEagles);
            EngineLoop.Tick(2);

            // A non-numeric result throws FormatException, while an empty one returns quietly;
            // neither pays any eagles.
            Assert.Throws<FormatException>(() => AdVedioCallBack.Instance.handleResult("ok"));
            AdVedioCallBack.Instance.handleResult("");
            Assert.Equal(0f, UserPreferences.HardCurrency);
        }

        [Fact]
        public void APaymentResultCallsBackOnceWithItsInfoAndFailuresAreIgnored()
        {
            // Pay logs a doCharge call with 6 and the product id.
            Adunion4Unity.Instance.Pay("mobi.galnovia.gunreloaded.pileofcoins");
            Assert.Contains(Log, l => l.Contains("doCharge, 6, mobi.galnovia.gunreloaded.pileofcoins"));
            var paid = new List<string>();
            AdPayCallback.Instance.SetCallback(paid.Add);

            // A result is comma-split into status, an id and info: status 0 and null are ignored,
            // the first "1" passes "receipt-6" on, a second success is not passed on, and "1"
            // alone has no second field, so indexing it throws.
            AdPayCallback.Instance.handleResult("0,6,declined");
            AdPayCallback.Instance.handleResult(null);
            AdPayCallback.Instance.handleResult("1,6,receipt-6");
            AdPayCallback.Instance.handleResult("1,6,receipt-again");
            Assert.Throws<IndexOutOfRangeException>(() => AdPayCallback.Instance.handleResult("1"));

            Assert.Equal(new[] { "receipt-6" }, paid);
        }

        // Job 30: analytics events.
        static Dictionary<string, object> Params(GameEvent e)
        {
            // AsDictionary keeps an event's parameters under "eventParams".
            return (Dictionary<string, object>)e.AsDictionary()["eventParams"];
        }

        [Fact]
        public void GameEventsReachTheAnalyticsStandIns()
        {
            new GameObject("GameAnalytics").AddComponent<GameAnalytics>();
            EngineLoop.Tick();

            var bundles = new GameObject("BundleDownloadManager").AddComponent<BundleDownloadManager>();
            // Started by hand as the first scene does; its run is what yields the bundleEvent
            // naming the bundle server address.
            bundles.StartCoroutine(bundles.Initialize()); // as the first scene does
            EngineLoop.Tick();
            Evt<string>.Dispatch(GameAnalytics.EVT_APP_LOADING, "mainMenu");
            Evt<string>.Dispatch(GameAnalytics.EVT_DAILY_TASK_COMPLETED, "killTenEnemies");
            // Arrives at DDNA as a "bonus" event named "Currency bonus".
            Evt<bool, int>.Dispatch(GameAnalytics.EVT_CURRENCY_BONUS, false, 25); // as CurrencyBonusPopup's confirm
            Evt.Dispatch(GameAnalytics.EVT_REWARDED_DISPLAYED);

            Assert.True(DDNA.Instance.HasStarted);
            Assert.Contains(DDNA.RecordedEvents, e => e.Name == "appLoading" && (string)Params(e)["loadingStage"] == "mainMenu");
            Assert.Contains(DDNA.RecordedEvents, e => e.Name == "taskCompleted" && (string)Params(e)["taskName"] == "killTenEnemies");
            Assert.Contains(DDNA.RecordedEvents, e => e.Name == "bonus" && (string)Params(e)["bonusName"] == "Currency bonus");
            Assert.Contains(DDNA.RecordedEvents, e => e.Name == "bundleEvent" && ((string)Params(e)["bundleMessage"]).StartsWith("Bundle server address is: http://"));
            // The rewarded-ad event also goes to AppsFlyer and Fabric Answers, each under its own
            // event name.
            Assert.Equal("AD_Displayed", AppsFlyer.RecordedEvents.Last().Key);
            Assert.Equal("Rewarded Ad Displayed", Fabric.Answers.Answers.RecordedEvents.Last().Key);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SpendingReachesFirebaseOnlyAfterTheTutorial()
        {
            new GameObject("GameAnalytics").AddComponent<GameAnalytics>();
            EngineLoop.Tick();

            UserPreferences.SoftCurrency = 500;
            // 500 to 400 before the tutorial flag logs nothing; after it, 400 to 250 logs
            // value=150, the size of the drop.
            UserPreferences.SoftCurrency = 400;
            Assert.DoesNotContain(Log, l => l.StartsWith("FirebaseAnalytics event: spend_virtual_currency"));
            PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            UserPreferences.SoftCurrency = 250;
            Assert.Contains("FirebaseAnalytics event: spend_virtual_currency {item_name=unknown, virtual_currency_name=soft, value=150}", Log);
        }

        // Job 18: daily tasks.
        internal static DailyTaskManager MakeDailyTaskManager()
        {
            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = ScriptableObject.CreateInstance<RanksDefinition>();
            // Five ranks needing 0, 100, 200, 300 and 400.
            assets.ranks.ranks = Enumerable.Range(0, 5).Select(n => new RanksDefinition.Rank { valueRequired = n * 100 }).ToList();
            var popups = new GameObject("PopupLoader");
            // Inactive while the cameras are assigned, so the loader's Awake only runs on
            // SetActive(true), with both cameras already set.
            popups.SetActive(false);
            var loader = popups.AddComponent<PopupLoader>();
            loader.Camera2D = new GameObject("Camera2D").AddComponent<Camera>();
            loader.Camera3D = new GameObject("Camera3D").AddComponent<Camera>();
            popups.SetActive(true);
            var manager = new GameObject("DailyTaskManager").AddComponent<DailyTaskManager>();
            // WholeWeekRewards is a private nested type, so its arrays are built by reflection: an
            // empty _WeeklyRewards and a one-element default template.
            Type week = typeof(DailyTaskManager).GetNestedType("WholeWeekRewards", BindingFlags.NonPublic);
            typeof(DailyTaskManager).GetField("_WeeklyRewards", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, Array.CreateInstance(week, 0));
            var template = Array.CreateInstance(week, 1);
            template.SetValue(Activator.CreateInstance(week), 0);
            typeof(DailyTaskManager).GetField("_WeeklyRewardsDefaultTemplate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, template);
            // The tick lets the new components' Start run before the manager is returned.
            EngineLoop.Tick();
            return manager;
        }

        [Fact]
        public void TheDaysTasksAdvanceWithGameEventsAndPayOnce()
        {
            PersistentData.SetBool("TutorialManager.TutorialPassed", true);
            string today = DateTime.Now.ToString(DailyTaskManager.dateFormat);
            // The stored list for today puts BarrelDestroyedDailyTask and HeadshotsDailyTask first
            // among the six tasks, as the assertions below check.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("NoSyncDailyTaskManager.SkippedTasks_" + today, ";1^BarrelDestroyedDailyTask^2;;2^HeadshotsDailyTask^5;");
            DailyTaskManager manager = MakeDailyTaskManager();
            manager.Initialize();

            Assert.Equal(6, manager.CurrentTasks.Count);
            DailyTask barrels = manager.CurrentTasks[0];
            Assert.IsType<BarrelDestroyedDailyTask>(barrels);
            Assert.IsType<HeadshotsDailyTask>(manager.CurrentTasks[1]);
            Evt.Dispatch("BarrelExploded");
            Evt.Dispatch("EnemyHeadshotKill");
            Assert.Equal((1, 1), (barrels.CurrentStep, manager.CurrentTasks[1].CurrentStep));
            // Claiming before the task is complete pays nothing.
            barrels.ClaimReward();
            Assert.Equal(0f, UserPreferences.SoftCurrency);
            Evt.Dispatch("BarrelExploded");
            Evt.Dispatch("BarrelExploded");
            Assert.True(barrels.IsCompleted);
            Assert.Equal(2, barrels.CurrentStep);

            // The second claim pays nothing, so the balance is one defaultSingleTaskReward.
            barrels.ClaimReward();
            barrels.ClaimReward();
            Assert.Equal(UserPreferences.defaultSingleTaskReward, UserPreferences.SoftCurrency);
            Assert.True(barrels.IsClaimed);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        [Fact]
        public void ANewDayBringsNewTasksAndForgetsYesterdaysProgress()
        {
            DailyTaskManager manager = MakeDailyTaskManager();
            manager.Initialize();
            Assert.IsType<BuyUpgradeDailyTask>(manager.CurrentTasks[0]);
            manager.CurrentTasks[0].CurrentStep = 1;
            // Yesterday's progress key is kept so the test can check that the new day removes it.
            string yesterdaysKey = manager.CurrentTasks[0].CurrentStepPrefsKey;
            // The game reads DateTime.Now: the day turns by dating what was stored a day back.
            string yesterday = DateTime.Now.AddDays(-1).ToString(DailyTaskManager.dateFormat);
            PersistentData.SetString("NoSyncDailyTaskManager.CurrentDay", yesterday);
            PersistentData.SetString("NoSyncDailyTaskManager.TutorialDay", yesterday);
            // Clearing the remembered day makes Refresh compare the stored day, now yesterday,
            // with today.
            SetStatic(typeof(DailyTaskManager), "_currentDay", string.Empty);
            PersistentData.SetBool("TutorialManager.TutorialPassed", true);

            // Refresh sees a new day: it draws six fresh tasks with no BuyUpgradeDailyTask,
            // deletes the old step key, sets HaveNotSeenNewTasks and stores today's date.
            manager.Refresh();

            Assert.Equal(6, manager.CurrentTasks.Count);
            Assert.DoesNotContain(manager.CurrentTasks, t => t is BuyUpgradeDailyTask);
            Assert.False(PlayerPrefs.HasKey(yesterdaysKey));
            Assert.True(DailyTaskManager.HaveNotSeenNewTasks);
            Assert.Equal(DateTime.Now.ToString(DailyTaskManager.dateFormat), PersistentData.GetString("NoSyncDailyTaskManager.CurrentDay"));
        }

        // Job 19: daily and weekly login rewards.
        static void ServerTimeIs(GetTimeStamp clock, DateTime time)
        {
            // The private handler gets the time and its Unix seconds; for a DateTime of
            // Unspecified kind, new DateTimeOffset(time) uses the local offset.
            typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(clock, new object[] { time, new DateTimeOffset(time).ToUnixTimeSeconds() });
        }

        [Fact]
        public void TheDailyRewardIsTakenUntilTheServerClockReachesTheNextDay()
        {
            var clock = new GameObject("GetTimeStamp").AddComponent<GetTimeStamp>();
            var taken = new DateTime(2026, 3, 9, 18, 30, 0);
            Assert.False(WeeklyRewardsController.DailyRewardHasBeenTaken);

            ServerTimeIs(clock, taken);
            WeeklyRewardsController.DaysCompletedForWeeklyReward = 3;
            WeeklyRewardsController.CurrentDay = taken.Date;
            // No Save comes before this restart, so the taken state read back shows these setters
            // write through.
            Restart();
            Assert.True(WeeklyRewardsController.DailyRewardHasBeenTaken);
            // Taken at 18:30: five hours later (23:30) still counts as taken, six hours later
            // (00:30) is the next day and does not.
            ServerTimeIs(clock, taken.AddHours(5));
            Assert.True(WeeklyRewardsController.DailyRewardHasBeenTaken);
            ServerTimeIs(clock, taken.AddHours(6));
            Assert.False(WeeklyRewardsController.DailyRewardHasBeenTaken);
            ServerTimeIs(clock, taken.AddDays(3));
            Assert.False(WeeklyRewardsController.DailyRewardHasBeenTaken);
            // Three days later the reward is open again, but the days counted toward the weekly
            // reward stay at 3 and it is still the first week.
            Assert.Equal(3, WeeklyRewardsController.DaysCompletedForWeeklyReward);
            Assert.True(WeeklyRewardsController.IsFirstWeek);
        }
    }
}
