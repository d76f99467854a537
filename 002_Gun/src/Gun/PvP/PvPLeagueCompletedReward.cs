/*
 * Labels a rank frame with the colour-tagged rank name, followed by the localized word for
 * completed.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPLeagueCompletedReward : PvPNewLeagueProgressReward
    {
        public override void SetRank(PvPRank rank)
        {
            base.SetRank(rank);
            rankName.text = "[FFBD0A]" + rank.LocalizedName + "[-] " + Localization.Get("Completed", true);
        }
    }
}
