/*
 * Hides its GameObject at Start unless the current mission is a PvP sniper mission.
 */
using UnityEngine;

public class OnlyInPVP : MonoBehaviour {
	private void Start() {
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper) {
			gameObject.SetActive(false);
		}
	}
}
