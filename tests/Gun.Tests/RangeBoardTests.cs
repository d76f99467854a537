/*
 * Plays one daily shooting-range run from start to end and checks that its points reach the daily
 * boards and the leaderboard view. The test signs in to Firebase, pins the game clock to a fixed
 * server time, and writes two rival scores to that day's global board. It then fills the static
 * mode and mission properties on PlayShootingRangeScreen and builds the mission scene. One
 * 75-point hit and an expired countdown end the run, and the test reads back the player's saves.
 * Last, it builds the leaderboard view and checks the order of its rows and the player's place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gun.FirebaseManagment;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    public class RangeBoardTests : MissionSceneTest
    {
        /// <summary>
        /// The default auth instance is shared by every test, so signing out here keeps the
        /// "board-uid" session from outliving this test.
        /// </summary>
        public override void Dispose()
        {
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignOut();
            base.Dispose();
        }

        // A day's run ends with its countdown: the points go to the player's and friends' board and to the global one,
        // which comes back best first among the rivals' saves, a save with an unknown skin among them.
        [Fact]
        public void RunEnd_PostsThePointsToTheDaysBoards_TheGlobalOneShownBestFirst()
        {
            new GameObject("coroutines").AddComponent<CoroutineRunner>();
            Resources.Register(GetTimeStamp.configPath, ScriptableObject.CreateInstance<GetTimeStampConfig>());
            var clock = new GameObject("timestamp").AddComponent<GetTimeStamp>();
            var firebase = new GameObject("firebase").AddComponent<FirebaseManager>();
            // Components added while active run Awake at once, but their Start waits for this
            // tick, which comes before the sign-in.
            EngineLoop.Tick();
            Firebase.Auth.FirebaseAuth.DefaultInstance.SignInForTest("board-uid");
            Assert.True(OnlineTest.Await(() => firebase.IsSignedIn));
            var day = new DateTime(2031, 5, 6, 12, 0, 0);
            clock.StopAllCoroutines(); // its pending request is the one the time server answers, with no retry after it
            // Calls the private server-time handler directly with a fixed local time and its Unix
            // seconds at zero offset, so every day-based board id built below is computed from a
            // known day.
            typeof(GetTimeStamp).GetMethod("HandleServerTimeStamp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(clock, new object[] { day, new DateTimeOffset(day, TimeSpan.Zero).ToUnixTimeSeconds() });
            // The global daily node is keyed by the id built from the pinned day, and the run's
            // own post must land under this same id for the waits below to succeed.
            var board = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("leaderboardGlobalDaily/" + firebase.Db.MakeDailyGlobalShootingRangeLeaderboardId());
            // The rival scores are 40 and 120, so adding the player's 75 gives the expected order
            // 120, 75, 40.
            foreach (var s in new[] { new FirebaseDbNodes.LeaderboardScore("rival-1", 40, "Ann", "rifle", "rifle_gold"), new FirebaseDbNodes.LeaderboardScore("rival-2", 120, "Bob") })
                board.Child(s.userId).UpdateChildrenAsync(s.ToDictionary()); // the rivals' own saves; Ann's names a skin this game lacks
            // The selection lives in static properties set by reflection: daily-challenge mode, an
            // empty mission asset, and Playtest off.
            typeof(PlayShootingRangeScreen).GetProperty("SelectedMode").SetValue(null, PlayShootingRangeScreen.Modes.dailyChallenge);
            typeof(PlayShootingRangeScreen).GetProperty("SelectedMission").SetValue(null, ScriptableObject.CreateInstance<ShootingRangeMissionScene>());
            typeof(PlayShootingRangeScreen).GetProperty("Playtest").SetValue(null, false);

            var assets = new GameObject("PersistentAssets").AddComponent<PersistentAssets>();
            assets.ranks = ScriptableObject.CreateInstance<RanksDefinition>();
            // The ranks definition gets a single default rank entry.
            assets.ranks.ranks = new List<RanksDefinition.Rank> { new RanksDefinition.Rank() };
            // The range scene: the player with his weapon, the mission's timer and score, a board worth 75 points.
            BuildMissionScene();
            BuildPlayerRig();
            var clockFace = new GameObject("MissionTimer");
            // The timer object stays inactive while its fields are filled, so MissionTimer's Awake
            // runs only at SetActive(true), after content and secondsLabel are set.
            clockFace.SetActive(false);
            clockFace.AddComponent<Animator>();
            var timer = clockFace.AddComponent<MissionTimer>();
            timer.content = new GameObject("content");
            timer.secondsLabel = Child<UILabel>(clockFace, "seconds");
            clockFace.SetActive(true);
            var range = ShootingRangeTests.MakeRange(out var score);
            // A 2 s countdown, which the 3 s of simulated time at RunFor(3f) outlasts by one
            // second, so the run ends inside the test.
            range.countdownDuration = 2f;
            ShootingRangeTests.MakeDecalPool();
            Evt.Dispatch("Range.start");
            Evt.Dispatch("HUDCountdown.COUNTDOWN_FINISHED");
            var target = ShootingRangeTests.MakeBoard(75f, out var hitZone);
            EngineLoop.Tick();
            // The board is worth 75, and this one hit credited to "player" gives the 75 asserted
            // on the social board.
            target.MakeHit(1f, new Ray(), hitZone, Vector3.zero, "player");
            EngineLoop.RunFor(3f);
            Assert.True(OnlineTest.Await(() => board.Child("board-uid").GetValueAsync().Result.Exists)); // the save lands a tick later, through Loom
            // The social daily id is built per user id, and the score under the player's node is
            // converted to a long, whatever numeric type the database returns.
            var own = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference
                .Child("leaderboardSocialDaily/" + firebase.Db.MakeDailyShootingRangeLeaderboardId("board-uid") + "/board-uid/score");
            Assert.Equal(75L, Convert.ToInt64(own.GetValueAsync().Result.Value));

            // The row prefab's four labels and two textures are wired by name through Set.
            var prefab = new GameObject("row");
            var row = prefab.AddComponent<ShootingRangeLeaderboardScoreView>();
            foreach (string label in new[] { "placeLabel", "nameLabel", "scoreLabel", "rankLevelLabel" })
                Set(row, label, Child<UILabel>(prefab, label));
            row.rankIcon = Child<UITexture>(prefab, "rankIcon");
            row.weaponIcon = Child<UITexture>(prefab, "weaponIcon");
            // The weapon icons' preview: its icon and glow textures, loader, retry button and 3D model place.
            var preview = new GameObject("GearPreview");
            // The preview stays inactive until all its private fields point at children, so
            // GearPreview wakes with them already set.
            preview.SetActive(false);
            var icons = Child<UITexture>(preview, "2D").gameObject;
            icons.AddComponent<UITexture>();
            GearPreview previewer = preview.AddComponent<GearPreview>();
            Set(previewer, "_Preview2D_GO", icons);
            foreach (string f in new[] { "_Preview2D_Loader", "_Preview2D_RetryButton", "_Preview3D_GO", "_Preview3D_ModelParent", "_Preview3D_Shadow" })
            {
                var part = new GameObject(f);
                part.transform.parent = preview.transform;
                Set(previewer, f, part);
            }
            preview.SetActive(true);
            Set(new GameObject("GearPreviewMeister").AddComponent<GearPreviewMeister>(), "_GearPreviewPrefab", preview);
            var view = OnlineTest.Make<ShootingRangeLeaderboardView>();
            view.scoreViewPrefab = prefab;
            // ResetView with points formatting starts the load, and the hidden loading circle is
            // the signal the wait below uses to tell that it is done.
            view.ResetView(ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points);

            Assert.True(OnlineTest.Await(() => !view.loadingCircle.activeSelf));
            // Rows are sorted by object name before the scores are compared, so the assertion
            // checks the order those names encode.
            var rows = view.content.GetComponentsInChildren<ShootingRangeLeaderboardScoreView>().OrderBy(r => r.name).ToList();
            Assert.Equal(new[] { "120", "75", "40" }, rows.Select(r => r.scoreLabel.text));
            Assert.Equal("75", ShootingRangeLeaderboardView.LastLocalUserScore);
            // The player's 75 places second, behind Bob's 120 and ahead of Ann's 40.
            Assert.Equal(2, ShootingRangeLeaderboardView.LastLocalUserPlace);
            // No logged error may mention the leaderboard, and that includes Ann's row with the
            // skin the game lacks.
            Assert.DoesNotContain(Errors, e => e.Contains("ShootingRangeLeaderboard"));
        }
    }
}
