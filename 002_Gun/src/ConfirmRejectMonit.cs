/*
 * Confirmation popup with a second, cancel button, wired up in Awake after the base class wires
 * the confirm button.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class ConfirmRejectMonit : ConfirmMonit
{
    public GameObject cancelButton;

    public UIText cancelButtonLabel;

    
    /// <summary>
    /// Sets the action that is called when user presses the 'cancel' button
    /// </summary>
    public Action<GameObject> onCancelClick;


    protected override void ShowPopup()
    {
        base.ShowPopup();
        // These labels replace the base default label; a non-empty buttonLabel passed to Show
        // still overrides the confirm label afterwards.
        SetConfirmButtonLabel(Localization.Get("confirmationConfirm"));
        SetCancelButtonLabel(Localization.Get("confirmationCancel"));
    }

    public void SetCancelButtonVisible(bool visible)
    {
        if (cancelButton != null)
        {
            cancelButton.SetActive(visible);
        }
    }

    public void SetButtonsVisible(bool cancel, bool confirm)
    {
        SetCancelButtonVisible(cancel);
        SetConfirmButtonVisible(confirm);
    }

    protected void Awake()
    {
        base.Awake();
        if (cancelButton != null)
        {
            UIButtonDelegate td = cancelButton.SafeComponent<UIButtonDelegate>();
            td.onClickHandler = InfoPanelOnCancelClick;
        }
    }

    /// <summary>
    /// Hide runs first; ConfirmMonit.Hide clears only onConfirmClick, so onCancelClick is still set
    /// when it is invoked here.
    /// </summary>
    protected virtual void InfoPanelOnCancelClick()
    {
        Hide();
        if (onCancelClick != null)
        {
            onCancelClick(gameObject);
        }
    }

    public void SetCancelButtonLabel(string cancelLabelText)
    {
        if (cancelButtonLabel != null)
        {
            if (!string.IsNullOrEmpty(cancelLabelText))
            {
                cancelButtonLabel.text = cancelLabelText;
            }
        }
    }
}
