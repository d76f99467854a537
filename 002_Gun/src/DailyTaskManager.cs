/*
 * Builds and tracks a daily list of player tasks, with a final CompleteAllTasksDailyTask that is
 * given the count of the others, and picks the coin, hard-currency and weekly virtual-goods
 * rewards they pay. Refresh is the entry point, and most properties call it. When the stored day
 * differs from today, it rolls the weekly counters, deletes the previous list's stored keys and
 * generates a new list from a date-seeded generator. Swapped tasks are saved per day, so a
 * regeneration on the same day reapplies them by position. The pref keys of the current tasks are
 * recorded so the next rollover can delete them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyTaskManager : MonoBehaviour
{
    /// <summary>
    /// Serialized reward setup for one week: an end-of-week pack and per-day packs. Null or empty
    /// packs fall back to UserPreferences soft-currency amounts.
    /// </summary>
    [Serializable]
    class WholeWeekRewards
    {
        public VirtualGoodsPack weekReward = null;
        public VirtualGoodsPack[] dailyRewards = null;
    }

	/// <summary>
	/// Format of the stored CurrentDay string. Refresh spots a new local day by comparing two of
	/// these strings.
	/// </summary>
	public const string dateFormat = "dd-MM-yyyy";
	/// <summary>
	/// Separators for the stored strings: ';' between entries (and between keys in TasksPrefsKeys),
	/// and '^' between the fields of one skipped-task entry.
	/// </summary>
	public static char[] tasksSeparator = new char[]{';'};
	public static char[] parameterSeparator = new char[]{'^'};
	
	[SerializeField]
	private WholeWeekRewards[] _WeeklyRewards;
	[Header("After Weekly Rewards schedule is over default\ntemplate will be repeated over and over again")]
	[SerializeField]
	private WholeWeekRewards[] _WeeklyRewardsDefaultTemplate;
	/// <summary>
	/// Size of the per-day reward array. Refresh starts a new week only when
	/// DaysCompletedForWeeklyReward is above this, so the day at index 6 is paid with the week
	/// reward.
	/// </summary>
	public const int daysRequiredToClaimWeeklyReward = 6;

    public struct Events
    {
        public const string FORCE_REFRESH = "DailyTaskManager.FORCE_REFRESH";
    }

	/// <summary>
	/// Static, so it outlives any one instance. It becomes true once GenerateNewTasks has built a
	/// list; it then makes Refresh skip regeneration on the same day and turns Reset into a no-op.
	/// </summary>
	static bool generated = false;
	/// <summary>
	/// An empty string doubles as "not loaded yet", so a stored empty value is re-read from
	/// ObscuredPrefs on every access.
	/// </summary>
	static string _tasksPrefsKeys = string.Empty;
	
	public static DailyTaskManager Instance { get; private set; }
	public static bool HaveNotSeenNewTasks = false;

	public static TaskReward FirstDayDailyTaskReward { get; private set; }
	public static TaskReward ShareDailyTaskReward { get; private set; }
	public static TaskReward DailyTaskReward { get; private set; }
	/// <summary>
	/// DayCompletedReward pays the final all-tasks task and is picked in DefineRewards by
	/// CurrDayIndex. WeekCompletedReward is the current week's end pack.
	/// </summary>
	public static VirtualGoodsTaskReward DayCompletedReward { get; private set; }	public static VirtualGoodsTaskReward WeekCompletedReward { get; private set; }
	/// <summary>
	/// Id source for new tasks. It is reset to 0 on each generation, advanced through ref by the
	/// tutorial task builder, and pre-incremented for the final task.
	/// </summary>
	int nextTaskIndex;
	/// <summary>
	/// Seeded only from the date in GenerateNewTasks. ChangeTaskAndAnimate keeps drawing from the
	/// same instance afterwards.
	/// </summary>
	System.Random rng;

    /// <summary>
    /// Caches filled by GetCurrWeeklyReward and GetCurrWeekDailyRewards. NullRewards clears them so
    /// each generation rebuilds them for the current week.
    /// </summary>
    VirtualGoodsTaskReward _currWeeklyReward = null;
    VirtualGoodsTaskReward [] _currWeekDailyRewards = null;

    #region Properties
    /// <summary>
    /// Number of daily tasks that user has completed.
    /// </summary>
    public int TasksCompleted
    {
        get
        {
            int result = 0;

            // Refresh runs first, so a day change regenerates the list before counting. The count
            // includes the final all-tasks entry once that entry is completed.
            Refresh();

            for (int i = 0; i < CurrentTasks.Count; ++i)
            {
                if (CurrentTasks [i].IsCompleted)
                    ++result;
            }
            
            return result;
        }
    }

    /// <summary>
    /// Same as TaskCompleted but in 0-100 integer range.
    /// </summary>
    public int TasksCompletedPercent
    {
        get
        {
            Refresh();

            // Divides by Count-1 because the last entry is the all-tasks task. With 5 ordinary
            // tasks and 3 completed, 3/5 = 0.6 gives 60. The clamp caps it at 99 until every
            // entry, the final one included, is complete.
            int result = Mathf.RoundToInt( Mathf.Clamp01( (float)TasksCompleted / (float)(Instance.CurrentTasks.Count-1) ) * 100f );

            return Mathf.Clamp(result, 0, Instance.HasCompletedAllTasks == true ? 100 : 99);
        }
    }

    /// <summary>
    /// Same as TaskCompleted but in 0.0 - 1.0 float range.
    /// </summary>
    public float TasksCompletedFraction
    {
        get
        {
            Refresh();

            // Same ratio as the percent, e.g. 3 of 5 ordinary tasks gives 0.6. It stays at most
            // 0.99 until HasCompletedAllTasks is true.
            float result = Mathf.Clamp01( (float)TasksCompleted / (float)(Instance.CurrentTasks.Count-1) );
            return Mathf.Clamp(result, 0, Instance.HasCompletedAllTasks == true ? 1f : 0.99f);
        }
    }

    /// <summary>
    /// Number of unclaimed daily task rewards the user has.
    /// </summary>
    public int TasksToClaim
    {
        get
        {
            int result = 0;

            Refresh();

            for (int i = 0; i < CurrentTasks.Count; ++i)
            {
                if (CurrentTasks [i].IsCompleted && !CurrentTasks [i].IsClaimed)
                    ++result;
            }

            return result;
        }
    }

    public bool HasCompletedAllTasks
    {
        get
        { 
            Refresh();

            for (int i = 0; i < CurrentTasks.Count; ++i)
            {
                // The final all-tasks entry is in the list too, so this returns true only once
                // that entry is completed as well.
                if (!CurrentTasks [i].IsCompleted)
                    return false;
            }

            return true;
        }
    }

    public bool HasUnclaimedTask
    {
        get
        { 
            Refresh();

            for (int i = 0; i < CurrentTasks.Count; ++i)
            {
                if (CurrentTasks [i].IsCompleted && !CurrentTasks [i].IsClaimed)
                    return true;
            }

            return false;
        }
    }

	public static string TasksPrefsKeys
	{
		get
		{
			if (_tasksPrefsKeys == string.Empty) _tasksPrefsKeys = ObscuredPrefs.GetString("NoSyncDailyTaskManager.TasksKeys", string.Empty);
			return _tasksPrefsKeys;
		}
		private set
		{
			// Loads the cache first so the comparison is against the stored value. An unchanged
			// value then skips the write.
			if (_tasksPrefsKeys == string.Empty) _tasksPrefsKeys = TasksPrefsKeys;
			if (value == _tasksPrefsKeys) return;
			ObscuredPrefs.SetString("NoSyncDailyTaskManager.TasksKeys", value);	
			_tasksPrefsKeys = value;
		}
	}
	
	static string _currentDay = string.Empty;
	static string CurrentDay
	{
		get
		{
			// Kept in Galnovia.PersistentData rather than ObscuredPrefs, with the same
			// empty-means-unloaded cache as TasksPrefsKeys.
			if (_currentDay == string.Empty) _currentDay = Galnovia.PersistentData.GetString("NoSyncDailyTaskManager.CurrentDay", string.Empty);
			return _currentDay;
		}
		set
		{
			if (_currentDay == string.Empty) _currentDay = CurrentDay;
			if (value == _currentDay) return;
            Galnovia.PersistentData.SetString("NoSyncDailyTaskManager.CurrentDay", value, true);	
			_currentDay = value;
		}
	}
	
	public static void Reset()
	{
		// Clears stored progress only while no list has been generated since launch. Emptying
		// CurrentDay makes the next Refresh treat today as a new day.
		if (generated) return;
		
		ClearOldTasksPrefs();
		
		CurrentDay = string.Empty;
        DaysCompletedForWeeklyReward = 0;
        DailyTasksWeeksCompleted = 0;
        IsCurrentDayComplete = false;
	}

	string _skippedTasks = string.Empty;
	public string SkippedTasks
	{
		get
		{
			// The key includes CurrentDay, so each day has its own swap list. GenerateNewTasks
			// clears this cache after changing the day, so the next read uses the new key.
			if (_skippedTasks == string.Empty) _skippedTasks = ObscuredPrefs.GetString("NoSyncDailyTaskManager.SkippedTasks_" + CurrentDay, string.Empty);
			return _skippedTasks;
		}
		set
		{
			if (_skippedTasks == string.Empty) _skippedTasks = SkippedTasks;
			if (value == _skippedTasks) return;
			ObscuredPrefs.SetString("NoSyncDailyTaskManager.SkippedTasks_" + CurrentDay, value);
			_skippedTasks = value;
		}
	}
	
	static string TutorialDay
	{
		get
		{
			// Day on which tutorial tasks were issued. While it equals CurrentDay,
			// GenerateNewTasks keeps issuing tutorial tasks even after the tutorial is passed.
			return Galnovia.PersistentData.GetString("NoSyncDailyTaskManager.TutorialDay", string.Empty);
		}
		set
		{
            Galnovia.PersistentData.SetString("NoSyncDailyTaskManager.TutorialDay", value, true);	
		}
	}

	/// <summary>
	/// Clearing the stored day lets a later generation on the same day pick random tasks, provided
	/// the tutorial is passed.
	/// </summary>
	public static void SkipTutorialDay()
	{
		// Writes through the same store that TutorialDay reads.
		TutorialDay = string.Empty;	
	}

	/// <summary>
	/// Ordinary tasks in generation order, followed by CompleteAllTasksDailyTask as the last entry.
	/// RestoreTask and ChangeTaskAndAnimate address entries by position.
	/// </summary>
	public List<DailyTask> CurrentTasks { get; private set; }
	public CompleteAllTasksDailyTask CompleteAllTasksDailyTask { get; private set; }

	public static int DaysCompletedForWeeklyReward {
		get {
            return Galnovia.PersistentData.GetInt("NoSyncDailyTaskManager.DaysCompletedForWeeklyReward", 0);
		}
		set {
            Galnovia.PersistentData.SetInt("NoSyncDailyTaskManager.DaysCompletedForWeeklyReward", value, true);
		}
	}

    public static bool IsCurrentDayComplete
    {
        get
        {
            // Kept in ObscuredPrefs, unlike the day and week counters. Refresh sets it back to
            // false on every new day.
            return ObscuredPrefs.GetBool("NoSyncDailyTaskManager_IsCurrentDayComplete", false);
        }
        set
        {
            ObscuredPrefs.SetBool("NoSyncDailyTaskManager_IsCurrentDayComplete", value);
        }
    }

    /// <summary>
    /// Do not save this result to a local variable.
    /// </summary>
    public static int CurrDayIndex
    {
        get
        {
            // With a counter of 3, a completed current day gives 2 and an incomplete one gives 3.
            // Both inputs are re-read from storage on each access.
            int result = DaysCompletedForWeeklyReward;

            if (IsCurrentDayComplete && result > 0)
                result --;

            return result;
        }
    }

	public static int DailyTasksWeeksCompleted {
		get {
            return Galnovia.PersistentData.GetInt("NoSyncDailyTaskManager_WeeksCompleted", 0);
		}
		set {
            Galnovia.PersistentData.SetInt("NoSyncDailyTaskManager_WeeksCompleted", value, true);
		}
	}

	public static bool CanClaimAllTasksCompletedReward
	{
		// Null-checked so it can be polled before Start or before generation, returning false in
		// those cases.
		get { return Instance != null && Instance.CompleteAllTasksDailyTask != null && Instance.CompleteAllTasksDailyTask.IsCompleted && !Instance.CompleteAllTasksDailyTask.IsClaimed; }
	}

	public static int GetTasksTimeLeft()
	{
        // Seconds until the next local midnight, taken from tomorrow's date at 00:00 with now's
        // Kind. At 23:00:00 this returns 3600.
        DateTime now = DateTime.Now;
        DateTime nextDay = now.AddDays(1);
        nextDay = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0, 0, now.Kind);

        TimeSpan left = nextDay.Subtract(now);
        return (int)left.TotalSeconds;
	}
	#endregion

	#region Initialization
	void Start()
	{
		// Instance is set in Start, so static members that dereference it need Start to have run.
		// Tasks are built by Initialize or by any property that calls Refresh.
		Instance = this;

        EvtBase<EvtDelegate>.Register("DailyTaskManager.FORCE_REFRESH", OnForceRefresh);
	}
	
	void OnDestroy()
	{
		// Stops the tasks' listeners before dropping the instance. NullRewards clears the static
		// reward references, which the next generation rebuilds.
		UnregisterEvents();
		Instance = null;
		NullRewards();

        EvtBase<EvtDelegate>.Unregister("DailyTaskManager.FORCE_REFRESH", OnForceRefresh);
	}
	
	public void Initialize()
	{
		Refresh();
	}
	
	public void Refresh()
	{
		// A new day triggers regeneration only once the tutorial is passed. Before that, the
		// generated flag limits the list to one build per launch.
		string today = DateTime.Now.ToString(dateFormat);
		
		if (CurrentDay != today && TutorialManager.TutorialPassed())
		{
			// Week rollover: with a threshold of 6, a counter of 7 resets to 0 and
			// DailyTasksWeeksCompleted goes up by one.
			if (DaysCompletedForWeeklyReward > daysRequiredToClaimWeeklyReward) 
			{
				DaysCompletedForWeeklyReward = 0;
                DailyTasksWeeksCompleted ++;
			}
            IsCurrentDayComplete = false;
			// Deletes the progress and claimed keys of the previous list before the new list saves
			// its own keys.
			ClearOldTasksPrefs();
			GenerateNewTasks();
			HaveNotSeenNewTasks = true;
		}
		else if (!generated)
			GenerateNewTasks();
    }
	
	void GenerateNewTasks() 
	{
		DateTime now = DateTime.Now;
		nextTaskIndex = 0;
		// The seed depends only on the date, so each generation on a given day draws the same
		// amounts and picks in the same order.
		rng = new System.Random (now.Year + now.Month + now.Day);

		// Detaches the old tasks from their increment events before the list is replaced, so they
		// stop receiving them.
		UnregisterEvents();
		
		CurrentTasks = new List<DailyTask>();
		// Writing CurrentDay marks today as handled for Refresh. Emptying the skipped-task cache
		// makes it reload under today's key.
		CurrentDay = now.ToString(dateFormat);
		_skippedTasks = string.Empty;

        // Rewards must exist before tasks are built, because the task constructors receive them.
        DefineRewards();
		
		if (TutorialManager.TutorialPassed() && TutorialDay != CurrentDay) 
		{
			AddRandomTasks(5);	
			
		}
		else 
		{
			TutorialDay = CurrentDay;	
			AddTutorialTasks();
		}
		
		// Created before being appended, so it receives the number of ordinary tasks. The ++ gives
		// it the next id after those already used.
		CompleteAllTasksDailyTask = new CompleteAllTasksDailyTask(++nextTaskIndex, DayCompletedReward, CurrentTasks.Count);
		
		// Set before LoadSkippedTasks because each restore goes through RestoreTask, which calls
		// Refresh. With generated true and CurrentDay already today, that Refresh does nothing
		// instead of regenerating.
		generated = true;

		// Reapplies today's saved swaps by position over the regenerated list.
		LoadSkippedTasks();
		
		CurrentTasks.Add(CompleteAllTasksDailyTask);
		
		// Only incomplete tasks subscribe to increment events. The completion event shows a popup.
		RegisterEvents();
		
		// Records this list's pref keys so the next day's ClearOldTasksPrefs can delete them.
		SavePrefsKeysOfCurrentTasks();
	}
	#endregion
	
	/// <summary>
	/// Serializes the whole current list, not only swapped entries, as e.g.
	/// ';3^KnifeKillDailyTask^4;' per task. For the two weapon variants, '_SNIPER_RIFLE' or
	/// '_ASSAULT_RIFLE' is appended to the type name so SetSkippedDailyTask can tell them apart.
	/// </summary>
	void SaveSkippedTasks()
	{
		StringBuilder builder = new StringBuilder();
		if (CurrentTasks != null) for (int i = 0; i < CurrentTasks.Count; i++)
			{
				builder.Append(tasksSeparator);
				builder.Append(CurrentTasks[i].Id);
				builder.Append(parameterSeparator);
				builder.Append(CurrentTasks[i].GetType().Name);
				if (CurrentTasks[i] is SpecificKillEnemiesDailyTask)
				{
					builder.Append("_");
					if ((CurrentTasks[i] as SpecificKillEnemiesDailyTask).WeaponType == GearItem.GearItemCategory.SNIPER_RIFLE) builder.Append(GearItem.GearItemCategory.SNIPER_RIFLE);
					else if ((CurrentTasks[i] as SpecificKillEnemiesDailyTask).WeaponType == GearItem.GearItemCategory.ASSAULT_RIFLE) builder.Append(GearItem.GearItemCategory.ASSAULT_RIFLE);
				}
				builder.Append(parameterSeparator);
				builder.Append(CurrentTasks[i].StepsToComplete);
				builder.Append(tasksSeparator);
			}

		SkippedTasks = builder.ToString();
	}

	void LoadSkippedTasks()
	{
		// RemoveEmptyEntries drops the empty pieces between back-to-back ';', leaving one
		// 'id^type^steps' piece per entry.
		string[] tasks = SkippedTasks.Split(tasksSeparator, StringSplitOptions.RemoveEmptyEntries);

		int index = 0;
		foreach (var task in tasks)
		{
			string[] parameters = task.Split(parameterSeparator);
			// The index advances for every entry, including those with no matching case such as
			// the final all-tasks entry, so positions stay aligned with CurrentTasks.
			SetSkippedDailyTask(index++, int.Parse(parameters[0]), parameters[1], int.Parse(parameters[2]));
		}
	}

    private WholeWeekRewards GetCurrWeekRewards()
    {
        int currSeriesIndex = DailyTasksWeeksCompleted;

        if (_WeeklyRewards.Length > currSeriesIndex)
        {
            return _WeeklyRewards [currSeriesIndex];
        }
        else
        {
            // Past the schedule the template repeats. With 3 scheduled weeks and a 2-entry
            // template, week 6 uses template entry (6-3)%2 = 1.
            int index = (currSeriesIndex - _WeeklyRewards.Length) % _WeeklyRewardsDefaultTemplate.Length;
            return _WeeklyRewardsDefaultTemplate[index];
        }
    }

    public VirtualGoodsTaskReward GetCurrWeeklyReward()
    {
        // Cached until NullRewards runs. DefineRewards calls that on every generation, so a new
        // week's setup is picked up.
        if (_currWeeklyReward != null)
            return _currWeeklyReward;

        VirtualGoodsTaskReward result = null;

        WholeWeekRewards weekRewards = GetCurrWeekRewards();

        if (weekRewards != null && weekRewards.weekReward != null && !weekRewards.weekReward.IsEmpty())
        {
            result = new VirtualGoodsTaskReward(weekRewards.weekReward);
        }

        // A missing, null or empty configured pack falls back to the UserPreferences weekly
        // soft-currency amount.
        if (result == null)
        {
            VirtualGoodsPack pack = new VirtualGoodsPack();
            pack.SoftCurrency = UserPreferences.WeeklyReward;
            result = new VirtualGoodsTaskReward(pack);
        }

        _currWeeklyReward = result;

        return result;
    }

    public VirtualGoodsTaskReward [] GetCurrWeekDailyRewards()
    {
        if (_currWeekDailyRewards != null)
            return _currWeekDailyRewards;

        // Sized to daysRequiredToClaimWeeklyReward. Configured packs fill their positions, and
        // every remaining gap gets the UserPreferences day-completed soft-currency amount.
        VirtualGoodsTaskReward[] weeklyRewards = new VirtualGoodsTaskReward[daysRequiredToClaimWeeklyReward];
        WholeWeekRewards weekRewardsStruct = GetCurrWeekRewards();

        if (weekRewardsStruct != null && weekRewardsStruct.dailyRewards != null)
        {
            for (int i = 0; i < weekRewardsStruct.dailyRewards.Length; ++i)
            {
                if (weekRewardsStruct.dailyRewards [i] != null && !weekRewardsStruct.dailyRewards [i].IsEmpty())
                {
                    weeklyRewards [i] = new VirtualGoodsTaskReward(weekRewardsStruct.dailyRewards [i]);
                }
            }
        }

        for (int i = 0; i < weeklyRewards.Length; ++i)
        {
            if (weeklyRewards [i] == null)
            {
                VirtualGoodsPack weeklyPack = new VirtualGoodsPack ();
                weeklyPack.SoftCurrency = UserPreferences.DayCompletedReward;
                weeklyRewards [i] = new VirtualGoodsTaskReward (weeklyPack);
            }
        }

        _currWeekDailyRewards = weeklyRewards;

        return weeklyRewards;
    }

    void DefineRewards()
    {
        // Clearing both caches makes GetCurrWeeklyReward and GetCurrWeekDailyRewards rebuild from
        // the current week's setup.
        NullRewards();

        FirstDayDailyTaskReward = new CoinDailyTaskReward(UserPreferences.SingleTaskReward);
        ShareDailyTaskReward = new EaglesDailyTaskReward(UserPreferences.FacebookShareEaglesAmount);
        // A separate instance from FirstDayDailyTaskReward, though with the same amount. Random
        // and restored tasks use this one; tutorial tasks use the first-day one.
        DailyTaskReward = new CoinDailyTaskReward(UserPreferences.SingleTaskReward);

        WeekCompletedReward = GetCurrWeeklyReward();
        GetCurrWeekDailyRewards();

        // Days at index 0-5 get their daily pack. CurrDayIndex 6 (counter 6, day not complete)
        // gets the week reward.
        if (CurrDayIndex < _currWeekDailyRewards.Length)
        {
            DayCompletedReward = _currWeekDailyRewards [CurrDayIndex];
        }
        else
        {
            DayCompletedReward = WeekCompletedReward;
        }
    }

    void NullRewards()
    {
        FirstDayDailyTaskReward = null;
        ShareDailyTaskReward = null;
        DailyTaskReward = null;
        DayCompletedReward = null;
        WeekCompletedReward = null;
        _currWeekDailyRewards = null;
        _currWeeklyReward = null;
    }

	void AddTutorialTasks()
	{
		// Passing nextTaskIndex by ref lets the tutorial builder advance the ids, so the final
		// task's id comes after theirs.
		CurrentTasks.AddRange(TutorialTaskState.GetTutorialTasks(ref nextTaskIndex, FirstDayDailyTaskReward));
	}
	
	void AddRandomTasks(int count)
	{
		CurrentTasks.AddRange(GetRandomTasks(count));
	}
	
	/// <summary>
	/// Rebuilds a task from its saved type key, with the weapon variants and other constructor
	/// options fixed to match GetRandomTasks. An unknown key does nothing.
	/// </summary>
	void SetSkippedDailyTask(int index, int taskId, string taskType, int amountParameter = 1)
	{
		switch (taskType)
		{
			case("KnifeKillDailyTask"): RestoreTask(index, new KnifeKillDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("ShootDownGrenadesDailyTask"): RestoreTask(index, new ShootDownGrenadesDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("ShootDownRpgDailyTask"): RestoreTask(index, new ShootDownRpgDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("HeadshotsDailyTask"): RestoreTask(index, new HeadshotsDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("KillEnemiesDailyTask"): RestoreTask(index, new KillEnemiesDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("CompleteMissionDailyTask"): RestoreTask(index, new CompleteMissionDailyTask(taskId, DailyTaskReward, ChallengeMission.Type.survival, amountParameter)); break;
			case("GrenadeUsedDailyTask"): RestoreTask(index, new GrenadeUsedDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("AdrenalineUsedDailyTask"): RestoreTask(index, new AdrenalineUsedDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("MedkitUsedDailyTask"): RestoreTask(index, new MedkitUsedDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("CollectStarsDailyTask"): RestoreTask(index, new CollectStarsDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("BarrelDestroyedDailyTask"): RestoreTask(index, new BarrelDestroyedDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("ReloadWeaponDailyTask"): RestoreTask(index, new ReloadWeaponDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("SpecificKillEnemiesDailyTask_SNIPER_RIFLE"): RestoreTask(index, new SpecificKillEnemiesDailyTask(taskId, DailyTaskReward, amountParameter, GearItem.GearItemCategory.SNIPER_RIFLE, weaponTypeRequired: true, headshotRequired: true, zoomRequired: false)); break;
			case("SpecificKillEnemiesDailyTask_ASSAULT_RIFLE"): RestoreTask(index, new SpecificKillEnemiesDailyTask(taskId, DailyTaskReward, amountParameter, GearItem.GearItemCategory.ASSAULT_RIFLE, weaponTypeRequired: false, headshotRequired: false, zoomRequired: true)); break;
			case("DominatingDailyTask"): RestoreTask(index, new DominatingDailyTask(taskId, DailyTaskReward, amountParameter)); break;
			case("PvpKillsDailyTask"): RestoreTask(index, new PvpKillsDailyTask(taskId, DailyTaskReward, null, amountParameter)); break;
			case("WinPvpDailyTask"): RestoreTask(index, new WinPvpDailyTask(taskId, DailyTaskReward, null, amountParameter)); break;
			case("CollectPvpMedalsDailyTask"): RestoreTask(index, new CollectPvpMedalsDailyTask(taskId, DailyTaskReward, null, amountParameter)); break;
			case("PlayPvpDailyTask"): RestoreTask(index, new PlayPvpDailyTask(taskId, DailyTaskReward, null, amountParameter)); break;
            case("CompleteMissionUsingGyroscopeDailyTask"): RestoreTask(index, new CompleteMissionUsingGyroscopeDailyTask(taskId, DailyTaskReward, amountParameter)); break;
		}
	}

	/// <summary>
	/// Builds one candidate of each type with random step counts, then draws howMany of them
	/// without repeats. Every candidate is built, consuming rng, before any pick, so the draw is
	/// fixed for a given seed. Each candidate takes the current nextTaskIndex as its id.
	/// </summary>
	List<DailyTask> GetRandomTasks(int howMany, bool dontGetCurrentTasks = false, DailyTask removeTask = null)
	{
		List<DailyTask> resultTasks = new List<DailyTask>();

		//ordinary challenges
		List<DailyTask> tasks = new List<DailyTask>();
		// The upper bound of Next is exclusive: rng.Next(1, 6) gives 1-5, and 5*rng.Next(1, 4)
		// gives 5, 10 or 15.
		tasks.Add(new KnifeKillDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)));
		tasks.Add(new ShootDownGrenadesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)));
		tasks.Add(new ShootDownRpgDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)));
		tasks.Add(new HeadshotsDailyTask(nextTaskIndex, DailyTaskReward, 5*rng.Next(1, 4)));
		tasks.Add(new KillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, 5*rng.Next(1, 7)));
		tasks.Add(new CompleteMissionDailyTask(nextTaskIndex, DailyTaskReward, ChallengeMission.Type.survival, rng.Next(1, 4)));
		tasks.Add(new GrenadeUsedDailyTask(nextTaskIndex, DailyTaskReward, 1));
		tasks.Add(new AdrenalineUsedDailyTask(nextTaskIndex, DailyTaskReward, 1));
		tasks.Add(new MedkitUsedDailyTask(nextTaskIndex, DailyTaskReward, 1));
		tasks.Add(new CollectStarsDailyTask(nextTaskIndex, DailyTaskReward, 5*rng.Next(2, 5)));
		tasks.Add(new BarrelDestroyedDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)));
		tasks.Add(new ReloadWeaponDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6)));
		tasks.Add(new SpecificKillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(2, 4), GearItem.GearItemCategory.SNIPER_RIFLE, weaponTypeRequired: true, headshotRequired: true, zoomRequired: false));
		tasks.Add(new SpecificKillEnemiesDailyTask(nextTaskIndex, DailyTaskReward, rng.Next(1, 6), GearItem.GearItemCategory.ASSAULT_RIFLE, weaponTypeRequired: false, headshotRequired: false, zoomRequired: true));
		tasks.Add(new DominatingDailyTask(nextTaskIndex, DailyTaskReward, 3));
		//PvP challenges
		List<DailyTask> pvpTasks = new List<DailyTask>();
		pvpTasks.Add(new PvpKillsDailyTask(nextTaskIndex, DailyTaskReward, null, rng.Next(2, 5)));
		pvpTasks.Add(new WinPvpDailyTask(nextTaskIndex, DailyTaskReward, null, rng.Next(1, 5)));
		pvpTasks.Add(new CollectPvpMedalsDailyTask(nextTaskIndex, DailyTaskReward, null, rng.Next(20, 100)));
		pvpTasks.Add(new PlayPvpDailyTask(nextTaskIndex, DailyTaskReward, null, rng.Next(1, 5)));

		// PvP tasks join the pool only once XP reaches the amount needed for rank index 3.
		if (UserPreferences.XpCount >= PersistentAssets.instance.ranks.GetXpForRankIndex(3)) tasks.AddRange(pvpTasks);

		if (CompleteMissionUsingGyroscopeDailyTask.CanBeRandomedToday) tasks.Add(new CompleteMissionUsingGyroscopeDailyTask(nextTaskIndex, DailyTaskReward, 1));

		// Filters by type name, so any candidate whose type is already in the list is removed,
		// including both weapon variants when either one is present.
		if (dontGetCurrentTasks) foreach (var task in CurrentTasks)
			{
				var v = task;
				tasks.RemoveAll(x => x.GetType().Name == v.GetType().Name);
			}

		// Also excludes the type of the task being replaced.
		if (removeTask != null) tasks.RemoveAll(x => x.GetType().Name == removeTask.GetType().Name);

		for (int i = 0; i < howMany; i++)
		{
			// Each pick is removed from the pool, so one call never returns the same candidate
			// twice.
			int index = rng.Next(tasks.Count); 
			resultTasks.Add ( tasks[index] );
			tasks.RemoveAt(index);
		}

		return resultTasks;
	}

	/// <summary>
	/// Stores ';stepKey;claimedKey' for each task. ClearOldTasksPrefs splits on ';' and deletes
	/// every key.
	/// </summary>
	void SavePrefsKeysOfCurrentTasks()
	{
		StringBuilder builder = new StringBuilder();
		if (CurrentTasks != null) for (int i = 0; i < CurrentTasks.Count; i++)
		{
			builder.Append(tasksSeparator);
			builder.Append(CurrentTasks[i].CurrentStepPrefsKey);
			builder.Append(tasksSeparator);
			builder.Append(CurrentTasks[i].IsClaimedPrefsKey);
		}
		TasksPrefsKeys = builder.ToString();
	}
	
	void RegisterEvents()
	{
		if (CurrentTasks != null) for (int i = 0; i < CurrentTasks.Count; i++) 
			if (!CurrentTasks[i].IsCompleted) CurrentTasks[i].RegisterIncrementEvents();
		EvtBase<EvtDelegate<DailyTask>>.Register("DailyTask.onTaskCompleted", OnTaskCompleted);
	}
	
	void UnregisterEvents()
	{
		if (CurrentTasks != null) for (int i = 0; i < CurrentTasks.Count; i++) CurrentTasks[i].UnregisterIncrementEvents();
		EvtBase<EvtDelegate<DailyTask>>.Unregister("DailyTask.onTaskCompleted", OnTaskCompleted);
	}

    void OnForceRefresh()
    {
        generated = false;
        Refresh();
    }

	/// <summary>
	/// Shows the completed task's description in a notification popup once the loader provides the
	/// popup.
	/// </summary>
	void OnTaskCompleted(DailyTask task)
	{
        PopupLoader.PopupDelegate<DailyTasksNotificationPopup> showDel = delegate(DailyTasksNotificationPopup popup) 
        {
            popup.Show(task.Description);
        };

        PopupLoader.Instance.GetPopup<DailyTasksNotificationPopup>(showDel);
    }

	/// <summary>
	/// Static so that Reset and HardReset can clear stored task progress without an instance.
	/// </summary>
	static void ClearOldTasksPrefs()
	{
		foreach (var key in TasksPrefsKeys.Split(tasksSeparator, StringSplitOptions.RemoveEmptyEntries))
			ObscuredPrefs.DeleteKey(key);
		TasksPrefsKeys = string.Empty;
	}
	
	static void ClearTaskPrefs(DailyTask task)
	{
		ObscuredPrefs.DeleteKey(task.IsClaimedPrefsKey);
		ObscuredPrefs.DeleteKey(task.CurrentStepPrefsKey);
	}
	
	/// <summary>
	/// Setting CurrentDay to today skips Refresh's new-day branch, and clearing generated makes
	/// Refresh regenerate. With TutorialDay cleared, a passed tutorial yields random tasks, and
	/// today's saved swaps are reapplied.
	/// </summary>
	public static void HardReset()
	{
		CurrentDay = DateTime.Now.ToString(dateFormat);
		TutorialDay = string.Empty;
		ClearOldTasksPrefs();
		generated = false;
		
		if (Instance != null) Instance.Refresh();
	}
	
	public static void ClaimAllTasksCompletedReward()
	{
		// Needs Start to have run and a list to exist, since Instance and
		// CompleteAllTasksDailyTask are dereferenced directly.
		Instance.CompleteAllTasksDailyTask.ClaimReward();
	}
	
	public static bool IsDailyRewardClaimed () {

		return Instance.CompleteAllTasksDailyTask.IsClaimed;

	}
	
	/// <summary>
	/// Used while loading saved swaps. Once the day's list exists, the Refresh after ChangeTask
	/// does nothing.
	/// </summary>
	public void RestoreTask(int taskIndex, DailyTask newTask)
	{
		ChangeTask(taskIndex, newTask);
		Refresh();
	}
	
	/// <summary>
	/// taskId is used as a position in CurrentTasks. The card flips to 180 degrees in 0.25 s and
	/// back to 0 in another 0.25 s, while the swap itself happens immediately.
	/// </summary>
	public void ChangeTaskAndAnimate(int taskId, GameObject cardForAnim = null)
	{
		if(cardForAnim != null)
		{
			var tween = LeanTween.rotateLocal(cardForAnim, new Vector3(0,180,0), .25f);
			tween.setEase(LeanTweenType.easeInSine);
			
			tween.onComplete = delegate () {
				tween.setEase(LeanTweenType.easeOutSine);
				tween = LeanTween.rotateLocal(cardForAnim, new Vector3(0,0,0), .25f);
			};
		}
		
		// Deletes the replaced task's stored progress and claimed keys before the swap.
		ClearTaskPrefs(CurrentTasks[taskId]);
		// rng continues from its current state, so the replacement differs from the day's
		// regenerated picks. The pool excludes every type already in the list.
		ChangeTask(taskId, GetRandomTasks(1, true, CurrentTasks[taskId])[0]);
		// Saves the whole list under today's key so a later regeneration on the same day reapplies
		// this swap.
		SaveSkippedTasks();
		Refresh();
	}
	
	/// <summary>
	/// Moves event registration from the old task to the new one at the same position, then
	/// rewrites the stored key list so the next cleanup covers the new task.
	/// </summary>
	void ChangeTask(int taskIndex, DailyTask task)
	{
		CurrentTasks[taskIndex].UnregisterIncrementEvents();
		CurrentTasks[taskIndex] = task;
		CurrentTasks[taskIndex].RegisterIncrementEvents();

		SavePrefsKeysOfCurrentTasks();
	}
}
