/*
 * Pages through a platform leaderboard with Unity's Social API, keeping one ILeaderboard per id
 * and a running count of scores already read. Each successful load replaces DownloadedScores with
 * the new batch, fills LocalUserScore and sets status. Status reports progress because the load
 * finishes in a callback.
 */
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
        /// Marks a value as not yet known; ToScore sets place from the platform rank and leaves
        /// rank at this value.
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
    /// Static, so only one load runs at a time across all instances; a call during a load returns
    /// without changing status.
    /// </summary>
    private static bool isDownloading;

    private ILeaderboard leaderboard;
    private int downloadedScores;

    private LeaderboardScoreData leaderboardScoreData;

    public LeaderboardScoresDownloader()
    {
        status = Status.idle;
    }

    /// <summary>
    /// Loads the next count scores after those already downloaded; the local user's score comes with each batch.
    /// </summary>
    public void DownloadMoreScores(string id, TimeScope timeScope, UserScope userScope, int count)
    {
        if (isDownloading)
        {
            return;
        }

        if (leaderboard == null || leaderboard.id != id)
        {
            leaderboard = Social.CreateLeaderboard();
            leaderboard.id = id;
            // A new id restarts paging; keeping the same id keeps the offset even when the scopes
            // change.
            downloadedScores = 0;
        }
        leaderboard.timeScope = timeScope;
        leaderboard.userScope = userScope;
        // Starts right after the scores already read; e.g. after a first batch of 20, the next
        // call asks from 21 for count more.
        leaderboard.range = new Range(downloadedScores + 1, count);

        isDownloading = true;
        status = Status.inProgress;
        leaderboard.LoadScores(success =>
        {
            // Cleared before the success check so a failed load can be retried; a failure leaves
            // the previous DownloadedScores in place.
            isDownloading = false;
            if (!success)
            {
                status = Status.failed;
                return;
            }

            DownloadedScores = new List<Score>();
            foreach (IScore score in leaderboard.scores)
            {
                DownloadedScores.Add(ToScore(score));
            }
            downloadedScores += DownloadedScores.Count;
            LocalUserScore = leaderboard.localUserScore != null
                ? ToScore(leaderboard.localUserScore)
                : new Score { name = Social.localUser.userName, isLocalUser = true };
            status = Status.succeeded;
        });
    }

    private static Score ToScore(IScore score)
    {
        // Other players are named by user id, and the local user by user name.
        bool isLocalUser = score.userID == Social.localUser.id;
        return new Score { place = score.rank, name = isLocalUser ? Social.localUser.userName : score.userID, score = score.formattedValue, isLocalUser = isLocalUser };
    }

    private void GetNextPage(LeaderboardScoreData data, int rows)
    {
    }

    private void OnDownloadingFinished(LeaderboardScoreData data)
    {
    }
}
