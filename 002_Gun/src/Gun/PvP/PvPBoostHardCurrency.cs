/*
 * Boost pickup that adds one hard currency to the saved balance and reports the bonus to
 * analytics; it is always collectible.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostHardCurrency : PvPBoostItem
    {	
		//---------------myMethods-----------------

		public override void OnItemCollected()
		{
			UserPreferences.HardCurrency++;
			Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "pvpEaglesShotDown", 0, 1);
		}

        public override bool CanBeTaken()
        {
            return true;
        }


	}
}
