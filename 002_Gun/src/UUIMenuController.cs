/*
 * Drives the slide-out menu stripe: a toggle shows or hides it, and that staggers per-button move
 * coroutines, spins the icon and fades an overlay. It also keeps one highlighted hub button in
 * step with the view shown by UIMap. Start caches the hub buttons and two button rows. It shifts
 * the rows off their resting spots so the show animation can move them back. menuShown is shared
 * state: each move coroutine checks it so a later toggle cancels an earlier animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UUIMenuController : MonoBehaviour
{
	public static UUIMenuController instance = null;
	[SerializeField] private GameObject MenuStripe;
	private MenuHubButtons[] MenuButtonsContainer;
	private Transform MenuButtonsParent;
	private Transform[] MenuButtons;
	private Vector3[] MenuButtonsStartPositions;
	private Transform MenuRestButtonsParent;
	private Transform[] MenuRestButtons;
	private Vector3[] MenuRestButtonsStartPositions;
	[SerializeField] private Image FadeImage;
	[SerializeField] private RectTransform MenuButtonIcon;
	[SerializeField] private GameObject BackgroundHideMenuButton;
	private bool menuShown = false;
	private int previousButtonClicked = -1;

	private void Awake ()
	{
		// Subscribes before the singleton check, so a duplicate also subscribes; OnDestroy removes
		// the handler again.
		UIMap.instance.OnNodeChanged += UnclickMenuButtons;

		if (instance == null) {
			instance = this;
		} else {
			this.gameObject.SetActive (false);
		}
	}

	private void OnDestroy ()
	{
		Debug.Log ("+++ UUIMenuController.OnDestroy");

		if (UIMap.exists) {
			UIMap.instance.OnNodeChanged -= UnclickMenuButtons;
		}

		if (instance == this) {
			instance = null;
		}
	}

	private void Start ()
	{
		MenuHubButtons._MainBlueColor = ArsenalUI.instance.mainBlueButtons;

		MenuStripe.SetActive (false);
		InitMainMenuButtons ();
		InitButtons (ref MenuButtonsParent, "MenuButtons", ref MenuButtons, ref MenuButtonsStartPositions, Vector3.up / 2f);
		InitButtons (ref MenuRestButtonsParent, "RestButtons", ref MenuRestButtons, ref MenuRestButtonsStartPositions, Vector3.down / 2f);
	}

	/// <summary>
	/// Buttons for the view now current are left as they are; every other hub button is
	/// unhighlighted.
	/// </summary>
	private void UnclickMenuButtons ()
	{
		if (MenuButtonsContainer != null) {
			foreach (MenuHubButtons button in MenuButtonsContainer) {
				if (button._ViewName != UIMap.instance.CurrentView) {
					button.SetButtonClicked (false);
				}
			}
		}
	}

	/// <summary>
	/// The first child starts out highlighted, and its index is stored so the next click can clear
	/// it.
	/// </summary>
	private void InitMainMenuButtons ()
	{
		Transform parent = MenuStripe.transform.FindChild ("MenuButtons");
		MenuButtonsContainer = new MenuHubButtons[parent.childCount];

		for (int i = 0; i < MenuButtonsContainer.Length; i++) {
			MenuButtonsContainer [i] = new MenuHubButtons (parent.GetChild (i).gameObject);
		}

		previousButtonClicked = 0;
		MenuButtonsContainer [previousButtonClicked].SetButtonClicked (true);
	}

	/// <summary>
	/// Outputs go through ref. If the stripe or the named child is missing, the arrays stay null.
	/// Each child's resting position is saved before it is offset, so with Vector3.up / 2f a button
	/// resting at y=1 is parked at y=1.5.
	/// </summary>
	private void InitButtons (ref Transform buttonsParent, string buttonsParentName, ref Transform[] Buttons, ref Vector3[] StartPositions, Vector3 posToAdd)
	{
		if (MenuStripe != null) // check if stripe available
		{
			buttonsParent = MenuStripe.transform.FindChild (buttonsParentName);

			if (buttonsParent != null) {
				Buttons = new Transform[buttonsParent.childCount];
				StartPositions = new Vector3[buttonsParent.childCount];

				for (int i = 0; i < buttonsParent.childCount; i++) {
					Buttons [i] = buttonsParent.GetChild (i);
					StartPositions [i] = Buttons [i].position;
					Buttons [i].position += posToAdd;
				}
			}
		}
	}

	// MENU BUTTON -- CLICK
	public void OnMenuButtonClicked ()
	{
		NGUITools.PlaySound (UUI.instance.Menu01ButtonSound);

		if (menuShown) {
			HideMenu ();
		} else {
			ShowMenu ();
		}
	}

	/// <summary>
	/// MoveAnim runs before the stripe is activated. Coroutines start on this component, so they
	/// run even while the stripe is inactive.
	/// </summary>
	public void ShowMenu ()
	{
		Debug.Log ("+++ UUIMenuController.ShowMenu");
		AdVedioCallBack.Instance.ShowDelayIcon (AdVedioCallBack.IconType.MenuPanel);
		menuShown = true;
		BackgroundHideMenuButton.SetActive (true);
		MoveAnim (true);
		MenuStripe.SetActive (true);

		MenuScreenBlocker.Block ();
	}

	/// <summary>
	/// The stripe is not deactivated here; MoveButton does that once the last top button settles
	/// and the menu is still hidden.
	/// </summary>
	public void HideMenu ()
	{
		Debug.Log ("+++ UUIMenuController.HideMenu : " + MenuStripe.name);
		Adunion4Unity.Instance.HiddenVideoIcon ();
		BackgroundHideMenuButton.SetActive (false);
		menuShown = false;
		MoveAnim (false);

		MenuScreenBlocker.Unblock ();
	}

	//-- We use this method just so we don't have multiple methods that has the same
	//-- job in the Unity Inspector
	public void OneOfButtonsFromMenuClicked (string viewName)
	{
		OnConcreteMenuButtonClicked (viewName);
	}

	public struct Events
	{
		public const string VIEWS_BUTTONS_SHOWN = "UUIMenuController.VIEWS_BUTTONS_SHOWN";
	}

	/// <summary>
	/// The highlight and the sound happen even for an empty name; only a non-empty name opens a
	/// view and closes the menu.
	/// </summary>
	public void OnConcreteMenuButtonClicked (string viewName)
	{
		SetClickStatesForButtons (viewName);

		NGUITools.PlaySound (UUI.instance.Menu01ButtonSound);
		if (!string.IsNullOrEmpty (viewName)) {
			UIMap.Show (viewName, null);
			if (menuShown) {
				HideMenu ();
			}
		}
	}

	/// <summary>
	/// When the name matches no button, the index becomes -1, so no button stays highlighted.
	/// </summary>
	private void SetClickStatesForButtons (string viewName)
	{
		if (previousButtonClicked != -1 && previousButtonClicked < MenuButtonsContainer.Length) {
			MenuButtonsContainer [previousButtonClicked].SetButtonClicked (false);
		}
		previousButtonClicked = ViewNameToButtonNumber (viewName);

		if (previousButtonClicked != -1) {
			MenuButtonsContainer [previousButtonClicked].SetButtonClicked (true);
		}
	}

	private int ViewNameToButtonNumber (string viewName)
	{
		// Coin and eagle views have no button of their own and highlight the packs button instead.
		if (viewName == "coins" || viewName == "eagles") {
			viewName = "packs";
		}

		for (int i = 0; i < MenuButtonsContainer.Length; i++) {
			if (MenuButtonsContainer [i]._ViewName == viewName) {
				return i;
			}
		}

		return -1;
	}

	// ARSENAL BUTTON IN THE MENU
	// OPENS ARSENAL WITH WEAPON THAT HAS BETTER WEAPON BONUS (PRIMARY OR SECONDARY)
	public void GoToArsenalButtonClicked ()
	{
		WeaponItem highestPowerWeaponItem = null;
		// A tie in power goes to the secondary weapon. The category is set before the view opens.
		if (EquipmentManager.Instance.GetSecondaryWeaponPower () >= EquipmentManager.Instance.GetPrimaryWeaponPower ()) {
			highestPowerWeaponItem = EquipmentManager.Instance.GetSecondaryWeapon ();
		} else {
			highestPowerWeaponItem = EquipmentManager.Instance.GetPrimaryWeapon ();
		}
		UUI.instance.GetArsenalWeaponController ().SetCurrentCattegory (highestPowerWeaponItem.category);
		OneOfButtonsFromMenuClicked ("arsenalUI");
	}

	private void MoveAnim (bool show)
	{
		// Snaps hub buttons to their start position, or half a unit above it when showing;
		// HideUpButtons then eases them from there.
		for (int i = 0; i < MenuButtonsContainer.Length; i++) {
			MenuButtonsContainer [i]._Transform.position = show ? MenuButtonsContainer [i]._StartPos + Vector3.up / 2f : MenuButtonsContainer [i]._StartPos;
		}

		StartCoroutine (RotateArrow ());
		StartCoroutine (Fade (show));
		StartCoroutine (HideUpButtons (show));
		StartCoroutine (HideDownButtons (show));
	}

	/// <summary>
	/// Each button starts 0.03 s after the previous one. The event is sent once all moves have
	/// started, not when they have finished, and on hide as well as show.
	/// </summary>
	IEnumerator HideUpButtons (bool show)
	{
		for (int i = 0; i < MenuButtonsContainer.Length; i++) {
			StartCoroutine (MoveButton (MenuButtonsContainer [i]._Transform, (show) ? MenuButtonsContainer [i]._StartPos + Vector3.up / 1.5f : MenuButtonsContainer [i]._StartPos, i == MenuButtons.Length - 1));
			yield return new WaitForSeconds (.03f);
		}

		Evt.Dispatch (Events.VIEWS_BUTTONS_SHOWN);
	}

	IEnumerator HideDownButtons (bool show)
	{
		for (int i = 0; i < MenuRestButtons.Length; i++) {
			StartCoroutine (MoveButton (MenuRestButtons [i], (show) ? MenuRestButtonsStartPositions [i] + Vector3.down / 1.5f : MenuRestButtonsStartPositions [i], false));
			yield return new WaitForSeconds (.03f);
		}
	}

	IEnumerator MoveButton (Transform button, Vector3 startPos, bool isLast = false)
	{
		bool currentStateOnStart = menuShown;

		// The loop stops if the menu is toggled while it runs, and the button then snaps to this
		// target. Each frame it closes 20 × fixedDeltaTime of the gap, so 0.4 of it at a 0.02 s
		// fixed step.
		while ((Mathf.Abs (button.position.magnitude - startPos.magnitude) > 0.001f) && currentStateOnStart == menuShown) {
			button.position = Vector3.Lerp (button.position, startPos, 20 * Time.fixedDeltaTime);
			yield return null;
		}

		button.position = startPos;

		// Only the final top button, still hidden and not interrupted by a toggle, turns the
		// stripe off.
		if (isLast && currentStateOnStart == menuShown && !menuShown) {
			MenuStripe.SetActive (false);
		}
	}

	IEnumerator RotateArrow ()
	{
		// Ten frames of 18° turn the icon 180° about Y.
		for (int i = 0; i < 10; i++) {
			MenuButtonIcon.Rotate (Vector3.up * 18);
			yield return null;
		}
	}

	IEnumerator Fade (bool show)
	{
		Color c = FadeImage.color;
		// Showing starts transparent and adds 0.1 per frame; hiding starts at 0.9 and removes 0.1
		// per frame, for ten frames either way.
		c.a = (show) ? 0.0f : 0.9f;
		FadeImage.color = c;

		for (int i = 0; i <= 9; i++) {
			if (show) {
				c.a += 0.1f;
			} else {
				c.a -= 0.1f;
			}
			FadeImage.color = c;
			yield return null;
		}
	}
}
