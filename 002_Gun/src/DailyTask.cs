/*
 * Base for a daily task whose progress and claimed flag persist in ObscuredPrefs under keys each
 * subclass supplies. Writing CurrentStep clamps, saves and raises events. Reaching the goal fires
 * the completion events once and unregisters the subclass's increment listeners. ClaimReward pays
 * out once per completed, unclaimed task.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public abstract class DailyTask
{
    public abstract string CurrentStepPrefsKey { get; }
    public abstract string IsClaimedPrefsKey { get; }

    public const string taskCompletedEvent = "DailyTask.onTaskCompleted";

    protected DailyTask(int id, TaskReward reward, UIButtonDelegate.UIDelegate onGoButtonClicked = null)
    {
        Id = id;
        Reward = reward;
        OnGoButtonClicked = onGoButtonClicked;
    }

    public UIButtonDelegate.UIDelegate OnGoButtonClicked { get; private set; }

	public int Id { get; private set; }
	
	public string AnalyticsName { get { return GetType().Name + "_" + StepsToComplete; } }

	public TaskReward Reward { get; private set; }
	
	public int CurrentStep { 
		get {
			return ObscuredPrefs.GetInt(CurrentStepPrefsKey, 0);
		} 

		set {
			// Completion is checked before the write, so the completion events fire only on the
			// transition; the status event fires on every write.
			var isToComplete = !IsCompleted;
			ObscuredPrefs.SetInt(CurrentStepPrefsKey, Mathf.Clamp(value, 0, StepsToComplete));
           	ObscuredPrefs.Save();

			if (IsCompleted) {
				if (isToComplete) {
                    Evt<string>.Dispatch("GameAnalytics.DailyTaskCompleted", AnalyticsName);
					Evt<DailyTask>.Dispatch(taskCompletedEvent, this);
				}
				UnregisterIncrementEvents();
			}

			Evt<DailyTask>.Dispatch("DailyTask.TaskStatusChanged", this);
		}
	}

	public abstract void RegisterIncrementEvents();

	public abstract void UnregisterIncrementEvents();
	
	public bool IsClaimed { 
		get {
			return ObscuredPrefs.GetBool(IsClaimedPrefsKey, false);
		} 
		
		// Does not save; ClaimReward saves right after setting it.
		set {
			ObscuredPrefs.SetBool(IsClaimedPrefsKey, value);
		}
	}

	public int StepsToComplete { get; set; }
	
	public string Description { get; set; }

	/// <summary>
	/// 3 of 5 steps gives 0.6; a non-positive goal gives 0.
	/// </summary>
	public float Progress { 
		get {
			if (StepsToComplete <= 0) {
				return 0f;
			}

			return Mathf.Clamp01(CurrentStep/(float)StepsToComplete);
		}
	}

	public bool IsCompleted {
		// With StepsToComplete 0 or less, the task counts as completed from the start.
		get { return CurrentStep >= StepsToComplete; }
	}

	/// <summary>
	/// Setting false drops progress to one step short of the goal.
	/// </summary>
	public void ForceComplete(bool value) {
		if (IsCompleted != value) {
			if (value) {
				CurrentStep = StepsToComplete;
			} else {
				CurrentStep = StepsToComplete - 1;
			}
		}
    }

	public virtual void ClaimReward() {
		if (IsCompleted && !IsClaimed) {
			Reward.Claim(AnalyticsName);
			IsClaimed = true;
            ObscuredPrefs.Save();
        }
    }
}
