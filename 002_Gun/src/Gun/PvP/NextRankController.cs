/*
 * Fills a next-rank panel from a PvPRank: its name and colour, required points, gold and eagle per
 * match, and promotion rewards. The background turns green once the stored PvP score reaches the
 * requirement, otherwise faint white.
 */
using UnityEngine;

namespace Gun.PvP {
	public class NextRankController : MonoBehaviour {
		[SerializeField] PvPPromotionRewardGO[] slots;

		[SerializeField] UILabel nextRankName;
		[SerializeField] UILabel nextRankReq;

		[SerializeField] UISprite bg;

		[SerializeField] UILabel goldPerMatch;
		[SerializeField] UILabel eaglePerMatch;

		public void SetRankRewards(PvPRank rank) {
			nextRankName.text = rank.name;
			nextRankName.color = rank.color;
			nextRankReq.text = rank.req.ToString();
			goldPerMatch.text = rank.goldPerMatch.ToString();
			eaglePerMatch.text = rank.eaglePerMatch.ToString();

			if (rank.req > UserPreferences.PvPScore) {
				bg.color = new Color(1f, 1f, 1f, 0.2f);
			} else {
				bg.color = new Color(0f, 1f, 0f, 0.2f);
			}

			var rewards = rank.promotionRewards;
			for (int i = 0; i < rewards.Count; ++i) {
				slots[i].SetReward(rewards[i].amount, rewards[i].iconName);
			}

			// Slots past the reward count are cleared with amount 0 and no icon.
			for (int i = rewards.Count; i < slots.Length; ++i) {
				slots[i].SetReward (0, string.Empty);
			}
		}
	}
}
