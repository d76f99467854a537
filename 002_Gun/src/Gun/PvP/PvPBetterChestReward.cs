/*
 * Builds a chest reward holding a random count of one random boost, and when taken shows that pack
 * in the special-box rewards popup.
 */
using System;

namespace Gun.PvP {
    public class PvPBetterChestReward : PvPPromotionReward {
        public PvPBetterChestReward(int amount = 0) : base(amount) {
            aspectRatio = 1.21f;
            iconAspectRatio = aspectRatio;
            iconName = "pack_gold_mini";
            int[] amounts = new int[] { 1, 2, 3 };
            int[] amountsWeights = new int[] { 50, 5, 1 };
            // GetRandomReward picks an index from the weights 50, 5, 1, which lines up with the
            // amounts 1, 2, 3, so an index of 1 gives two boosts.
            int numBoosts = amounts[RewardsController.GetRandomReward(amountsWeights)];
            GearItem item = RewardsController.GetRandomBoost();
            rewardsPack.AddGear(item, numBoosts);
        }

        public override void TakeReward() { 
            PopupLoader.Instance.UnloadPopup<RewardsController>();
            PopupLoader.PopupDelegate<RewardsController> callback = delegate(RewardsController rewardsController) {
                rewardsController.SetCustomRewards(rewardsPack);
                rewardsController.Show(RewardsController.Type.specialBox);
            };
            PopupLoader.Instance.GetPopup(callback);
        }
    }
}
