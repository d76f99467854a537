/*
 * Builds a weapon chest reward that holds one randomly drawn weapon, or four random stacks of
 * boosts when no weapon comes back, and shows the pack in the weapon-box rewards popup when taken.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gun.PvP {
    public class PvPWeaponChestReward : PvPPromotionReward {
        public PvPWeaponChestReward(int amount = 0) : base(amount) {
            aspectRatio = 1.21f;
            iconName = "pack_hit_tec_mini";
            iconAspectRatio = aspectRatio;
            // The weapons drawn so far are passed to the crate draw, and each weapon drawn here is
            // added to that list afterwards.
            WeaponItem weapon = EquipmentManager.Instance.GetRandomWeaponForCrate(0, s_drawnWeapons) as WeaponItem;
            if (weapon == null || Random.value >= 1f)
            {
                int[] amounts = new int[] { 1, 2, 3 };
                int[] amountsWeights = new int[] { 50, 5, 1 };
                // Each boost type gets its own weighted draw, so an index of 0, 1 or 2 from the
                // weights 50, 5, 1 gives 1, 2 or 3 items.
                int numBoosts = amounts[RewardsController.GetRandomReward(amountsWeights)];
                rewardsPack.AddGear(EquipmentManager.Instance.AdrenalineItem, numBoosts);
                numBoosts = amounts[RewardsController.GetRandomReward(amountsWeights)];
                rewardsPack.AddGear(EquipmentManager.Instance.GrenadeItem, numBoosts);
                numBoosts = amounts[RewardsController.GetRandomReward(amountsWeights)];
                rewardsPack.AddGear(EquipmentManager.Instance.MedkitItem, numBoosts);
                numBoosts = amounts[RewardsController.GetRandomReward(amountsWeights)];
                rewardsPack.AddGear(EquipmentManager.Instance.SpotterItem, numBoosts);
            } else {
                if (s_drawnWeapons == null) {
                    s_drawnWeapons = new List<WeaponItem>() { weapon };
                } else {
                    s_drawnWeapons.Add(weapon);
                }

                rewardsPack.AddGear(weapon, 1);
            }
        }

        public override void TakeReward() {
            PopupLoader.Instance.UnloadPopup<RewardsController>();
            PopupLoader.PopupDelegate<RewardsController> callback = delegate(RewardsController rewardsController) {
                rewardsController.SetCustomRewards(rewardsPack);
                rewardsController.Show(RewardsController.Type.weaponBox);
            };
            PopupLoader.Instance.GetPopup(callback);
        }

        /// <summary>
        /// Because it is static, the record of drawn weapons is shared by every instance of this
        /// class and outlives each chest; it is created on the first draw.
        /// </summary>
        private static List<WeaponItem> s_drawnWeapons;
    }
}
