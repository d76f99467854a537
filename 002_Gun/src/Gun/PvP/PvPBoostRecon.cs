/*
 * Spotter boost: shows every enemy health bar, displays its icon and logs analytics, then hides
 * the health bars again after ten seconds.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostRecon : PvPBoostItem
    {
        //---------------myMethods-----------------

        public override void OnItemCollected()
        {
            Evt.Dispatch("EnemyHealthBar.ShowAllHealthbars");
            Evt<Sprite>.Dispatch(PvPBoostIndicator.Events.SHOW_INDICATOR, this.ico);
            Evt<string>.Dispatch("GameAnalytics.PowerupUsed", "spotter");
            // This matches the indicator's ten-second display.
            UnityHelpers.Delayed.Call(10f, () => Evt.Dispatch("EnemyHealthBar.HideAllHealthbars"));
        }

        public override bool CanBeTaken()
        {
            return true;
        }


    }
}
