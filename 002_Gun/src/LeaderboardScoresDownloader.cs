using Facebook.Unity;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LeaderboardScoresDownloader
{
    public class Score
    {
        /// <summary>
        /// The value -1 marks a place or rank that has not been received.
        /// </summary>
        public const int unknown = -1;

        public int place = unknown;
        public string name = string.Empty;
        public string score = string.Empty;
        public int rank = unknown;
        public Texture2D image = null;
        public bool isLocalUser = false;
    }

    public enum Status
    {
        idle,
        inProgress,
        failed,
        succeeded
    }

    public List<Score> DownloadedScores { get; private set; }
    public Score LocalUserScore { get; private set; }
    public Status status { get; private set; }

    /// <summary>
    /// This flag is static, so it is shared by every downloader instance.
    /// </summary>
    private static bool isDownloading;

    private ILeaderboard leaderboard;
    private int downloadedScores;

    private LeaderboardScoreData leaderboardScoreData;

    /// <summary>
    /// A new downloader starts idle, with DownloadedScores and LocalUserScore left null.
    /// </summary>
    public LeaderboardScoresDownloader()
    {
        status = Status.idle;
    }

    public void DownloadMoreScores(string id, TimeScope timeScope, UserScope userScope, int count)
    {
    }

    private void GetNextPage(LeaderboardScoreData data, int rows)
    {
    }

    private void OnDownloadingFinished(LeaderboardScoreData data)
    {
    }
}
