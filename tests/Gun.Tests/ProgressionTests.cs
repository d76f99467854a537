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
        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        public override void Dispose()
        {
            AssetBundleManager.AssetSource = null;
            foreach (var a in AchievementManager.availableAchievements) a.cachedIncrement = 0;
            base.Dispose();
        }

        double Progress(AchievementManager.AchievementKeys key)
        {
            double percent = -1;
            Social.LoadAchievements(list => { foreach (var a in list) if (a.id == AchievementManager.GetAchievementId(key)) percent = a.percentCompleted; });
            return percent;
        }

        // Job 21: stars from missions count toward the star achievements; stars20 unlocks at 20, the tab pays its reward once.
        [Fact]
        public void Achievements_StarsUnlockAtThreshold_TabClaimsRewardOnce()
        {
            Social.TestSignIn("player");
            StarBonusManager.StarsGathered += 12;
            StarBonusManager.StarsGathered = 0;     // spent into the box, as the star display does
            StarBonusManager.StarsGathered += 9;
            Assert.Equal(100.0, Progress(AchievementManager.AchievementKeys.stars20));
            Assert.Equal(21.0, Progress(AchievementManager.AchievementKeys.stars100), 3);
            Assert.Equal(21, UserPreferences.LifetimeStarsGathered);

            var markers = new GameObject("markers");
            markers.SetActive(false);
            var marker = Child<UISprite>(markers, "profileMarker").gameObject.AddComponent<NotificationMarkerView>();
            SetField(marker, "notificationType", NotificationType.ProfileMenuButton);
            foreach (var f in new[] { "children", "mirrors", "summedMirrors" }) SetField(marker, f, Array.CreateInstance(marker.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).FieldType.GetElementType(), 0));
            SetField(markers.AddComponent<NotificationMarkersController>(), "notificationViews", new System.Collections.Generic.List<NotificationMarkerView> { marker });
            markers.SetActive(true);

            var tabGo = new GameObject("AchievementsTab");
            tabGo.SetActive(false);
            var tab = tabGo.AddComponent<AchievementsTab>();
            SetField(tab, "SignInWidget", new GameObject("SignIn"));
            tab.LoadingCircle = new GameObject("Loading");
            var view = Child<AchievementView>(tabGo, "stars");
            view.achievementLevels = new System.Collections.Generic.List<AchievementManager.AchievementKeys> { AchievementManager.AchievementKeys.stars20 };
            view.alphaIntro = Child<AlphaIntro>(view.gameObject, "intro");
            view.claimRewardButton = Child<UIButtonDelegate>(view.gameObject, "claim");
            foreach (var f in new[] { "singleMedalPanel", "multipleMedalPanel", "hiddenPanel", "goldMedalSingle" }) SetField(view, f, new GameObject(f));
            foreach (var f in new[] { "achievementName", "achievementDescription", "achievementLevel", "achievementProgressLabel", "achievementRewardAmount" }) SetField(view, f, Child<UILabel>(view.gameObject, f));
            view.achievementProgressBar = Child<UISprite>(view.gameObject, "bar");
            view.achievementRewardIcon = Child<UISprite>(view.gameObject, "icon");
            view.coinParticles = Child<CurrencyParticles>(view.gameObject, "coins");
            SetField(view.coinParticles, "currencyParticleSystem", view.coinParticles.gameObject.AddComponent<ParticleSystem>());
            view.eagleParticles = view.coinParticles;
            tabGo.SetActive(true);
            Assert.False(tabGo.activeSelf);

            tabGo.SetActive(true);
            EngineLoop.Tick(3);
            Assert.Equal("20 / 20", view.achievementProgressLabel.text);
            Assert.True(view.claimRewardButton.gameObject.activeSelf);

            int coins = (int)UserPreferences.SoftCurrency;
            view.claimRewardButton.SendMessage("OnClick");
            view.claimRewardButton.SendMessage("OnClick");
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
            Assert.Equal(-1.0, Progress(AchievementManager.AchievementKeys.stars20));
            Assert.Equal(12, ObscuredPrefs.GetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20)));

            Social.TestSignIn("player");
            AchievementManager.RestoreAchievements();
            StarBonusManager.StarsGathered = 0;
            StarBonusManager.StarsGathered += 8;
            Assert.Equal(100.0, Progress(AchievementManager.AchievementKeys.stars20));
            Assert.Equal(0, ObscuredPrefs.GetInt(AchievementManager.GetAchievementPrefsKey(AchievementManager.AchievementKeys.stars20)));
        }
    }
}
