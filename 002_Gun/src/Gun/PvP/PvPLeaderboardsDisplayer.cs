/*
 * Fetches the global PvP leaderboard half a second after the object is enabled and shows a spinner
 * while it waits. When the data arrives, it sorts the scores highest first and builds at most 100
 * rows from a prefab. The window of rows is chosen to contain the local user's own block of 100,
 * and each row shows its absolute rank. Built rows are tracked in a list and destroyed on disable,
 * so each enable starts from an empty grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gun.FirebaseManagment;
using UnityEngine;
using UnityHelpers;

namespace Gun.PvP
{
	public class PvPLeaderboardsDisplayer : MonoBehaviour
	{
		/// <summary>
		/// Page size for the displayed window, and also the block size used to align that window to
		/// the local user's position.
		/// </summary>
		private const int MAX_LEADERBOARDS_POSITIONS = 100;

		[SerializeField] private GameObject pvpLeaderboardEntryPrefab;

		[SerializeField] private GameObject scrollViewContainer;

		[SerializeField] private GameObject rotatingCircle;

		[SerializeField] private UIGrid grid;

		private List<GameObject> currentlyDisplayedPositions = new List<GameObject>(MAX_LEADERBOARDS_POSITIONS);

		private void OnEnable ()
		{
			Delayed.Call(0.5f, DisplayMyLeagueData);
		}

		private void OnDisable()
		{
			// Destroys the rows so that the next enable, which fetches again, does not stack a
			// second set on top of the old one.
			ClearCurrentDisplayedItems();
		}

		public void DisplayMyLeagueData()
		{
			EnableRotatingCircle();
			// Results arrive in ProcessLeaderboards, and that path must hide the spinner shown
			// above.
			FirebaseManager.Instance.Db.GetPvPGlobalLeaderboard(ProcessLeaderboards);
		}

		private void TestFakeLeaderboard()
		{
			var lb = new FirebaseDbNodes.PvPLeaderboard();
			var scores = new List<FirebaseDbNodes.PvPLeaderboardScore>(222242);
			for (int i = 0; i < 222242; ++i)
			{
				scores.Add(new FirebaseDbNodes.PvPLeaderboardScore()
				{
					name = "Test" + UnityEngine.Random.Range(0, 12423),
					score = UnityEngine.Random.Range(300, 800),
					weapon1 = "uzi",
					userId = UnityEngine.Random.Range(0, 12423).ToString(),
					skin1 = "1",
					weapon2 = "uzi",
					skin2 = "1"
				});
			}
			scores.Add(new FirebaseDbNodes.PvPLeaderboardScore()
			{
				name = "SamplePlayer",
				score = UnityEngine.Random.Range(500, 800),
				weapon1 = "uzi",
				userId = "SamplePlayer",
				skin1 = "1",
				weapon2 = "uzi",
				skin2 = "1"
			});
			lb.scores = scores;
			ProcessLeaderboards(lb);
		}

		private void ClearCurrentDisplayedItems()
		{
			for (int i = 0; i < currentlyDisplayedPositions.Count; ++i)
			{
				// DestroyImmediate removes each row this frame, before any new rows are added.
				DestroyImmediate(currentlyDisplayedPositions[i]);
			}
			currentlyDisplayedPositions.Clear();
		}

		private void ProcessLeaderboards(FirebaseDbNodes.PvPLeaderboard obj)
		{
			if (obj == null)
			{
				DisableRotatingCircle();
				return;
			}
			var scores = obj.scores;
			// Scores are sorted highest first; LINQ ordering is stable, so tied scores keep their
			// source order.
			scores = scores.OrderByDescending(arg => arg.score).ToList();
			int startingPosition = 0;
			// FindIndex gives -1 when the user is absent, which leaves startingPosition at 0.
			int positionOfMyUser = scores.FindIndex(arg => arg.userId == FirebaseManager.Instance.UserId);
			if (positionOfMyUser > MAX_LEADERBOARDS_POSITIONS)
			{
				// Rounds down to the user's block of 100. For example, index 257 gives 257 - 57 =
				// 200, so positions 201 to 300 are shown.
				startingPosition = positionOfMyUser - (positionOfMyUser%MAX_LEADERBOARDS_POSITIONS);
			}
			if (scores.Count > MAX_LEADERBOARDS_POSITIONS)
			{
				// Takes up to 100 entries from the start, clamped at the end of the list. With 250
				// scores and a start of 200, Math.Min(100, 50) keeps 50.
				scores = scores.GetRange(startingPosition, Math.Min(MAX_LEADERBOARDS_POSITIONS, scores.Count - startingPosition));
			}
			DisplayLeaderboards(scores, startingPosition);
		}

		private void DisplayLeaderboards(List<FirebaseDbNodes.PvPLeaderboardScore> scores, int startingPosition)
		{
			for (int i = 0; i < scores.Count; ++i)
			{
				var pvpLeaderboardEntry = Instantiate(pvpLeaderboardEntryPrefab, scrollViewContainer.transform, false);
				var rankForPoints = PvPRankManager.Instance.GetRankForPoints(scores[i].score);
				var pLE = pvpLeaderboardEntry.GetComponent<PvPLeaderboardEntry>();
				// The rank text adds the window offset back, and the last argument flags the local
				// user's own row.
				pLE.SetData((startingPosition + i + 1).ToString(), scores[i].name, rankForPoints, scores[i].score.ToString(), scores[i].userId == FirebaseManager.Instance.UserId);
				currentlyDisplayedPositions.Add(pLE.gameObject);
			}
			// Layout runs only after all rows are parented under the container.
			grid.enabled = true;
			grid.Reposition();
			DisableRotatingCircle();
		}

		private void EnableRotatingCircle() 				{ rotatingCircle.SetActive(true); }
		private void DisableRotatingCircle()				{ rotatingCircle.SetActive(false); }
	}
}
