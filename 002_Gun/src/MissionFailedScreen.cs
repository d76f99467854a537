/*
 * Runs the mission-failed screen. Start shows the current mission set and mission name,
 * MissionFailedAnimStarted pays the reward and stores completion, and MissionFailedAnimFinish
 * unlocks the buttons and dispatches the stored values to the counters. The finish step only reads
 * reward and completion, so MissionFailedAnimStarted must run first or both stay zero.
 */
using UnityEngine;

public class MissionFailedScreen : MonoBehaviour
{
	public struct Events
	{
		public const string MISSION_FINISHED_ANIM_END = "MissionFailedScreen.MISSION_FINISHED_ANIM_END";
	}

	public UILabel missionNameLabel;
	[SerializeField]
	private GameObject _quitBtn;
	[SerializeField]
	private GameObject _upgradeBtn;
	[SerializeField]
	private GameObject _retryBtn;

	private int reward;
	private int completion;

	private void Start()
	{
		// Add mission name to screen
		var mission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
		missionNameLabel.text = Localization.Get(mission.missionSet.missionNameLocalizationKey) + " / " + mission.LocalizedName.ToUpper();
	}

	public void MissionFailedAnimStarted()
	{
		Time.timeScale = 1;

		// AWARD SC BONUS
		reward = ScoreManager.Instance.KillCount * UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionSet.rewardForKillsInMissions + DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
		// Capped at 99 so a failed run never displays full completion; a completion of 100 shows
		// as 99 and fills to 0.99.
		completion = Mathf.Min(ScoreManager.Instance.LevelCompletion(), 99);
		UserPreferences.SoftCurrency += reward;
		Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "missionFailedBonus", reward, 0);
	}

	public void MissionFailedAnimFinish()
	{
		Debug.Log("+++ MissionFailedScreen.MissionFailedAnimFinish");

		// SHOW INTERSTITIAL
		AdVedioCallBack.Instance.ShowDelayFullScreen("12");
		AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.Icon1);
		Evt.Dispatch(Events.MISSION_FINISHED_ANIM_END);
		// The button colliders are switched on only here, after the animation has finished.
		_quitBtn.GetComponent<BoxCollider>().enabled = true;
		_upgradeBtn.GetComponent<BoxCollider>().enabled = true;
		_retryBtn.GetComponent<BoxCollider>().enabled = true;
		Evt<float, float, float, float>.Dispatch("MissionFailed.CountCoins", 0.0f, (float)reward, 1.0f, 0.02f);
		Evt<float, float, float, float>.Dispatch("MissionFailed.CountProcent", 0.0f, (float)completion, 1.0f, 0.02f);
		Evt<float, float, float>.Dispatch("MissionFailed.Fill", 0.0f, completion / 100f, 1.0f);

		// Hide the Retry and Upgrade buttons for sniper PvP missions
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			// Deactivated after the colliders were enabled above, so for sniper PvP only Quit
			// stays usable.
			_retryBtn.SetActive(false);
			_upgradeBtn.SetActive(false);
		}
	}
}
