/*
 * Builds a chest reward that holds equal counts of medkits and spotters, and shows them in the
 * special-box rewards popup when taken.
 */
namespace Gun.PvP {
    public class PvPBoostChestReward : PvPPromotionReward {
        private const int NUM_BOOST_TYPES = 2;
        /// <summary>
        /// The base receives the total item count across both boost types, so amount 3 passes 6 to
        /// the base and adds 3 of each.
        /// </summary>
        public PvPBoostChestReward(int amount = 0) : base(NUM_BOOST_TYPES * amount) {
            aspectRatio = 1.21f;
            iconName = "boostpack";
            iconAspectRatio = aspectRatio;
            rewardsPack.AddGear(EquipmentManager.Instance.MedkitItem, amount);
            rewardsPack.AddGear(EquipmentManager.Instance.SpotterItem, amount);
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
