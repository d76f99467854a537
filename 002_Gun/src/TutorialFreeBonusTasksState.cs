/*
 * Guides the player through a main-menu tutorial tied to a daily task. The player goes to the
 * world view, enters the tasks panel, claims a reward and is shown the Go button of this state's
 * task. The player is then led through the main menu to the crates view to collect a free crate,
 * and back to the missions view. Most steps end when their tooltip is closed, but the two
 * menu-navigation steps end on a map-node event. Those two steps are kept in fields so the node
 * handlers can exit them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Galnovia.Interfaces;

public class TutorialFreeBonusTasksState : TutorialTaskState
{
	const string ID = "TasksThirdIteration";

	/// <summary>
	/// Stored in fields because onUIMapShowNodeOnCratesEnter and onUIMapShowNodeOnCratesExit are
	/// separate methods and must call Exit on these exact step instances.
	/// </summary>
	private TutorialStateStep _clickCrates;
	private TutorialStateStep _clickMissions;
	

	public TutorialFreeBonusTasksState(ICoroutable coroutinesRunner, DailyTask stateTask, List<DailyTask> previousTasks) : base(coroutinesRunner, stateTask, previousTasks)
	{
		DefineAndVerifyAllSteps();
	}
	public override bool IsFinished()
	{
		return GetStateComplete(ID);
	}
	public override void ResetToBasicState()
	{
		
	}
	/// <summary>
	/// Clears the completion flag so IsFinished reads false, then erases the current task and
	/// resets the daily reward timer.
	/// </summary>
	public override void Erase ()
	{
		MarkStateFinished(false);

		EraseCurrTask();
		DailyRewardController.ResetTimer();
	}
	protected override void MarkStateFinished (bool value)
	{
		SetStateComplete(ID, value);
	}


	/// <summary>
	/// DefineOpenMainMenu is called twice and so adds two separate steps, one before each click
	/// step; each sets a layer that the following click step's OnExit resets to Default.
	/// </summary>
	protected override void DefineAllSteps()
	{
		DefineGotoMissionsView();
		DefineEnterTasks(Localization.Get("tutorialgototasksforthirdreward"));
		DefineClaimReward(Localization.Get("tutorialrewardforthirdtask"), MenuSpeechBubble.BubblePointerDirection.rightBottom, new Vector2(-0.2f, 0));
		DefineGoForFreeBonusTask();
		DefineGotoMissionsViewAgain();
		DefineOpenMainMenu();
		DefineClickCrates();
		DefineCollectFreeCrate();
		DefineOpenMainMenu();
		DefineClickMissions();
	}
	void DefineGotoMissionsView()
	{
		var step = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView", null, false);
		// Blocks the screen and the system back button as soon as the world view step starts.
		step.OnEnter += () =>
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
		};
		// On reaching the world view, hides the missions screen buttons, selects the survival
		// mission type, then shows and arranges the daily tasks.
		step.OnExit += () =>
		{
			MakeMissionsScreenButtonsVisisble(false);
			Gun.Map.MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.survival);
			MakeDailyTasksVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
			ArrangeDailyTasks();
		};
		AddStep(step);
	}
	void DefineGoForFreeBonusTask()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () =>
		{
			var tm = UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance;
			// Points at the Go button belonging to this state's daily task; the step ends only
			// when this tooltip is closed.
			tm.ShowTooltip(Localization.Get("tutorialpickfourthtask"),
				tm.GetGoButtonForTask(_stateTask),
				false,
				MenuSpeechBubble.BubblePointerDirection.rightBottom,
				new Vector2(-0.2f, 0),
				onCloseAction: () =>
				{
					step.Exit();
				});
		};
		AddStep(step);
	}

	void DefineGotoMissionsViewAgain()
	{
		var step = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView", null, false);
		AddStep(step);
	}

	void DefineEnterCrates()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () =>
		{
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.freeBonus,
				Localization.Get("tutorialentercrates"),
				false,
				MenuSpeechBubble.BubblePointerDirection.leftTop,
				new Vector2(0.1f, -0.1f),
				onCloseAction: () =>
				{
					step.Exit();
				});
			
			
		};
		AddStep(step);
	}

	void DefineClickCrates()
	{
		_clickCrates = new TutorialStateStep();
		
		// Shown once the menu's view buttons appear. No close action is passed, so closing this
		// tooltip does not end the step; the crates node event ends it.
		EvtDelegate onMenuViewsButtonsShown = () => {
			
				UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.menuCrates,
				Localization.Get("tutorialentercrates"),
				true,
				MenuSpeechBubble.BubblePointerDirection.topLeft,
				new Vector2(0.1f, -0.2f));
		};
		
		
		// OnExit unregisters the same delegate instances registered here, because both lambdas
		// capture the one local onMenuViewsButtonsShown.
		_clickCrates.OnEnter += () =>
		{
			EvtBase<EvtDelegate<string>>.Register("UIMapShowNode", onUIMapShowNodeOnCratesEnter);
			EvtBase<EvtDelegate>.Register("UUIMenuController.VIEWS_BUTTONS_SHOWN", onMenuViewsButtonsShown);
			
		};
		_clickCrates.OnExit += () =>
		{
			// Undoes the layer change made by the preceding open-main-menu step.
			SetLayerForObjectAndChildren(UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.MenuTutorialStep.gameObject, LayerMask.NameToLayer("Default"));
			EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", onUIMapShowNodeOnCratesEnter);
			EvtBase<EvtDelegate>.Unregister("UUIMenuController.VIEWS_BUTTONS_SHOWN", onMenuViewsButtonsShown);
		};
		
		AddStep(_clickCrates);
	}

	void DefineGotoCrates()
	{
		var step = new TutorialStepGotoMenuView(_coroutinesRunner, "crates", null, false);
		AddStep(step);
	}


	
	void DefineCollectFreeCrate ()
	{

		var step = new TutorialStateStep();
		step.OnEnter += () => {
			
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.collectFreeCrate,
				Localization.Get("tutorialopenfreecrate"),
				true,
				MenuSpeechBubble.BubblePointerDirection.leftBottom,
				new Vector2 (0.3f, 0f), 
				onCloseAction: () => {
					// Completion is recorded here, so IsFinished already reads true while the last
					// open-main-menu and missions steps are still pending.
					MarkStateFinished (true);
					step.Exit ();
			});
		};

		AddStep(step);


	}
	
	void DefineOpenCrate ()
	{
		

		var step = new TutorialStateStep();
		EvtDelegate onRewardsCollected = () => {
			MarkStateFinished (true);
			step.Exit ();
		};

		EvtDelegate onRewardsControllerShown = () =>
		{
			GameObject menuTutorialStep = UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.MenuTutorialStep.gameObject;
			SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("NGUI 3D UI"));
			var menuTooltipsOriginalParent = menuTutorialStep.transform.parent;
			menuTutorialStep.transform.parent = AbstractSingletonPopup<RewardsController>.instance.transform;
			var fixPosition = menuTutorialStep.transform.position;
			var buttonPosition = AbstractSingletonPopup<RewardsController>.instance.RewardsButton.transform.position;
			fixPosition.z = buttonPosition.z;
			menuTutorialStep.transform.position = fixPosition;
			var scale = menuTutorialStep.transform.localScale;
			scale.x = scale.y = 1.5f;
			menuTutorialStep.transform.localScale = scale;
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltip("See what's\ninside", AbstractSingletonPopup<RewardsController>.instance.RewardsButton.gameObject, true, MenuSpeechBubble.BubblePointerDirection.bottomRight, new Vector2(-0.3f, 0.1f), onCloseAction: () =>
			{
				SetLayerForObjectAndChildren(menuTutorialStep, LayerMask.NameToLayer("Default"));
				menuTutorialStep.transform.parent = menuTooltipsOriginalParent;
				menuTutorialStep.transform.position = Vector3.zero;
				menuTutorialStep.transform.localScale = Vector3.one;
				EvtBase<EvtDelegate>.Register("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", onRewardsCollected);
			});
		};

		

		step.OnEnter += () => {
			
			EvtBase<EvtDelegate>.Register("PanelLevelSummary.SHOWN", onRewardsControllerShown);


			
		};

		step.OnExit += () => {
			
			EvtBase<EvtDelegate>.Unregister("PanelLevelSummary.SHOWN", onRewardsControllerShown);
			EvtBase<EvtDelegate>.Unregister("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", onRewardsCollected);
		};

		AddStep(step);


	}

	void DefineOpenMainMenu()
	{
		var step = new TutorialStateStep();
		step.OnEnter += () =>
		{
			// Puts the tooltip object and its children on the menu background layer; the next
			// click step resets it on exit.
			SetLayerForObjectAndChildren(UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.MenuTutorialStep.gameObject, LayerMask.NameToLayer("MenuBackground part I"));
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.menu,
				Localization.Get("tutorialopenmainmenu"),
				true,
				MenuSpeechBubble.BubblePointerDirection.topLeft,
				new Vector2(0.1f, -0.08f),
				onCloseAction: () =>
				{
					step.Exit();
				});
			
			
		};
		AddStep(step);
	}
	

	void DefineClickMissions()
	{
		_clickMissions = new TutorialStateStep();
		
		EvtDelegate onMenuViewsButtonsShown = () =>
		{
			
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.menuMissions,
				Localization.Get("tutorialmenumissions"),
				true,
				MenuSpeechBubble.BubblePointerDirection.topLeft,
				new Vector2(0.1f, -0.2f));
		};
		
		
		_clickMissions.OnEnter += () =>
		{
			EvtBase<EvtDelegate<string>>.Register("UIMapShowNode", onUIMapShowNodeOnCratesExit);
			EvtBase<EvtDelegate>.Register("UUIMenuController.VIEWS_BUTTONS_SHOWN", onMenuViewsButtonsShown);
			
		};
		_clickMissions.OnExit += () =>
		{
			SetLayerForObjectAndChildren(UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.MenuTutorialStep.gameObject, LayerMask.NameToLayer("Default"));
			EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", onUIMapShowNodeOnCratesExit);
			EvtBase<EvtDelegate>.Unregister("UUIMenuController.VIEWS_BUTTONS_SHOWN", onMenuViewsButtonsShown);
		};
		
		AddStep(_clickMissions);
	}

	/// <summary>
	/// Runs for each node the map shows during the crates click step. For any node other than
	/// crates, it unregisters itself and calls TriggerSafetyMechanism without exiting the step. On
	/// crates, it exits the step, and OnExit then unregisters both handlers.
	/// </summary>
	void onUIMapShowNodeOnCratesEnter(string nodeName)
	{
		if (nodeName != "crates")
		{
			EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", onUIMapShowNodeOnCratesEnter);
			TriggerSafetyMechanism();
			return;
		}
		_clickCrates.Exit();

	}
	/// <summary>
	/// Same logic as the crates handler, but it expects the world view node and exits the missions
	/// click step.
	/// </summary>
	void onUIMapShowNodeOnCratesExit(string nodeName)
	{
		if (nodeName != "worldView")
		{
			EvtBase<EvtDelegate<string>>.Unregister("UIMapShowNode", onUIMapShowNodeOnCratesExit);
			TriggerSafetyMechanism();
			return;
		}
		_clickMissions.Exit();

	}

}
