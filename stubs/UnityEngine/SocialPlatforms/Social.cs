// Stand-in for Unity's UnityEngine.Social: the player is not signed in unless a test's own call signs in; a signed-in player's achievement progress is kept in memory.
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
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social.ShowAchievementsUI: no platform UI to show");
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

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(authenticated);
                }
            }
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
