/*
 * Frame for a rank not yet reached: it shows a localized "get N medals" line built from the rank's
 * requirement, with an empty progress bar.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPLeagueFutureReward : PvPNewLeagueProgressReward
    {
        [SerializeField]
        protected UIProgressBar progressBar;

        [SerializeField]
        private UILabel getXXMedals;

        public override void SetRank(PvPRank rank)
        {
            base.SetRank(rank);

            PvPRank nRank = PvPRankManager.Instance.GetNextRankData();
            
            getXXMedals.text = Localization.Get("get", true) + " " + rank.req + " " + Localization.Get("medalsderiv", true);
            
            progressBar.value = 0f;
        }
    }
}
