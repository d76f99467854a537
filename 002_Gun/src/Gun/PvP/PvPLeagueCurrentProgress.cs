/*
 * Fills the frame for the player's current rank. It shows medals earned against the next rank's
 * requirement and a progress bar over the span between the two ranks. Below that it shows either
 * the medals still missing or a claimed marker.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPLeagueCurrentProgress : PvPLeagueFutureReward
    {
        [SerializeField]
        private UILabel currentProgress;

        [SerializeField]
        private UILabel medalsToClaimReward;

        [SerializeField]
        private GameObject rewardClaimed;

        public override void SetRank(PvPRank rank)
        {
            // The base sets the bar to 0, and this override replaces that value afterwards.
            base.SetRank(rank);
            int mRank = UserPreferences.PvPScore;

            var currProgress = PvPRankManager.Instance.GetCurrentRankData();
            var nRank = PvPRankManager.Instance.GetNextRankData();
            var missing = nRank.req - mRank;
            var order = nRank.req - currProgress.req;
            // Example: current req 100, next req 250 and score 160 give missing 90 and a bar of 60
            // / 150 = 0.4, labelled "160 / 250".
            var aux = (float)(mRank - currProgress.req)/(float)order;

            currentProgress.text = mRank.ToString() + " / " + nRank.req;
            progressBar.value = aux;

            var rankTaken = PvPRankManager.Instance.RankHasBeenTaken(rank);

            if (!rankTaken)
            {
                rewardClaimed.SetActive(false);
                medalsToClaimReward.text = missing.ToString() + " " + Localization.Get("medalstoclaimrewards", true);
            }
            else
            {
                rewardClaimed.SetActive(true);
                medalsToClaimReward.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
