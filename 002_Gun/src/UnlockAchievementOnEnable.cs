/*
 * Unlocks the configured achievement in Start, so once per component lifetime.
 */
using UnityEngine;

public class UnlockAchievementOnEnable : MonoBehaviour 
{
	public AchievementManager.AchievementKeys achievement;

	void Start()
	{
		AchievementManager.UnlockAchievement(achievement, false);
	}
}
