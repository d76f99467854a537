/*
 * Defines promotion rewards: a base holding the amount, icon data and a goods pack. The gold
 * subclass puts the amount into the pack as soft currency, and its TakeReward adds the amount to
 * the saved balance. Claim shows a rank's merged rewards in the rewards popup and records the rank
 * as claimed.
 */
using System;
using UnityEngine;


namespace Gun.PvP
{
	public abstract class PvPPromotionReward
	{
		// Current reward data
		public int amount;
		public string iconName = String.Empty;
		public float iconAspectRatio = 1.0f;
		public VirtualGoodsPack rewardsPack;
		
		protected float aspectRatio;

		public PvPPromotionReward(int amount = 0)
		{
			this.iconName = String.Empty;
			this.iconAspectRatio = 1.0f;
			this.rewardsPack = new VirtualGoodsPack();
			this.amount = amount;
			this.aspectRatio = 1.0f;
		}

		public abstract void TakeReward();

		public VirtualGoodsPack GetRewardGoods()
		{
			return rewardsPack;
		}

		/// <summary>
		/// The rank ID and ';' are appended and the events dispatched right after the popup is
		/// requested, not inside its callback. Only onFinished waits until the popup is found.
		/// </summary>
		public static void Claim(PvPRank rank, Action onFinished = null, bool addLeagueAnim = false)
		{
			VirtualGoodsPack mergedRewards = rank.GetMergedRewards();
			PopupLoader.Instance.UnloadPopup<RewardsController>();
			PopupLoader.PopupDelegate<RewardsController> onRewardsPopupFound = rewardsController =>
			{
				rewardsController.SetCustomRewards(mergedRewards);
				if(addLeagueAnim)
					rewardsController.Show(RewardsController.Type.pvpNewLeague);
				else
					rewardsController.Show(rank.promotionRewardsBox);

				if (onFinished != null)
				{
					onFinished.Invoke();
				}
			};

			PopupLoader.Instance.GetPopup(onRewardsPopupFound);
			UserPreferences.PvPRewardsTaken += rank.ID + ";";
			Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.VirtualGoodsBonus", "pvpRankUp", mergedRewards);
			Evt.Dispatch("PvPLeagueProgress.RewardClaimed");
		}
	}

	

	public class PvPGoldPromoReward : PvPPromotionReward
	{
		// Defaults
		public PvPGoldPromoReward(int amount = 0) : base(amount)
		{
			iconName = "Pile_of_Coins";
			// aspectRatio was already set to 1.0 by the base constructor, which runs first.
			iconAspectRatio = aspectRatio;
			rewardsPack.SoftCurrency = amount;
		}

		public override void TakeReward()
		{
			UserPreferences.SoftCurrency += amount;
		}
	}

	
}
