/*
 * Medkit boost: collecting it activates the medkit, logs the medkit gear name as a used powerup,
 * and grants a brief immortality.
 */
using UnityEngine;

namespace Gun.PvP
{
    public class PvPBoostHealth : PvPBoostItem
    {	
		//---------------myMethods-----------------
		
		private void Start()
		{
			LifeTime = PvPConstants.Boosts.DEFAULT_LIFE_TIME;
		}

		public override void OnItemCollected()
		{
		    Evt.Dispatch("activate_medkit");
		    Evt<string>.Dispatch("GameAnalytics.PowerupUsed", EquipmentManager.Instance.MedkitItem.gearName);
			// Grants the 3-second immortality only when the player isn't already immortal.
			if (!PvPSniperMission.holder.CurrentPlayer.Immortal)
			{
				Evt<int>.Dispatch(PvPBoostImmortality.Events.IMMORTALITY_TAKEN, PvPConstants.Boosts.MEDKIT_IMMORTALITY_DURATION);
			}
		}

        public override bool CanBeTaken()
        {
            return true;
        }
	}
}
