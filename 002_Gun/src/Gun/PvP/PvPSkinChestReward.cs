/*
 * Describes a skin chest reward by its icon and aspect ratio; taking it only logs an error and
 * grants nothing.
 */
using UnityEngine;

namespace Gun.PvP {
    public class PvPSkinChestReward : PvPPromotionReward {
        public PvPSkinChestReward(int amount = 0) : base(amount) {
            aspectRatio = 1.21f;
            iconName = "gamecenter_icon";
            iconAspectRatio = aspectRatio;
        }

        public override void TakeReward() {
            Debug.LogError("SkinChest has not been implemented yet. Expect it in future");
        }
    }
}
