/*
 * Holds one PvP rank's serializable data and derives display strings and a combined reward pack
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gun.PvP {
    [System.Serializable]
    public class PvPRank {
        public int ID;
        public string name;
        public string rankBadge;
        public int req;
        public List<PvPPromotionReward> promotionRewards = new List<PvPPromotionReward>();
        public RewardsController.Type promotionRewardsBox = RewardsController.Type.specialBox;

        public int goldPerMatch;
        public int eaglePerMatch;
        public int[] pointsPerPlaces;
        public Color color;

        public string LocalizedName {
            get {
                string[] words = name.Split(' ');
                // The name needs at least two space-separated words, so "Sergeant 2" returns the
                // uppercased localization of "Sergeant" followed by " 2".
                return Localization.Get(words[0]).ToUpper() + " " + words[1];
            }
        }

        public string RankNumber {
            get {
                string[] words = name.Split(' ');
                return words[1];
            }
        }

        public string HexColor {
            // Wraps the six-digit RGB hex in brackets, so pure red gives "[FF0000]".
            get { return "[" + ColorUtility.ToHtmlStringRGB(color) + "]"; }
        }

        /// <summary>
        /// Merges every reward's goods into a fresh pack, and an empty reward list yields an empty
        /// pack.
        /// </summary>
        public VirtualGoodsPack GetMergedRewards() {
            VirtualGoodsPack pack = new VirtualGoodsPack();
            foreach (PvPPromotionReward reward in promotionRewards) {
                pack.MergeGoodsFrom(reward.GetRewardGoods());
            }
            return pack;
        }
    }
}
