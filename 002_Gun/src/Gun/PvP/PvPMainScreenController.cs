using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

namespace Gun.PvP
{
	public class PvPMainScreenController : MonoBehaviour
	{
		[Header("Ranks data")]
		[SerializeField] private UILabel rankName;
		[SerializeField] private UILabel medalsTotal;
		[SerializeField] private UILabel medalsToNext;

		[Header("Progress bar")]
		[SerializeField] private UIProgressBar progressBar;

		[Header("Badge")]
		[SerializeField] private UISprite badge;
		[SerializeField] private UILabel badgeLabel;

		[Header("Rank rewards")]
		[SerializeField] private List<PvPRankReward> rewards;

		[Header("Buttons")]
		[SerializeField] private UIButtonDelegate startMatch;
		[SerializeField] private UIButtonDelegate leagues;

		private void OnEnable()
		{
			SetData();
			AssignButtons();
		}

		private void Update()
		{
			// In the editor, Space sets a random score and clears taken rewards, then redraws.
#if UNITY_EDITOR
			if (Input.GetKeyDown(KeyCode.Space))
			{
				UserPreferences.PvPScore = UnityEngine.Random.Range(0, 10000);
				UserPreferences.PvPRewardsTaken = string.Empty;
				SetData();
			}
#endif
		}

		private void SetData()
		{
			int rankPoints = UserPreferences.PvPScore;
			PvPRank currRank = PvPRankManager.Instance.GetCurrentRankData();
			PvPRank nextRank = PvPRankManager.Instance.GetNextRankData();
			rankName.text = currRank.LocalizedName.ToUpper();
			rankName.color = currRank.color;
			medalsTotal.text = rankPoints + " " + Localization.Get("medalstotal").ToUpper();

			// Fraction of the way through the current rank, e.g. req 1000 and next 1500 with 1200
			// points gives 0.4; equal reqs would divide by zero.
			progressBar.value = (float) (rankPoints - currRank.req)/(nextRank.req - currRank.req);
			// The [RRGGBB]...[-] tags are NGUI inline colour markup around the next rank's name.
			medalsToNext.text = (nextRank.req - rankPoints) + " " + Localization.Get("medalsto").ToUpper() + " [" + ColorUtility.ToHtmlStringRGB(nextRank.color) + "]" +
			                    nextRank.LocalizedName.ToUpper() + "[-]";


			badge.spriteName = currRank.rankBadge;
			badgeLabel.text = currRank.RankNumber;
			
			// Assumes rewards has at least as many slots as the rank has promotion rewards; extra
			// slots are hidden below.
			for (int i = 0; i < currRank.promotionRewards.Count; i++)
			{
				var reward = currRank.promotionRewards[i];
				rewards[i].SetData(reward);
			}
			for (int i = currRank.promotionRewards.Count; i < rewards.Count; i++)
			{
				rewards[i].HideSlot();
			}
		}

		private void AssignButtons()
		{
			startMatch.onClickHandler = StartMatch;
			leagues.onClickHandler = ShowLeaguesPopup;
		}

		private void ShowLeaguesPopup()
		{
			PopupLoader.Instance.GetPopup<PvPLeagueProgress>(onFound => { }, null);
		}

		private void StartMatch()
		{
			// With no energy the popup is shown and nothing is spent or connected.
			if (DailyChallengeController.GetCurrentEnergy() < 1)
			{
				PopupLoader.PopupDelegate<NotEnoughEnergyPopup> popupLoadedCallback = energy =>
				{
					energy.Show(1);
				};

				PopupLoader.Instance.GetPopup(popupLoadedCallback);
				return;
			}
			// Input is blocked before energy is taken, and the connect and scene load wait one
			// second after that.
			MenuScreenBlocker.Block();
			DailyChallengeController.UseEnergy(1);
			Delayed.Call(1.0f, () =>
			{
				PhotonMultiplayerManager.Instance.Connect();
				SceneLoader.Instance.LoadPvpSceneAndLobby();
			});

		}

	}
}
