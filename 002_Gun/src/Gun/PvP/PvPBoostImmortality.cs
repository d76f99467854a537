/*
 * Immortality boost: collecting it grants DURATION seconds of immortality through an event, shows
 * its icon and logs analytics.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostImmortality : PvPBoostItem
    {
        //---------------myMethods-----------------

        public override void OnItemCollected()
        {
            Evt<int>.Dispatch(PvPBoostImmortality.Events.IMMORTALITY_TAKEN, PvPConstants.Boosts.DURATION);
            Evt<Sprite>.Dispatch(PvPBoostIndicator.Events.SHOW_INDICATOR, this.ico);
            Evt<string>.Dispatch("GameAnalytics.PowerupUsed", "immortality");
        }

        public override bool CanBeTaken()
        {
            // While the player is already immortal, PvPBoostManager ignores a shot on this item,
            // and the item stays in the scene.
            if (PvPSniperMission.holder.CurrentPlayer.Immortal)
            {
                return false;
            }
            return true;
        }

        #region events

        public struct Events
        {
            public const string IMMORTALITY_TAKEN = "PvPBoostImmortality";
        }

        #endregion
    }
}
