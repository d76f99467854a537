/*
 * Shows the running survival score for a kill task in challenge survival or weapon trial mode.
 * Otherwise it deactivates itself, and it also does so when the main task is not a TaskKill with
 * finishImmediately set.
 */
using UnityEngine;
using UnityHelpers;

public class SurvivalTaskProgress : MonoBehaviour 
{
	private TaskKill killTask;
	public UIText taskProgress;

	void Start() 
	{
		if(MonoSingleton<ChallengeBalance>.instance.IsInChallengeMode &&
		   MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			killTask = MonoSingleton<ChallengeBalance>.instance.mainTask as TaskKill;
			if(killTask != null && killTask.finishImmediately)
			{
				return;
			}
		}

		gameObject.SetActive(false);
	}

	void Update()
	{
		UpdateDisplayedTask();
	}

	private void UpdateDisplayedTask()
	{
		int scorePerKill = MonoSingleton<ChallengeBalance>.instance.currentSet.survivalRewardForKills;
		if(killTask != null)
		{
			// Added to the score as a flat bonus: the headshot bonus times the headshot kill
			// count.
			float multiplier = DailyChallengeController.headshotBonus * ScoreManager.Instance.headshotKillCount;
			if(killTask.IsDone())
			{
				// Once the task is done, its target amount replaces the live count; for example,
				// amount 20, 5 points per kill and a bonus of 10 give "110".
				taskProgress.text = (killTask.amount * scorePerKill + multiplier).ToString();
			}
			else 
			{
				taskProgress.text = (killTask.GetAmount() * scorePerKill + multiplier).ToString();
			}
		}
	}
}
