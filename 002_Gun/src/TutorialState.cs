using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galnovia;
using Galnovia.Aspects;
using Galnovia.Interfaces;

/// <summary>
/// Base of the tutorial states: an ordered list of steps, run one after the other. Every state starts
/// with a step that loads its scene. Completion is kept in the player's data under the state's ID.
/// </summary>
public abstract class TutorialState
{
	#region Static
	private const string COMPLETE_KEY_PREFIX	= "TutorialState.Complete.";
	#endregion

	#region Private Variables
	protected ICoroutable _coroutinesRunner;

	private List<TutorialStateStep> _steps		= new List<TutorialStateStep>();
	private int _currStepIndex					= -1;
	private bool _running						= false;
	private bool _launchedBefore				= false;
	private Action<TutorialState> _onFinished;
	private Action<TutorialState> _onFailed;
	#endregion

	#region Public
	public TutorialState(ICoroutable coroutinesRunner)
	{
		_coroutinesRunner = coroutinesRunner;
	}

	public abstract bool IsFinished();
	/// <summary>
	/// Puts the player's data in the shape this state expects; called right before it is launched.
	/// </summary>
	public abstract void ResetToBasicState();
	/// <summary>
	/// Undoes the state, so it can be played again.
	/// </summary>
	public abstract void Erase();

	public bool IsRunning
	{
		get { return _running; }
	}

	/// <summary>
	/// Scene the state's first step loads; MainMenu when it starts with a menu step.
	/// </summary>
	public string StartScene
	{
		get
		{
			TutorialStepSceneLoader loader = _steps.Count > 0 ? _steps[0] as TutorialStepSceneLoader : null;
			return loader != null ? loader.SceneName : TutorialManager.MainMenu;
		}
	}

	/// <summary>
	/// Runs the steps from the first. onFinished follows the last step's exit; onFailed a step's
	/// failure, after which the state counts as finished so the tutorial can go on without it.
	/// </summary>
	public void Launch(Action<TutorialState> onFinished, Action<TutorialState> onFailed)
	{
		// Steps keep per-run data, so a state launched again gets fresh ones.
		if (_launchedBefore)
			DefineAndVerifyAllSteps();
		_launchedBefore = true;

		_onFinished = onFinished;
		_onFailed = onFailed;
		_running = true;
		_currStepIndex = -1;
		EnterNextStep();
	}

	/// <summary>
	/// Leaves the current step without finishing the state.
	/// </summary>
	public void Stop()
	{
		if (!_running)
			return;

		_running = false;
		TutorialStateStep step = CurrentStep;
		if (step != null)
			step.Exit();
	}
	#endregion

	#region Protected
	protected abstract void MarkStateFinished(bool value);
	protected abstract void DefineAllSteps();

	protected void DefineAndVerifyAllSteps()
	{
		_steps.Clear();
		DefineAllSteps();

		if (_steps.Count == 0)
		{
			DDebug.LogError(GetType().Name + " has no steps", LogTags.defaultTag);
			return;
		}
		if (!(_steps[0] is TutorialStepSceneLoader))
			DDebug.LogError(GetType().Name + " has to start with a step that loads its scene", LogTags.defaultTag);
	}

	protected void AddStep(TutorialStateStep step)
	{
		if (step == null || _steps.Contains(step))
		{
			DDebug.LogError(GetType().Name + ": a null or repeated step can't be added", LogTags.defaultTag);
			return;
		}

		step.exited = OnStepExited;
		step.wentWrong = OnStepWentWrong;
		_steps.Add(step);
	}

	protected bool GetStateComplete(string id)
	{
		return PersistentData.GetBool(COMPLETE_KEY_PREFIX + id, false);
	}

	protected void SetStateComplete(string id, bool value)
	{
		PersistentData.SetBool(COMPLETE_KEY_PREFIX + id, value);
		PersistentData.Save();
	}

	/// <summary>
	/// Reports the step's failure a frame later, out of the handler that found it.
	/// </summary>
	protected IEnumerator DelayedNotifySthWrong(TutorialStateStep step)
	{
		yield return null;
		step.NotifySthWentWrong();
	}

	/// <summary>
	/// The player left the tutorial's path: the state is given up and the tutorial goes on with the
	/// next one, which leads back to its own start.
	/// </summary>
	protected void TriggerSafetyMechanism()
	{
		if (!_running)
			return;

		DDebug.LogError("Tutorial safety mechanism triggered in " + GetType().Name, LogTags.defaultTag);
		Fail();
	}

	protected void SetLayerForObjectAndChildren(GameObject obj, int layer)
	{
		obj.layer = layer;
		for (int i = 0; i < obj.transform.childCount; i++)
			SetLayerForObjectAndChildren(obj.transform.GetChild(i).gameObject, layer);
	}

	/// <summary>
	/// Hides or shows every button of the missions screen that the tutorial brings in one by one.
	/// </summary>
	protected void MakeMissionsScreenButtonsVisisble(bool value)
	{
		MakeDailyTasksVisible(value);
		MakeStarsCrateVisible(value);
		MakeWeeklyRewardsButtonVisible(value);
		MakeChallengeButtonActive(value);
		MakeNotificationsVisible(value);
	}

	protected void MakeDailyTasksVisible(bool value)
	{
		Evt<bool>.Dispatch(DailyTasksScreenButton.Events.SET_ACTIVE, value);
	}

	protected void MakeStarsCrateVisible(bool value)
	{
		Evt<bool>.Dispatch(StarBonusManager.Events.SET_ACTIVE, value);
	}

	protected void MakeWeeklyRewardsButtonVisible(bool value)
	{
		Evt<bool>.Dispatch(WeeklyRewardsButton.Events.SET_ACTIVE, value);
	}

	protected void MakeChallengeButtonActive(bool value)
	{
		Evt<bool>.Dispatch(ChallengeButton.Events.ENABLE_ACTIVE_MODE, value);
	}

	protected void MakeNotificationsVisible(bool value)
	{
		Evt<NotificationType, bool>.Dispatch(NotificationMarkerView.Events.MAKE_VISIBLE, NotificationType.All, value);
	}

	/// <summary>
	/// Cheapest next level over the weapon's stats; null when every stat is at its top level.
	/// </summary>
	protected GearUpgradeData GetCheapestUpgradeFor(WeaponItem weapon)
	{
		GearUpgradeData cheapest = null;
		foreach (string statName in EquipmentManager.ALL_UPGRADES)
		{
			if (statName == "zoom" && !weapon.HasZoomUpgrades)
				continue;

			GearItemUpgrade[] upgrades = weapon.GetSpecificUpgrade(statName);
			int nextLevel = PersistentDataAccessors.IsItemUpgraded(weapon, statName) + 1;
			if (upgrades == null || nextLevel >= upgrades.Length)
				continue;

			if (cheapest == null || upgrades[nextLevel].Price < cheapest.upgrade.Price)
				cheapest = new GearUpgradeData(weapon, statName, upgrades[nextLevel]);
		}
		return cheapest;
	}

	/// <summary>
	/// Gives the weapon its cheapest upgrades for free until its power reaches totalPower or it
	/// can't be upgraded any more.
	/// </summary>
	protected void UpgradeWeaponToTotalPower(WeaponItem weapon, int totalPower)
	{
		while (weapon.WeaponPower < totalPower)
		{
			GearUpgradeData upgrade = GetCheapestUpgradeFor(weapon);
			if (upgrade == null)
				break;

			PersistentData.SetInt(weapon.itemKey + "_" + upgrade.parameter, PersistentDataAccessors.IsItemUpgraded(weapon, upgrade.parameter) + 1);
		}
		PersistentData.Save();
	}
	#endregion

	#region Private
	private TutorialStateStep CurrentStep
	{
		get { return _currStepIndex >= 0 && _currStepIndex < _steps.Count ? _steps[_currStepIndex] : null; }
	}

	private void EnterNextStep()
	{
		_currStepIndex++;
		if (_currStepIndex >= _steps.Count)
		{
			_running = false;
			MarkStateFinished(true);
			_onFinished(this);
			return;
		}
		_steps[_currStepIndex].Enter();
	}

	private void OnStepExited(TutorialStateStep step)
	{
		if (!_running || step != CurrentStep)
			return;

		EnterNextStep();
	}

	private void OnStepWentWrong(TutorialStateStep step)
	{
		if (!_running || step != CurrentStep)
			return;

		Fail();
	}

	private void Fail()
	{
		Stop();
		MarkStateFinished(true);
		_onFailed(this);
	}
	#endregion
}
