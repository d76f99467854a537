using UnityEngine;

namespace Gun.PvP
{
    /// <summary>
    /// Frame of one league on the leagues screen: the rank's name and badge and the promotion
    /// rewards it gives.
    /// </summary>
    public class PvPNewLeagueProgressReward : MonoBehaviour
    {
        [SerializeField]
        protected UILabel rankName;

        [SerializeField]
        private UISprite rankBadge;

        [SerializeField]
        private PvPPromotionRewardGO[] rewards = new PvPPromotionRewardGO[0];

        public virtual void SetRank(PvPRank rank)
        {
            rankName.text = rank.HexColor + rank.LocalizedName + "[-]";
            if (rankBadge)
                rankBadge.spriteName = rank.rankBadge;

            // Slots beyond the rank's rewards are blanked.
            for (int i = 0; i < rewards.Length; i++)
            {
                if (i < rank.promotionRewards.Count)
                    rewards[i].SetReward(rank.promotionRewards[i].amount, rank.promotionRewards[i].iconName);
                else
                    rewards[i].SetReward();
            }
        }
    }
}
