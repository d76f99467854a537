/*
 * Leaves a mission for the main menu: shooting-range missions dispatch ExitToMainMenuClicked and
 * go through the scene loader. Other missions dispatch it, refresh the last results and exit with
 * true, unless challengeFinishedExit is set, which exits with false and does neither.
 */
using UnityEngine;
using UnityHelpers;

public class ExitToMainMenuButton : MonoBehaviour
{
	public bool challengeFinishedExit;

	private void OnClick()
	{
		ChallengeMission currentMission = ChallengeBalance.instance.currentMission;

		if (currentMission.missionType == ChallengeMission.Type.shootingRange)
		{
			Evt.Dispatch("ExitToMainMenuClicked", currentMission);
			SceneLoader.Instance.LoadMainMenu("shootingRange", true);
		}
		else
		{
			if (!challengeFinishedExit)
			{
				Evt.Dispatch("ExitToMainMenuClicked", currentMission);

				ScoreManager.Instance.RefreshLastResults();

				MonoSingleton<PlayerManager>.instance.ExitToMainMenu(true);
			}
			else
			{
				MonoSingleton<PlayerManager>.instance.ExitToMainMenu(false);
			}
		}
	}
}
