/*
 * Resolves named main-menu buttons to scene objects and shows tutorial tooltips on them through a
 * MenuTutorialStep. Static flags let a request to block the screen wait until the singleton's
 * Awake when it arrives earlier. Start caches the collider centres of the four select buttons, and
 * ShowTooltipForButton passes these as forced positions. When the tutorial highlight is clicked,
 * the callback can replay the real button's click paths, plays a click sound unless a Unity Button
 * fired, and then runs the caller's close action.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityHelpers;
using Action = System.Action;

public class TooltipsManagerMainMenu : MonoSingleton<TooltipsManagerMainMenu> {

	/// <summary>
	/// Names the buttons GetButton can resolve; every value except taskToClaim maps to a serialized
	/// field.
	/// </summary>
	public enum GUIButton {
		arsenalUpgrade = 0,
		arsenalSkipDeliveryTime = 1,
		arsenalBackToMissions = 2,
		playMission = 3,
		dailyTasks = 4,
		freeBonus = 5,
		starBonus = 6,
		collectFreeCrate = 7,
		briefingUpgrade = 8,
		tasksSecondReward = 9,
		menu = 10,
		menuMissions = 11,
		menuCrates = 12,
		tasksTimer = 13,
		taskToClaim = 14,
		claimAllTasks = 15,
		sniperSelect = 16,
		survivalSelect = 17,
		primarySelect = 18,
		challengeSelect = 19,
	}

	/// <summary>
	/// Static so BlockScreenAsSoonAsPossible works before the singleton wakes. s_awaken is true
	/// between Awake and OnDestroy, and s_blockScreenOnAwake holds a request made outside that
	/// window.
	/// </summary>
	static bool s_awaken = false;
	static bool s_blockScreenOnAwake = false;

	[SerializeField]
	private MenuTutorialStep _MenuTutorialStep;

	public MenuTutorialStep MenuTutorialStep {
		get { return _MenuTutorialStep;}
	}

	[SerializeField]
	GameObject _ArsenalUpgradeButton;
	[SerializeField]
	GameObject _ArsenalSkipDeliveryButton;
	[SerializeField]
	GameObject _ArsenalBackToMissionsButton;
	[SerializeField]
	GameObject _PlayMissionButton;
	[SerializeField]
	GameObject _BriefingUpgradeButton;
	[SerializeField]
	GameObject _DailyTasksButton;
	[SerializeField]
	GameObject _FreeBonusButton;
	[SerializeField]
	GameObject _StarChestButton;
	[SerializeField]
	GameObject _CollectFreeButton;
	[SerializeField]
	GameObject _ClaimAllTasksButton;
	
	[SerializeField]
	GameObject _SelectSniperButton;
	[SerializeField]
	GameObject _SelectSurvivalButton;
	[SerializeField]
	GameObject _SelectPrimaryButton;
	[SerializeField]
	GameObject _SelectChallengeButton;

	[SerializeField]
	GameObject _MenuButton;
	[SerializeField]
	GameObject _MenuMissionsButton;
	[SerializeField]
	GameObject _MenuCratesButton;

	[SerializeField]
	GameObject _TasksSecondDayRewardButton;
	
	[SerializeField]
	GameObject _TasksTimer;

	[SerializeField]
	DailyTasksScreen _DailyTasksScreen;
	
	/// <summary>
	/// Parallel collections filled in Start, where the position at index i belongs to the object at
	/// index i; both are null before Start.
	/// </summary>
	Vector3[] _originalPositions = null;
	List<GameObject> _objectsWithOriginalPosStored = null;

	UIPlaySound _clickSound;

	/// <summary>
	/// Shows the blocker now if the manager is awake, otherwise defers it to the next Awake.
	/// </summary>
	public static void BlockScreenAsSoonAsPossible() {
		if(s_awaken) {
			TooltipsManagerMainMenu.instance._MenuTutorialStep.ShowBlocker();
		} else {
			s_blockScreenOnAwake = true;
		}
	}
	
	/// <summary>
	/// Consumes a deferred block request and clears it so a later Awake does not repeat it.
	/// </summary>
	public void Awake() {
		if(s_blockScreenOnAwake) {
			_MenuTutorialStep.ShowBlocker();
			s_blockScreenOnAwake = false;
		}
		s_awaken = true;
		_clickSound = GetComponent<UIPlaySound>();
	}

	public void Start() {
		StoreOriginalPOsitionsOfSomeObjects();
	}

	public void OnDestroy() {
		s_awaken = false;
	}

	/// <summary>
	/// Must run after Start, since the position list is null until then. The four select buttons
	/// get the collider centre captured in Start as a forced position; other buttons get zero,
	/// which Show treats as no forced position.
	/// </summary>
	public void ShowTooltipForButton(GUIButton button, string labelText, bool triggerDefaultClick, MenuSpeechBubble.BubblePointerDirection alignment, Vector2 offset, MenuTutorialStep.ExtraParams extraParams = 0, Action onCloseAction=null) {
		GameObject gameObject = GetButton(button);
		Vector3 savedPos = Vector3.zero;
		int index = _objectsWithOriginalPosStored.IndexOf(gameObject);
		if(index > -1)
			savedPos = _originalPositions[index];
		ShowTooltip (labelText, gameObject, triggerDefaultClick, alignment, offset, extraParams, savedPos, onCloseAction);
	}

	public void ShowTooltip(string labelText, GameObject button, bool triggerDefaultClick, MenuSpeechBubble.BubblePointerDirection alignment, Vector2 offset, 
	                        MenuTutorialStep.ExtraParams extraParams = 0, Vector3 forcePosition = default(Vector3), Action onCloseAction=null) {
		// The tutorial clicker's callback stands in for the real button. When triggerDefaultClick
		// is set, it invokes whichever exist of the UIButtonDelegate handler, UIMapButton.OnClick
		// and the Unity Button's onClick.
		_MenuTutorialStep.Show(labelText,  button, alignment, offset, extraParams, forcePosition, () => {
			UnityEngine.UI.Button unityButton = null;
			if (triggerDefaultClick) {
				UIButtonDelegate buttonDelegate = button.GetComponent<UIButtonDelegate>();
				if (buttonDelegate) {
					buttonDelegate.onClickHandler();
				}
				UIMapButton mapButton = button.GetComponent<UIMapButton>();
				if (mapButton) {
					mapButton.OnClick();
				}
				unityButton = button.GetComponent<Button>();
				if (unityButton) {
					unityButton.onClick.Invoke();
				}
			}
			// The click sound plays unless a Unity Button was found and invoked, which includes
			// every case where triggerDefaultClick is false.
			if (unityButton == null) {
				_clickSound.Play();
			}
			if (onCloseAction != null) 
			   onCloseAction();
		});
	}

	public void Hide() {
		_MenuTutorialStep.Hide ();
	}

	/// <summary>
	/// taskToClaim is looked up from the daily tasks screen on each call instead of from a field;
	/// unhandled values log an error and return null.
	/// </summary>
	GameObject GetButton(GUIButton button) {
		switch (button) {
		case GUIButton.arsenalUpgrade:
			return _ArsenalUpgradeButton;
		case GUIButton.arsenalSkipDeliveryTime:
			return _ArsenalSkipDeliveryButton;
		case GUIButton.arsenalBackToMissions:
			return _ArsenalBackToMissionsButton;
		case GUIButton.playMission:
			return _PlayMissionButton;
		case GUIButton.dailyTasks:
			return _DailyTasksButton;
		case GUIButton.briefingUpgrade:
			return _BriefingUpgradeButton;
		case GUIButton.tasksSecondReward:
			return _TasksSecondDayRewardButton;
		case GUIButton.freeBonus:
			return _FreeBonusButton;
		case GUIButton.starBonus:
			return _StarChestButton;
		case GUIButton.collectFreeCrate:
			return _CollectFreeButton;
		case GUIButton.claimAllTasks:
			return _ClaimAllTasksButton;
		case GUIButton.menu:
			return _MenuButton;
		case GUIButton.menuMissions:
			return _MenuMissionsButton;
		case GUIButton.menuCrates:
			return _MenuCratesButton;
		case GUIButton.tasksTimer:
			return _TasksTimer;
		case GUIButton.sniperSelect:
			return _SelectSniperButton;
		case GUIButton.survivalSelect:
			return _SelectSurvivalButton;
		case GUIButton.primarySelect:
			return _SelectPrimaryButton;
		case GUIButton.challengeSelect:
			return _SelectChallengeButton;
		case GUIButton.taskToClaim:
			return _DailyTasksScreen.GetFirstClaimButton();
		default:
			DDebug.LogError("No such button handled: " + button);
			return null;
		}
	}

	public GameObject GetGoButtonForTask(DailyTask task) {
		return _DailyTasksScreen.GetGoButtonOf(task);
	}

	/// <summary>
	/// Captures the collider centres with the same formula Show uses, so later tooltips appear at
	/// the positions the buttons had at Start even if they move.
	/// </summary>
	void StoreOriginalPOsitionsOfSomeObjects() {
		
		_objectsWithOriginalPosStored = new List<GameObject>() {
			_SelectSniperButton,
			_SelectSurvivalButton,
			_SelectPrimaryButton,
			_SelectChallengeButton
		};
		
		_originalPositions = new Vector3[_objectsWithOriginalPosStored.Count];
		for(int i = 0; i < _objectsWithOriginalPosStored.Count; ++i) {
			GameObject button = _objectsWithOriginalPosStored[i];
			BoxCollider collider = button.GetComponentOnSelfOrInChilds<BoxCollider>();
			// Buttons without a collider are replaced by null so IndexOf stops matching them, and
			// their stored position stays zero.
			if(collider == null) {
				_objectsWithOriginalPosStored[i] = null;
				continue;
			}
			_originalPositions[i] = collider.transform.parent.TransformPoint(collider.transform.localPosition + 
				new Vector3(collider.center.x * collider.transform.parent.localScale.x,
					collider.center.y * collider.transform.parent.localScale.y, collider.center.z * collider.transform.parent.localScale.z));
		}
	}
}
