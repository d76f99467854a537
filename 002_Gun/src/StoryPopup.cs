/*
 * A story popup with a localized title and description that closes either on a tap anywhere or
 * through a button that runs a caller's action. Show fills in the texts, blocks the system back
 * button and picks the mode through animator bools. Hide clears those bools and starts a coroutine
 * that deactivates the object once the base layer reaches "Hidden", then releases the back button.
 * The most recently awakened instance is exposed statically until it is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class StoryPopup : AbstractPopup
{
	[SerializeField]
	private UIButtonDelegate _Button;
	[SerializeField]
	private UILabelExt _ButtonText;
	[SerializeField]
	private UIButtonDelegate _CloseButton;
	[SerializeField]
	private UIButtonDelegate _TapToCloseButton;
	[SerializeField]
	private Animator tapToContinueAnimator;
	[SerializeField]
	private UILabelExt _Title;
	[SerializeField]
	private UILabelExt _Description;

	private Animator anim;

	public static StoryPopup Instance;
    
	int showAnimHash = Animator.StringToHash("Show");
	int showButtonAnimHash = Animator.StringToHash("ShowButton");

	private void Awake()
	{
		Instance = this;

		anim = GetComponent<Animator>();

		_CloseButton.onClickHandler = Hide;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Instance = null;
	}

	public void Show(string titleKey, string descriptionKey, bool hasButton = false, UIButtonDelegate.UIDelegate onClick = null, string buttonTextKey = "", string titleString = "", string descriptionString = "")
	{
		MenuHubController.BlockSystemBackbutton = true;

		gameObject.SetActive(true);

		// "{0}" in the localized text is replaced by the optional literal string; for example,
		// "Level {0}" with titleString "3" becomes "Level 3".
		_Title.text       = Localization.Get(titleKey).Replace("{0}", titleString);
		_Description.text = Localization.Get(descriptionKey).Replace("{0}", descriptionString);

		// Clearing the handler first drops anything a previous Show added, because the tap branch
		// appends Hide with +=.
		_TapToCloseButton.onClickHandler = null;

		// Without button mode, onClick runs on the tap, followed by the Hide that the else branch
		// appends.
		if(onClick != null && !hasButton)
		{
			_TapToCloseButton.onClickHandler = onClick;
		}

		// Button mode needs both hasButton and onClick; hasButton alone falls back to
		// tap-to-close.
		if(hasButton && onClick != null)
		{
			tapToContinueAnimator.SetBool(showAnimHash, false);
			_CloseButton.gameObject.SetActive(true);

			if (!String.IsNullOrEmpty(buttonTextKey))
			{
				_ButtonText.text = Localization.Get(buttonTextKey);
			}

			anim.SetBool(showButtonAnimHash, true);
			_Button.onClickHandler = (() =>
			{
				onClick();
				Hide();
			});
		}
		else
		{
			tapToContinueAnimator.SetBool(showAnimHash, true);
			_CloseButton.gameObject.SetActive(false);
			_TapToCloseButton.onClickHandler += Hide;
			anim.SetBool(showAnimHash, true);
		}
	}

	public override void Hide()
	{
		tapToContinueAnimator.SetBool(showAnimHash, false);
		anim.SetBool(showAnimHash, false);
		anim.SetBool(showButtonAnimHash, false);

		StartCoroutine(WaitForAnimToEnd());
	}

	IEnumerator WaitForAnimToEnd()
	{
		// Checks once per frame. If the animator never reaches "Hidden", the object stays active
		// and the back button stays blocked.
		while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
		{
			yield return null;
		}

		MenuHubController.BlockSystemBackbutton = false;
		gameObject.SetActive(false);
	}
	protected override void ShowDequeuedPopup(object[] showParams)
	{
		// Queued parameters are used only when there are exactly five, in this order: title key,
		// description key, hasButton, onClick, button text key. Any other count is ignored.
		if(showParams != null && showParams.Length == 5)
		{
			Show((String)showParams[0], (String)showParams[1], (Boolean)showParams[2], (UIButtonDelegate.UIDelegate)showParams[3], (String)showParams[4]);
		}
	}
}
