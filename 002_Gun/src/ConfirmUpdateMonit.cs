/*
 * Extends the simple popup with one confirm button whose label, color and click callback can
 * change per showing. Show passes the queueing check first; ShowPopup then resets color and label
 * to defaults, and only after that is the caller's label applied. SetConfirmButtonColor keeps the
 * color it replaced so that SetConfirmButtonDefaultColor can restore it once.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class ConfirmUpdateMonit : SimpleMonit
{
	public GameObject confirmButton;

	public UIText confirmButtonLabel;

	public Action<GameObject> onConfirmClick;

	/// <summary>
	/// Color replaced by the latest SetConfirmButtonColor call; null means there is nothing to
	/// restore.
	/// </summary>
	private Color? _defaultConfirmButtonColor;

	protected override void Awake()
	{
		base.Awake();
		SetDefaultButtonAction();
	}

	public void SetConfirmButtonVisible(bool visible)
	{
		if (confirmButton != null)
		{
			confirmButton.SetActive(visible);
		}
	}

	public virtual void Show(string title, string message, string buttonLabel, bool queue = false)
	{
		// queue goes in twice: as the enqueue flag and as the fourth stored value that
		// ShowDequeuedPopup reads back.
		if (Show(queue, title, message, buttonLabel, queue))
		{
			ShowPopup();
			SetMessage(message);
			// This runs after ShowPopup has set the localized default label, so a non-empty
			// buttonLabel replaces it and an empty one keeps it.
			if (confirmButtonLabel != null && !string.IsNullOrEmpty(buttonLabel))
			{
				confirmButtonLabel.text = buttonLabel;
			}
		}
	}

	protected override void ShowPopup()
	{
		base.ShowPopup();
		SetConfirmButtonDefaultColor();
		SetDefaultButtonLabel();
	}

	public override void Hide()
	{
	}

	public void SetConfirmButtonColor(Color color)
	{
		if (confirmButton != null)
		{
			PredefinedColor predefinedColor = confirmButton.GetComponent<PredefinedColor>();
			if (predefinedColor != null)
			{
				// PredefinedColor is checked first; UISprite is used only when that component is
				// absent.
				_defaultConfirmButtonColor = predefinedColor.GetCurrentColor();
				predefinedColor.SetColor(color);
				return;
			}
			UISprite sprite = confirmButton.GetComponent<UISprite>();
			if (sprite != null)
			{
				_defaultConfirmButtonColor = sprite.color;
				sprite.color = color;
			}
		}
	}

	public void SetConfirmButtonDefaultColor()
	{
		if (_defaultConfirmButtonColor.HasValue)
		{
			SetConfirmButtonColor(_defaultConfirmButtonColor.GetValueOrDefault());
			// Cleared after the call, because SetConfirmButtonColor stores the color it replaces
			// again.
			_defaultConfirmButtonColor = null;
		}
	}

	private void SetDefaultButtonLabel()
	{
		if (confirmButtonLabel != null)
		{
			confirmButtonLabel.text = Localization.Get("okbutton", unusedTextAsDefault: true);
		}
	}

	private void SetDefaultButtonAction()
	{
		if (confirmButton != null)
		{
			confirmButton.SafeComponent<UIButtonDelegate>().onClickHandler = InfoPanelOnConfirmClick;
		}
	}

	protected void InfoPanelOnConfirmClick()
	{
		if (onConfirmClick != null)
		{
			onConfirmClick(base.gameObject);
		}
	}

	protected override void ShowDequeuedPopup(object[] showParams)
	{
		base.ShowDequeuedPopup(showParams);
		// The base call acts only on three-element arrays, so for four elements only this branch
		// runs, replaying title, message, label and queue in Show's order.
		if (showParams != null && showParams.Length == 4)
		{
			Show((string)showParams[0], (string)showParams[1], (string)showParams[2], (bool)showParams[3]);
		}
	}
}
