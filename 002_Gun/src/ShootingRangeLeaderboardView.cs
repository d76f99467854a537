/*
 * Shows a scrolling shooting-range leaderboard for the selected daily or weekly challenge, either
 * friends or global. ResetView clears the grid and asks the database for the board.
 * OnScoresDownloaded sorts the board, keeps the first 50 entries and hands each one to AddScore,
 * which instantiates one row view per place. While the view is enabled, change events for the four
 * boards trigger a fresh ResetView, but only when the event's period matches the selected mode.
 * The loading circle lives inside the grid and survives clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gun;
using Gun.FirebaseManagment;
using Gun.GameModes.ShootingRange;
using UnityEngine;
using UnityHelpers;

public class ShootingRangeLeaderboardView : MonoBehaviour
{
    private const int LEADERBOARD_MAX_SIZE = 50;

    public UIGrid content;
    public UIScrollView scrollview;
    public GameObject loadingCircle;
    public GameObject scoreViewPrefab;
    public bool ShowFriends;
    /// <summary>
    /// Set by ResetView and reused when a change event triggers another reset, so the board keeps
    /// the formatting last asked for.
    /// </summary>
    private ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting;

    /// <summary>
    /// Row views keyed by place; a place already present is not added again until ResetView
    /// replaces the dictionary.
    /// </summary>
    private Dictionary<int, ShootingRangeLeaderboardScoreView> appendedScores = new Dictionary<int, ShootingRangeLeaderboardScoreView>();

    /// <summary>
    /// Static, so the local user's last shown score and place stay readable after the view is gone;
    /// updated whenever AddScore receives a local-user row.
    /// </summary>
    public static string LastLocalUserScore
    {
        get; private set;
    }

    public static int LastLocalUserPlace
    {
        get;private set;
    }

    private void OnEnable()
    {
        loadingCircle.SetActive(false);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged", OnDailyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged", OnWeeklyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeDailyGlobalLeaderboardChanged", OnDailyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Register("FirebaseDbHandler.shootingRangeWeeklyGlobalLeaderboardChanged", OnWeeklyLeaderboardChanged);
    }

    private void OnDisable()
    {
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeDailySocialLeaderboardChanged", OnDailyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeWeeklySocialLeaderboardChanged", OnWeeklyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeDailyGlobalLeaderboardChanged", OnDailyLeaderboardChanged);
        EvtBase<EvtDelegate<FirebaseDbNodes.Leaderboard>>.Unregister("FirebaseDbHandler.shootingRangeWeeklyGlobalLeaderboardChanged", OnWeeklyLeaderboardChanged);
    }

    /// <summary>
    /// The board argument is ignored and the handler only triggers a fresh download; daily events
    /// are skipped while weekly mode is selected.
    /// </summary>
    private void OnDailyLeaderboardChanged(FirebaseDbNodes.Leaderboard l)
    {
        if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
        {
            ResetView(scoreFormatting);
        }
    }

    private void OnWeeklyLeaderboardChanged(FirebaseDbNodes.Leaderboard l)
    {
        if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.weeklyChallenge)
        {
            ResetView(scoreFormatting);
        }
    }

    public void Clear()
    {
        // The loading circle is moved out first so the loop below does not destroy it.
        loadingCircle.transform.SetParent(content.transform.parent);
        for (int i = content.transform.childCount - 1; i >= 0; --i)
        {
            Transform child = content.transform.GetChild(i);
            // Destroy only takes effect at the end of the frame, so each child is detached first;
            // otherwise Reposition would still lay it out in the grid.
            child.SetParent(content.transform.parent);
            Destroy(child.gameObject);
        }
        loadingCircle.transform.SetParent(content.transform);
        content.Reposition();
    }

    public void ResetView(ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting)
    {
        this.scoreFormatting = scoreFormatting;
        appendedScores = new Dictionary<int, ShootingRangeLeaderboardScoreView>();
        Clear();
        content.Reposition();
        scrollview.ResetPosition();
        DownloadScores();
    }

    public void AddScore(ShootingRangeLeaderboardScoreView.Score score, ShootingRangeLeaderboardScoreView.Score.ScoreFormatting scoreFormatting)
    {
        if (score.isLocalUser)
        {
            LastLocalUserPlace = score.place;
            // Time scores are stored formatted, so "48000" becomes "48.00s", while points are kept
            // as text; int.Parse throws if a time score is not numeric.
            LastLocalUserScore = scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points ? score.score : ShootingRangeLeaderboardScoreView.FormatTimeScore(int.Parse(score.score));
        }

        if (!appendedScores.ContainsKey(score.place))
        {
            ShootingRangeLeaderboardScoreView scoreView = Instantiate(scoreViewPrefab).GetComponent<ShootingRangeLeaderboardScoreView>();
            appendedScores.Add(score.place, scoreView);
            // Zero-padding to ten digits makes the names sort alphabetically in place order, e.g.
            // "0000000009" before "0000000010".
            scoreView.gameObject.name = score.place.ToString("D10");
            scoreView.SetScore(score, scoreFormatting);
            // The row is parented under the grid at its local origin with unit scale; the caller's
            // Reposition then lays it out.
            scoreView.transform.parent = content.transform;
            scoreView.transform.localPosition = Vector3.zero;
            scoreView.transform.localScale = Vector3.one;
        }
    }

    private bool IsLookingAtLastScores()
    {
        return loadingCircle.transform.position.y > -1.1f;
    }

    /// <summary>
    /// Reads the selected mode's board, the friends' or the global one as the toggle chose.
    /// </summary>
    private void DownloadScores()
    {
        loadingCircle.SetActive(true);
        FirebaseDbHandler db = FirebaseManager.Instance.Db;
        if (PlayShootingRangeScreen.SelectedMode == PlayShootingRangeScreen.Modes.dailyChallenge)
        {
            if (ShowFriends) db.GetShootingRangeDailySocialLeaderboard(OnScoresDownloaded);
            else db.GetShootingRangeDailyGlobalLeaderboard(OnScoresDownloaded);
        }
        else
        {
            if (ShowFriends) db.GetShootingRangeWeeklySocialLeaderboard(OnScoresDownloaded);
            else db.GetShootingRangeWeeklyGlobalLeaderboard(OnScoresDownloaded);
        }
    }

    /// <summary>
    /// Best first: most points, or shortest time (a friend's placeholder 0 has no time and goes
    /// last). A null board (not read yet) keeps the loading circle.
    /// </summary>
    private void OnScoresDownloaded(FirebaseDbNodes.Leaderboard leaderboard)
    {
        if (leaderboard == null)
            return;

        loadingCircle.SetActive(false);
        // Points sort descending and times ascending, with a time of 0 treated as int.MaxValue, so
        // 0, 5000, 3000 are ordered 3000, 5000, 0.
        if (scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
            leaderboard.scores.Sort((a, b) => b.score.CompareTo(a.score));
        else
            leaderboard.scores.Sort((a, b) => (a.score == 0 ? int.MaxValue : a.score).CompareTo(b.score == 0 ? int.MaxValue : b.score));

        // After sorting, place is the 1-based position in the sorted list, so tied scores still
        // get distinct consecutive places; entries beyond LEADERBOARD_MAX_SIZE are dropped.
        for (int i = 0; i < leaderboard.scores.Count && i < LEADERBOARD_MAX_SIZE; i++)
        {
            ShootingRangeLeaderboardScoreView.Score score = CreateScore(leaderboard, i);
            // Local-user detection compares each entry's userId with the signed-in id, because
            // CreateScore leaves isLocalUser false.
            score.isLocalUser = leaderboard.scores[i].userId == FirebaseManager.Instance.UserId;
            AddScore(score, scoreFormatting);
        }

        content.Reposition();
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Copies entry i into a row record, turning the numeric score into text and deriving the place
    /// from the index.
    /// </summary>
    private ShootingRangeLeaderboardScoreView.Score CreateScore(FirebaseDbNodes.Leaderboard leaderboard, int i)
    {
        return new ShootingRangeLeaderboardScoreView.Score()
        {
            name = leaderboard.scores[i].name,
            rank = leaderboard.scores[i].rank,
            weapon = leaderboard.scores[i].weapon,
            skin = leaderboard.scores[i].skin,
            place = i + 1,
            score = leaderboard.scores[i].score.ToString(),
        };
    }

    /// <summary>
    /// Builds 35 fake rows after 1.5 seconds. Time scores step 16 seconds per place plus 0–99
    /// random milliseconds, so place 3 gets 48000–48099, while points fall by 235 per place, so
    /// place 3 gets 9530. Places past the weapon list reuse the last weapon, and the rank never
    /// reaches the last table index because Random.Range excludes its int maximum.
    /// </summary>
    private IEnumerator MockData()
    {
        yield return new WaitForSeconds(1.5f);

        List<WeaponItem> weapons = EquipmentManager.Instance.GetAllAvailableWeapons();

        for (int i = 0; i < 35; i++)
        {
            ShootingRangeLeaderboardScoreView.Score score = new ShootingRangeLeaderboardScoreView.Score()
            {
                isLocalUser = false,
                name = EnemyNameRandomizer.NextRandomName,
                weapon = weapons[Mathf.Clamp(i, 0, weapons.Count -1)].gearName,
                place = i + 1,
                rank = UnityEngine.Random.Range(0, MonoSingleton<PersistentAssets>.instance.ranks.ranks.Count - 1),
                score = scoreFormatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.time ? ((i+1) * (16*1000) + UnityEngine.Random.Range(0, 100)).ToString() : (10000 - i * 235).ToString(),
            };

            AddScore(score, scoreFormatting);
        }

        content.Reposition();
        scrollview.ResetPosition();
    }
}
