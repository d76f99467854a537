/*
 * Grants hard currency: the pack carries the amount only for display, and taking it adds the
 * amount straight to the saved balance.
 */
namespace Gun.PvP {
    public class PvPEaglePromoReward : PvPPromotionReward {
        public PvPEaglePromoReward(int amount = 0) : base(amount) {
            aspectRatio = 1f;
            iconAspectRatio = aspectRatio;
            iconName = "Pile_of_Eagles";
            rewardsPack.HardCurrency = amount;
        }

        public override void TakeReward() {
            UserPreferences.HardCurrency += amount;
        }
    }
}
