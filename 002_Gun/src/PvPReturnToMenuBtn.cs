/*
 * Sets up the attached button so a press starts the PvP sniper challenge mission from the
 * persistent mission list, passing that mission's own mission set.
 */
using UnityEngine;
using UnityHelpers;
using Gun.Map;

public class PvPReturnToMenuBtn : MonoBehaviour {
	UIButtonDelegate playButton;

	// Use this for initialization
	void Start() {
		playButton = GetComponent<UIButtonDelegate>();
		playButton.onClickHandler = ButtonPressed;
	}

	void ButtonPressed() {
		MissionView.PlayMission(MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetPvPSniperChallengeMission(), MonoSingleton<PersistentAssets>.instance.allWorldsMissions.GetPvPSniperChallengeMission().missionSet);
	}
}
