/*
 * Coin boost that adds 500 soft currency to the saved balance and reports the same 500 to
 * analytics; it is always collectible.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostSoftCurrency : PvPBoostItem
    {
        //---------------myMethods-----------------

        public override void OnItemCollected()
        {
            UserPreferences.SoftCurrency += 500;
            Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "pvpCoinsShotDown", 500, 0);
        }

        public override bool CanBeTaken()
        {
            return true;
        }


    }
}
