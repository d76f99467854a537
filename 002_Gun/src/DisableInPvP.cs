/*
 * Hides its GameObject in Awake when the current mission's type is pvp_sniper.
 */
using UnityEngine;

public class DisableInPvP : MonoBehaviour {

	void Awake ()
	{
		if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			gameObject.SetActive(false);
		}
	}
}
