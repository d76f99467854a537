/*
 * Rank frame whose button claims the promotion reward for the rank last passed to SetRank.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPClaimableReward : PvPNewLeagueProgressReward
    {
        [SerializeField]
        private UIButtonDelegate btn;

        private PvPRank myRank;

        private void Awake()
        {
            btn.onClickHandler = GetRankReward;
        }

        public override void SetRank(PvPRank rank)
        {
            base.SetRank(rank);
            // Kept for the click handler; it is null until SetRank has run.
            myRank = rank;
        }

        private void GetRankReward()
        {
            PvPPromotionReward.Claim(myRank, null, false);
        }
    }
}
