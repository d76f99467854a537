/*
 * Infinite-ammo boost: turns on infinite ammo for the player weapon, shows its icon and logs
 * analytics, then turns the ammo off after ten seconds through a delayed call.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostInfiniteAmmo : PvPBoostItem
    {
        //---------------myMethods-----------------

        public override void OnItemCollected()
        {
            Evt.Dispatch("PlayerWeapon.EnableInfiniteAmmo");
            Evt<Sprite>.Dispatch(PvPBoostIndicator.Events.SHOW_INDICATOR, this.ico);
            Evt<string>.Dispatch("GameAnalytics.PowerupUsed", "infiniteAmmo");
            // This is the same ten seconds that the indicator icon stays visible.
            UnityHelpers.Delayed.Call(10f, () => Evt.Dispatch("PlayerWeapon.DisableInfiniteAmmo"));
        }

        public override bool CanBeTaken()
        {
            return true;
        }
    }
}
