/*
 * Paged leaderboard list inside a scroll view. ResetView clears the list and loads the first
 * batch. Update loads the next batch whenever the loading circle, kept as the grid's last child,
 * scrolls into view. Rows are keyed by place so repeated scores are skipped. Loading stops when a
 * batch comes back short or the row count reaches LEADERBOARD_MAX_SIZE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;

public class LeaderboardView : MonoBehaviour
{
	private const int LEADERBOARD_MAX_SIZE = 50;

    public UIGrid                       content;
    public UIScrollView                 scrollview;
    public GameObject                   loadingCircle;
    public GameObject                   scoreViewPrefab;
    public LeaderboardManager.Leaderboards leaderboard;
    public UserScope                    userScope;
    public TimeScope                    timeScope;

    private LeaderboardScoresDownloader scoreDownloader;

    /// <summary>
    /// Set when a batch returns fewer scores than requested, which stops further paging.
    /// </summary>
    private bool                        downloadedAllScores;
    /// <summary>
    /// Start place and size of the latest batch, used to build the next range.
    /// </summary>
    private Range                       lastLoadedScoresRange = new Range();
    [Range(1, 25)]
    public int                          scoreBatchSize;
    private bool                        isDownloading;
    /// <summary>
    /// Rows by place. It blocks duplicate places and counts rows toward the size cap.
    /// </summary>
    private Dictionary<int, LeaderboardScoreView>    appendedScores = new Dictionary<int, LeaderboardScoreView>();

    void OnEnable()
    {
        loadingCircle.SetActive(false);
    }

    void Update()
    {
		// Every condition must hold, so at most one download runs at a time and none start after
		// the end or past the cap.
		if(IsLookingAtLastScores() && !downloadedAllScores &&
		   !isDownloading && appendedScores.Count < LEADERBOARD_MAX_SIZE)
        {
            StartCoroutine(DownloadMoreScores());
        }
    }

    /// <summary>
    /// isDownloading is set before the first yield and cleared only after a successful result. The
    /// downloader receives only range.count.
    /// </summary>
    IEnumerator DownloadScores(Range range)
    {
        if(isDownloading)
        {
            yield break;
        }

        if(scoreDownloader == null)
        {
            scoreDownloader = new LeaderboardScoresDownloader();
        }

        isDownloading = true;
        loadingCircle.SetActive(true);
        content.Reposition();

        scoreDownloader.DownloadMoreScores(LeaderboardManager.GetLeaderboardId(leaderboard), timeScope, userScope, range.count);

        yield return new WaitWhile(() => scoreDownloader.status == LeaderboardScoresDownloader.Status.inProgress);
        if(scoreDownloader.status == LeaderboardScoresDownloader.Status.succeeded)
        {
            // The local user's score is added first. If it also appears in the batch, that row is
            // skipped by its place key.
            AddScore(scoreDownloader.LocalUserScore);
            for(int i = 0; i < scoreDownloader.DownloadedScores.Count; ++i)
            {
                AddScore(scoreDownloader.DownloadedScores[i]);
            }

			lastLoadedScoresRange.from = range.from;
            lastLoadedScoresRange.count = scoreDownloader.DownloadedScores.Count;
			// Requesting 10 scores and receiving 7 marks the list as complete.
			downloadedAllScores = range.count > scoreDownloader.DownloadedScores.Count;
            isDownloading = false;
            loadingCircle.SetActive(false);
            content.Reposition();
        }
    }

    IEnumerator DownloadMoreScores()
    {
        yield return StartCoroutine(DownloadScores(new Range(lastLoadedScoresRange.from + lastLoadedScoresRange.count + 1, scoreBatchSize)));
    }

    public void Clear()
    {
        // The loading circle is moved out so it survives the loop, then put back as the last child
        // so it stays at the end of the grid.
        loadingCircle.transform.SetParent(content.transform.parent);
        for(int i = content.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = content.transform.GetChild(i);
            // Destroy is deferred to the end of the frame, so each row is reparented first to take
            // it out of the grid before Reposition.
            child.SetParent(content.transform.parent);
            Destroy(child.gameObject);
        }
        loadingCircle.transform.SetParent(content.transform);

        content.Reposition();
    }

    /// <summary>
    /// Works only on an active object, because Unity cannot start coroutines on an inactive one.
    /// StopAllCoroutines cancels any running download before the list restarts at place 1.
    /// </summary>
    public void ResetView()
    {
        if(gameObject.activeInHierarchy)
        {
            scoreDownloader = null;
            lastLoadedScoresRange = new Range();
            downloadedAllScores = false;
            isDownloading = false;
            appendedScores = new Dictionary<int, LeaderboardScoreView>();
            Clear();
            scrollview.ResetPosition();
            StopAllCoroutines();
            StartCoroutine(DownloadScores(new Range(1, scoreBatchSize)));
        }
    }

    public void AddScore(LeaderboardScoresDownloader.Score score)
    {
		// Skips places already shown and stops adding once the dictionary holds more than
		// LEADERBOARD_MAX_SIZE rows.
		if (appendedScores.ContainsKey (score.place) || appendedScores.Count > LEADERBOARD_MAX_SIZE) {
			return;
		}

        LeaderboardScoreView scoreView = Instantiate<GameObject>(scoreViewPrefab).GetComponent<LeaderboardScoreView>();
        appendedScores.Add(score.place, scoreView);
        // Zero-padding to ten digits makes alphabetical name order match place order; place 7
        // becomes "0000000007".
        scoreView.gameObject.name = score.place.ToString("D10");
        scoreView.SetScore(score);
        scoreView.transform.parent = content.transform;
        scoreView.transform.localScale = Vector3.one;
    }

	private bool IsLookingAtLastScores()
	{
		// True once the loading circle's world y position rises above -1.1, meaning it has
		// scrolled up to that height.
		return loadingCircle.transform.position.y > -1.1f;
	}
}
