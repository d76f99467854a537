// Stand-in for Unity's UnityEngine.SocialPlatforms interfaces and values (users, achievements, leaderboards, Range, scopes).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string id { get; set; }
        string title { get; }
        string achievedDescription { get; }
        string unachievedDescription { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        Range range { get; set; }
        TimeScope timeScope { get; set; }
        IScore localUserScore { get; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }

    /// <summary>
    /// Unity's IScore also declares date and ReportScore(Action&lt;bool&gt;); this stub has
    /// neither, so a score can't be reported through this interface.
    /// </summary>
    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        string formattedValue { get; }
        string userID { get; }
        int rank { get; }
    }

    public enum UserScope
    {
        Global,
        FriendsOnly
    }

    public enum TimeScope
    {
        Today,
        Week,
        AllTime
    }

    public struct Range
    {
        public int from;
        public int count;

        public Range(int fromValue, int valueCount)
        {
            from = fromValue;
            count = valueCount;
        }
    }
}
