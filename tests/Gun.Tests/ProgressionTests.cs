/*
 * Tests the progression features through their static managers and menu objects built by hand:
 * star achievements and the tab that pays their reward, achievement steps kept across sign-in, the
 * tutorial's forced end, and the star bonus box and its timer. Each test builds only the objects
 * the code under test reads, often while they are inactive. It then moves frames on with
 * EngineLoop and checks the saved preferences and currency. Dispose resets shared static state,
 * the asset source and the achievements' cached increments, so one test's progress doesn't carry
 * into the next.
 */
using System;
using System.Reflection;
using AssetBundles;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Gun.Tests
{
    public class ProgressionTests : GameTest
    {
        // The menu's notification markers, which the claim and open handlers tell to switch off.
        static void Markers(NotificationType type)
        {
            var markers = new GameObject("markers");
            // Built inactive so the components' Unity enable-time code only runs at the
            // SetActive(true) below, after every field has been set by reflection.
            markers.SetActive(false);
            var marker = Child<UISprite>(markers, "marker").gameObject.AddComponent<NotificationMarkerView>();
            Set(marker, "notificationType", type);
            // Each of the three private array fields gets an empty array of its own element type,
            // read from the field through reflection, so the marker starts with no entries rather
            // than null.
            foreach (var f in new[] { "children", "mirrors", "summedMirrors" }) Set(marker, f, Array.CreateInstance(marker.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).FieldType.GetElementType(), 0));
            Set(markers.AddComponent<NotificationMarkersController>(), "notificationViews", new System.Collections.Generic.List<NotificationMarkerView> { marker });
            markers.SetActive(true);
        }

        public override void Dispose()
        {
            AssetBundleManager.AssetSource = null;
            // The cached increments live on the static achievement list, so without this reset
            // steps from one test would still be counted in the next.
            foreach (var a in AchievementManager.availableAchievements) a.cachedIncrement = 0;
            base.Dispose();
        }

        double Progress(AchievementManager.AchievementKeys key)
        {
            // Stays -1 when no loaded achievement has the key's id, or when the callback hasn't
            // run by the time the method returns; the signed-out test reads exactly this -1.
            double percent = -1;
            Social.LoadAchievements(list => { foreach (var a in list) if (a.id == AchievementManager.GetAchievementId(key)) percent = a.percentCompleted; });
            return percent;
        }

        // Job 21: stars from missions count toward the star achievements; stars20 unlocks at 20, the tab pays its reward once.
        [Fact]
        public void Achievements_StarsUnlockAtThreshold_TabClaimsRewardOnce()
        {
            // Signing in first lets the star increments below be reported to Social, which
            // Progress reads back.
            Social.TestSignIn("player");
            StarBonusManager.StarsGathered += 12;
            StarBonusManager.StarsGathered = 0;     // spent into the box, as the star display does
            StarBonusManager.StarsGathered += 9;
            Assert.Equal(100.0, Progress(AchievementManager.AchievementKeys.stars20));
            // Worked number: 12 + 9 = 21 stars against stars100 gives 21 percent, compared to
            // three decimal places.
            Assert.Equal(21.0, Progress(AchievementManager.AchievementKeys.stars100), 3);
            // The reset to 0 doesn't lower the lifetime count: 12 and then 9 stars still add up to
            // 21.
            Assert.Equal(21, UserPreferences.LifetimeStarsGathered);

            Markers(NotificationType.ProfileMenuButton);

            // The tab and its view are filled while inactive, so their startup code sees the
            // test's objects and not null fields.
            var tabGo = new GameObject("AchievementsTab");
            tabGo.SetActive(false);
            var tab = tabGo.AddComponent<AchievementsTab>();
            Set(tab, "SignInWidget", new GameObject("SignIn"));
            tab.LoadingCircle = new GameObject("Loading");
            var view = Child<AchievementView>(tabGo, "stars");
            view.achievementLevels = new System.Collections.Generic.List<AchievementManager.AchievementKeys> { AchievementManager.AchievementKeys.stars20 };
            view.alphaIntro = Child<AlphaIntro>(view.gameObject, "intro");
            view.claimRewardButton = Child<UIButtonDelegate>(view.gameObject, "claim");
            foreach (var f in new[] { "singleMedalPanel", "multipleMedalPanel", "hiddenPanel", "goldMedalSingle" }) Set(view, f, new GameObject(f));
            foreach (var f in new[] { "achievementName", "achievementDescription", "achievementLevel", "achievementProgressLabel", "achievementRewardAmount" }) Set(view, f, Child<UILabel>(view.gameObject, f));
            view.achievementProgressBar = Child<UISprite>(view.gameObject, "bar");
            view.achievementRewardIcon = Child<UISprite>(view.gameObject, "icon");
            view.coinParticles = Child<CurrencyParticles>(view.gameObject, "coins");
            Set(view.coinParticles, "currencyParticleSystem", view.coinParticles.gameObject.AddComponent<ParticleSystem>());
            // The eagle particles share the coin particles' object, so both payouts have a
            // particle system to play.
            view.eagleParticles = view.coinParticles;
            tabGo.SetActive(true);
            // After its first enable the tab is expected to switch itself off again; the second
            // SetActive(true) below is the one that shows it.
            Assert.False(tabGo.activeSelf);

            tabGo.SetActive(true);
            EngineLoop.Tick(3);
            // 21 stars show as "20 / 20": the label tops out at the stars20 level's own threshold.
            Assert.Equal("20 / 20", view.achievementProgressLabel.text);
            Assert.True(view.claimRewardButton.gameObject.activeSelf);

            int coins = (int)UserPreferences.SoftCurrency;
            // The second click must not pay again: only one reward of 200 coins is expected.
            view.claimRewardButton.SendMessage("OnClick");
            view.claimRewardButton.SendMessage("OnClick");
            // Half a second of frames gives any time-driven part of the claim the chance to finish
            // before the totals are read.
            EngineLoop.RunFor(0.5f);
            Assert.Equal(coins + 200, (int)UserPreferences.SoftCurrency);
            Assert.True(AchievementManager.HasClaimedAchievementReward(AchievementManager.AchievementKeys.stars20));
            Assert.False(view.claimRewardButton.gameObject.activeSelf);
        }

        // Progress made while not signed in is kept and reported at the next sign-in.
        [Fact]
        public void Achievements_ProgressWhileSignedOut_IsReportedAfterSignIn()
        {
            StarBonusManager.StarsGathered += 12;
            // Nothing is signed in yet, so stars20 isn't found and Progress returns its -1
            // default.
            Assert.Equal(-1.0, Progress(AchievementManager.AchievementKeys.stars20));
            // The 12 unreported steps are kept in ObscuredPrefs under the achievement's own key.
            Assert.Equal(12, ObscuredPrefs.GetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20)));

            SocialManager.CanSaveTrackableData = true; // as the splash leaves it once the app data is loaded
            Social.TestSignIn("player");
            // This sign-in reports the 12 stored steps; with the 8 added below that makes 20, so
            // stars20 reaches 100 percent.
            SocialManager.SignIn();
            StarBonusManager.StarsGathered = 0;
            StarBonusManager.StarsGathered += 8;
            Assert.Equal(100.0, Progress(AchievementManager.AchievementKeys.stars20));
            // Once reported, the stored count for the key is cleared to 0.
            Assert.Equal(0, ObscuredPrefs.GetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20)));
        }

        // Steps restored from prefs whose report fails are saved again, not kept only in memory until a game quits.
        [Fact]
        public void Achievements_RestoredStepsThatFailToReport_StaySaved()
        {
            string key = AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.kill50);
            ObscuredPrefs.SetInt(key, 7);
            AchievementManager.RestoreAchievements();
            // The 7 restored steps must still be in prefs after RestoreAchievements, whatever
            // happened to their report.
            Assert.Equal(7, ObscuredPrefs.GetInt(key));
        }
            TutorialManager MakeTutorial()
        {
            var manager = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            // Every mission and weapon field gets a fresh blank asset, so Initialize has no null
            // references to trip over.
            foreach (var f in new[] { "_firstMission", "_beforeUpgradeMission", "_afterUpgradeMission", "_primaryMission", "_sniperMission", "_survivalMission", "_lastPrimaryMission", "_challengeMission" })
                Set(manager, f, ScriptableObject.CreateInstance<ChallengeMission>());
            foreach (var f in new[] { "_primaryWeapon", "_secondaryWeapon", "_sniperWeapon", "_secondWeaponToUpgrade", "_weaponToOffer" })
                Set(manager, f, ScriptableObject.CreateInstance<WeaponItem>());
            return manager;
        }

        // Job 24: ForcePassTutorial ends the tutorial from the state it is in: passed, saved, announced once.
        [Fact]
        public void Tutorial_ForcePass_EndsTheTutorialOnce()
        {
            int finished = 0;
            EvtDelegate onFinished = () => finished++;
            Evt.Register(TutorialManager.Events.TUTORIAL_FINISHED, onFinished);
            var manager = MakeTutorial();
            manager.Initialize();
            Assert.False(TutorialManager.TutorialPassed());

            manager.ForcePassTutorial();
            manager.ForcePassTutorial();
            // Unregistered before the asserts so that a failing assert can't leave the counter
            // attached to the static event for later tests.
            Evt.Unregister(TutorialManager.Events.TUTORIAL_FINISHED, onFinished);
            Assert.True(TutorialManager.TutorialPassed());
            // Two calls to ForcePassTutorial must raise TUTORIAL_FINISHED only once.
            Assert.Equal(1, finished);
        }
            // Job 20: stars fill the box up to 12; a click on the full box opens it, pays the star bonus and restarts the timer.
        [Fact]
        public void StarBonus_FullBoxOpensAndPays_ThenTimerRuns()
        {
            // The loader's cameras are set while it is inactive, before its enable-time code runs.
            var loader = new GameObject("PopupLoader");
            loader.SetActive(false);
            var popups = loader.AddComponent<PopupLoader>();
            popups.Camera2D = new GameObject("2D").AddComponent<Camera>();
            popups.Camera3D = new GameObject("3D").AddComponent<Camera>();
            loader.SetActive(true);
            GameObject prefab = ContentAndRankTests.RewardsPrefab();
            var rewards = prefab.GetComponent<RewardsController>();
            rewards.crateTextures = new Texture[] { new Texture2D(1, 1) };
            rewards.crateRenderer = Child<MeshRenderer>(prefab, "crate");
            // Only the rewards prefab is served; every other name gives null. Dispose clears this
            // source again.
            AssetBundleManager.AssetSource = name => name == "RewardsController-Prefab" ? prefab : null;

            Markers(NotificationType.StarBonus);
            var box = new GameObject("StarBonus").AddComponent<StarBonusManager>();
            EngineLoop.Tick();
            Assert.True(StarBonusManager.HasStarBonusCooldownEnded());
            // Thirteen stars are added, but the box must stop at starsRequiredToGetBonus.
            for (int i = 0; i < 13; i++) StarBonusManager.AddStarInBox();
            Assert.Equal(StarBonusManager.starsRequiredToGetBonus, StarBonusManager.starsInBox);

            int coins = (int)UserPreferences.SoftCurrency, eagles = (int)UserPreferences.HardCurrency;
            box.SendMessage("OnClick");
            EngineLoop.Tick(3);
            // The payout is checked against ranges, not exact amounts: 2800 to 3100 coins and 1 to
            // 3 eagles.
            Assert.InRange((int)UserPreferences.SoftCurrency - coins, 2800, 3100);
            Assert.InRange((int)UserPreferences.HardCurrency - eagles, 1, 3);
            Assert.Equal(0, StarBonusManager.starsInBox);
            Assert.False(StarBonusManager.HasStarBonusCooldownEnded());

            // While the cooldown runs, a new star doesn't go into the box.
            StarBonusManager.AddStarInBox();
            Assert.Equal(0, StarBonusManager.starsInBox);
        }

        // The star bonus interval set after the first read is the one the timer restarts with.
        [Fact]
        public void StarBonus_TheIntervalSetIsTheOneTheTimerRestartsWith()
        {
            // A fresh preference store starts with no interval set.
            Assert.Equal(0, UserPreferences.TimeToNextStarBonus);
            UserPreferences.TimeToNextStarBonus = 3600;
            // ResetTimer must use the 3600 seconds set just above, not a value read earlier.
            StarBonusTimeManager.ResetTimer();
            Assert.Equal(3600, StarBonusTimeManager.TimeUntilNextBonus);
        }
    }
}
