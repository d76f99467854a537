using System;
using System.Collections.Generic;
using System.Linq;
using Gun.FirebaseManagment;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    public class RangeBoardTests : OnlineTest
    {
        public override void Dispose()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            base.Dispose();
        }

        static T Part<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform; // in the prefab, so each row gets its own
            return go.AddComponent<T>();
        }

        [Fact]
        public void GlobalDailyBoard_ShowsTheSavedScoresBestFirst()
        {
            new GameObject("coroutines").AddComponent<CoroutineRunner>();
            Resources.Register(GetTimeStamp.configPath, ScriptableObject.CreateInstance<GetTimeStampConfig>());
            var clock = new GameObject("timestamp").AddComponent<GetTimeStamp>();
            var firebase = new GameObject("firebase").AddComponent<FirebaseManager>();
            EngineLoop.Tick();
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("board-uid");
            Assert.True(Await(() => firebase.IsSignedIn));
            var day = new DateTime(2031, 5, 6, 12, 0, 0);
            typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", Fields).Invoke(clock, new object[] { day, new DateTimeOffset(day, TimeSpan.Zero).ToUnixTimeSeconds() });
            firebase.Db.SaveShootingRangeGlobalDailyLeadeboardScore(new FirebaseDbNodes.LeaderboardScore("board-uid", 75, "Me"), firebase.Db.GetServerDay());
            var board = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboardGlobalDaily/" + firebase.Db.MakeDailyGlobalShootingRangeLeaderboardId());
            foreach (var s in new[] { new FirebaseDbNodes.LeaderboardScore("rival-1", 40, "Ann"), new FirebaseDbNodes.LeaderboardScore("rival-2", 120, "Bob") })
                board.Child(s.userId).UpdateChildrenAsync(s.ToDictionary()); // the rivals' own saves
            Assert.True(Await(() => board.Child("board-uid").GetValueAsync().Result.Exists)); // the save lands a tick later, through Loom
            typeof(PlayShootingRangeScreen).GetProperty("SelectedMode").SetValue(null, PlayShootingRangeScreen.Modes.dailyChallenge);

            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = ScriptableObject.CreateInstance<RanksDefinition>();
            assets.ranks.ranks = new List<RanksDefinition.Rank> { new RanksDefinition.Rank() };
            var equipment = new GameObject("equipment");
            equipment.SetActive(false);
            Set(equipment.AddComponent<EquipmentManager>(), "allGearsCollection", ScriptableObject.CreateInstance<GearItemCollection>());
            equipment.SetActive(true);
            var prefab = new GameObject("row");
            var row = prefab.AddComponent<ShootingRangeLeaderboardScoreView>();
            foreach (string label in new[] { "placeLabel", "nameLabel", "scoreLabel", "rankLevelLabel" })
                Set(row, label, Part<UILabel>(prefab, label));
            row.rankIcon = Part<UITexture>(prefab, "rankIcon");
            var view = Make<ShootingRangeLeaderboardView>();
            view.scoreViewPrefab = prefab;
            view.ResetView(ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points);

            Assert.True(Await(() => !view.loadingCircle.activeSelf));
            var rows = view.content.GetComponentsInChildren<ShootingRangeLeaderboardScoreView>().OrderBy(r => r.name).ToList();
            Assert.Equal(new[] { "120", "75", "40" }, rows.Select(r => r.scoreLabel.text));
            Assert.Equal("75", ShootingRangeLeaderboardView.LastLocalUserScore);
            Assert.Equal(2, ShootingRangeLeaderboardView.LastLocalUserPlace);
            Assert.DoesNotContain(Errors, e => e.Contains("ShootingRangeLeaderboard"));
        }
    }
}
