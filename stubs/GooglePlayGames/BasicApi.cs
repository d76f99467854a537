// Stand-in for Google Play Games' GooglePlayGames.BasicApi types: status codes, player stats (all absent
// until a signed-in player's stats arrive, which never happens here) and leaderboard score pages.
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Only five of the SDK's status codes are declared here, with the same numbers the SDK gives
    /// those names.
    /// </summary>
    public enum CommonStatusCodes
    {
        SuccessCached = -1,
        Success = 0,
        SignInRequired = 4,
        NetworkError = 7,
        InternalError = 8
    }

    public class PlayerStats
    {
        public bool Valid { get; private set; }
        public int NumberOfPurchases { get; private set; } = -1;
        public float AvgSessonLength { get; private set; } = -1f;
        public int DaysSinceLastPlayed { get; private set; } = -1;
        public int NumberOfSessions { get; private set; } = -1;
        public float SessPercentile { get; private set; } = -1f;
        public float SpendPercentile { get; private set; } = -1f;
        public float SpendProbability { get; private set; } = -1f;
        public float ChurnProbability { get; private set; } = -1f;

        public bool HasNumberOfPurchases() { return NumberOfPurchases >= 0; }
        public bool HasAvgSessonLength() { return AvgSessonLength >= 0f; }
        public bool HasDaysSinceLastPlayed() { return DaysSinceLastPlayed >= 0; }
        public bool HasNumberOfSessions() { return NumberOfSessions >= 0; }
        public bool HasSessPercentile() { return SessPercentile >= 0f; }
        public bool HasSpendPercentile() { return SpendPercentile >= 0f; }
        public bool HasChurnProbability() { return ChurnProbability >= 0f; }
    }

    /// <summary>
    /// Empty here: unlike the SDK's class, it carries no scores, status or page tokens.
    /// </summary>
    public class LeaderboardScoreData
    {
    }
}
