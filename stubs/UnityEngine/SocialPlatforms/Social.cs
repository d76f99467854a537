// Stand-in for Unity's UnityEngine.Social: the player is not signed in unless a test's own call signs in; a signed-in player's achievement progress and best leaderboard scores are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly LocalUser user = new LocalUser();
        private static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        private static readonly Dictionary<string, Dictionary<string, long>> boards = new Dictionary<string, Dictionary<string, long>>();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        // Test hooks: only a test signs the player in or out.
        public static void TestSignIn(string userName, string id = "local-test-player")
        {
            user.userName = userName;
            user.id = id;
            user.authenticated = true;
        }

        public static void TestSignOut()
        {
            user.userName = string.Empty;
            user.id = string.Empty;
            user.authenticated = false;
            progress.Clear();
            boards.Clear();
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social.ShowAchievementsUI: no platform UI to show");
        }

        public static void ShowLeaderboardUI()
        {
            Debug.Log("Social.ShowLeaderboardUI: no platform UI to show");
        }

        // A signed-in player's best score is kept per leaderboard.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated)
            {
                Dictionary<string, long> scores;
                if (!boards.TryGetValue(board, out scores))
                {
                    boards[board] = scores = new Dictionary<string, long>();
                }
                long old;
                scores[user.id] = scores.TryGetValue(user.id, out old) ? Math.Max(old, score) : score;
            }
            if (callback != null)
            {
                callback(user.authenticated);
            }
        }

        public static ILeaderboard CreateLeaderboard()
        {
            return new Leaderboard();
        }

        public static void ReportProgress(string achievementID, double progressValue, Action<bool> callback)
        {
            if (user.authenticated)
            {
                double old;
                progress[achievementID] = progress.TryGetValue(achievementID, out old) ? Math.Max(old, progressValue) : progressValue;
            }
            if (callback != null)
            {
                callback(user.authenticated);
            }
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            var list = user.authenticated
                ? progress.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray()
                : new IAchievement[0];
            callback(list);
        }

        // No platform defines achievements here: a signed-in player's achievements with progress are described by their id.
        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            var list = user.authenticated
                ? progress.Keys.Select(id => (IAchievementDescription)new Description { id = id }).ToArray()
                : new IAchievementDescription[0];
            callback(list);
        }

        private class LocalUser : ILocalUser
        {
            public string userName { get; set; } = string.Empty;
            public string id { get; set; } = string.Empty;
            public bool authenticated { get; set; }
            public IUserProfile[] friends { get; } = new IUserProfile[0];

            /// <summary>
            /// Authenticate never signs the player in; it only reports the current state, whereas
            /// Unity's default local platform signs a local user in.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(authenticated);
                }
            }
        }

        // Loads the kept scores of its id, highest first, within its range (1-based); scopes make no difference here.
        private class Leaderboard : ILeaderboard
        {
            public string id { get; set; }
            public UserScope userScope { get; set; }
            public Range range { get; set; } = new Range(1, 10);
            public TimeScope timeScope { get; set; } = TimeScope.AllTime;
            public IScore localUserScore { get; private set; }
            public IScore[] scores { get; private set; } = new IScore[0];

            public void LoadScores(Action<bool> callback)
            {
                Dictionary<string, long> kept;
                var all = user.authenticated && boards.TryGetValue(id, out kept)
                    ? kept.OrderByDescending(s => s.Value).Select((s, i) => (IScore)new Score { leaderboardID = id, userID = s.Key, value = s.Value, rank = i + 1 }).ToArray()
                    : new IScore[0];
                scores = all.Skip(Math.Max(range.from - 1, 0)).Take(range.count).ToArray();
                localUserScore = all.FirstOrDefault(s => s.userID == user.id);
                callback(user.authenticated);
            }
        }

        private class Score : IScore
        {
            public string leaderboardID { get; set; }
            public long value { get; set; }
            public string formattedValue { get { return value.ToString(); } }
            public string userID { get; set; }
            public int rank { get; set; }
        }

        private class Description : IAchievementDescription
        {
            public string id { get; set; }
            public string title { get { return id; } }
            public string achievedDescription { get { return id + " achieved"; } }
            public string unachievedDescription { get { return id + " not achieved"; } }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }
    }
}
