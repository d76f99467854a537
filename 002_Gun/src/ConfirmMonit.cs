/*
 * Confirmation popup with one confirm button. Show routes its four arguments through
 * AbstractPopup.Show so a queued request can be replayed by ShowDequeuedPopup. ShowPopup resets
 * the button color and label before the caller's texts are applied. The confirm click runs
 * onConfirmClick before Hide, which clears that callback.
 */
using System;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// Модальное окно с вопросом. Есть кнопка подтвердить и отменить.
/// </summary>
public class ConfirmMonit : SimpleMonit
{
    /// <summary>
    /// Кнопка подтверждения.
    /// </summary>
    public GameObject confirmButton;

    /// <summary>
    /// Текст кнопки подтверждения.
    /// </summary>
    public UIText confirmButtonLabel;

    /// <summary>
    /// Событие для подтверждения.
    /// </summary>
    public Action<GameObject> onConfirmClick;

    /// <summary>
    /// Цвет кнопки по-умолчанию.
    /// </summary>
    private Color? _defaultConfirmButtonColor;

    /// <summary>
    /// Проверить видимость кнопки подтверждения.
    /// </summary>
    /// <param name="visible">Отображать или нет кнопку?</param>
    public void SetConfirmButtonVisible(bool visible)
    {
        if (confirmButton != null)
        {
            confirmButton.SetActive(visible);
        }
    }


    protected override void Awake()
    {
        base.Awake();
        SetDefaultButtonAction();
    }


    /// <summary>
    /// Отображение модального окна и заголовка с подтверждением.
    /// </summary>
    /// <param name="title">Заголовок.</param>
    /// <param name="message">Подтверждение.</param>
    /// <param name="buttonLabel">Имя кнопки подтверждения.</param>
    public virtual void Show(string title, string message, string buttonLabel, bool queue = false)
    {
        // The four trailing arguments become the saved showParams that ShowDequeuedPopup unpacks
        // by position; false means the request was queued and nothing is shown yet.
        if (!Show(queue, title, message, buttonLabel, queue)) return;

        // ShowPopup resets the label to the localized default, so the caller's texts are applied
        // only after it.
        ShowPopup();
        
        SetMessage(message);
        SetTitle(title);
        SetConfirmButtonLabel(buttonLabel);
    }

    protected override void ShowPopup()
    {
        base.ShowPopup();
        SetConfirmButtonDefaultColor();
        SetDefaultButtonLabel();
    }


    public override void Hide()
    {
        base.Hide();
        // Cleared so a later showing of the same instance does not run a handler left over from an
        // earlier showing.
        onConfirmClick = null;
    }


    /// <summary>
    /// Установка цвета подтверждения.
    /// </summary>
    /// <param name="color">Цвет.</param>
    public void SetConfirmButtonColor(Color color)
    {
        if (confirmButton != null)
        {
            PredefinedColor colorProvider = confirmButton.GetComponent<PredefinedColor>();
            if (colorProvider != null)
            {
                // The saved default is whatever color was current at the last call, so two
                // overrides in a row save the first override color.
                _defaultConfirmButtonColor = colorProvider.GetCurrentColor();
                colorProvider.SetColor(color);
                return;
            }

            UISprite spriteProvider = confirmButton.GetComponent<UISprite>();
            if (spriteProvider != null)
            {
                _defaultConfirmButtonColor = spriteProvider.color;
                spriteProvider.color = color;
                return;
            }
        }
    }

    public void SetConfirmButtonLabel(string confirmLabelText)
    {
        if (confirmButtonLabel != null)
        {
            if (!string.IsNullOrEmpty(confirmLabelText))
            {
                confirmButtonLabel.text = confirmLabelText;
            }
        }
    }

    /// <summary>
    /// SetConfirmButtonColor overwrites _defaultConfirmButtonColor with the current color, so the
    /// field is nulled after the call, not before.
    /// </summary>
    public void SetConfirmButtonDefaultColor()
    {
        if (_defaultConfirmButtonColor != null)
        {
            SetConfirmButtonColor((Color) _defaultConfirmButtonColor);
            _defaultConfirmButtonColor = null;
        }
    }

    private void SetDefaultButtonLabel() 
    {
        if (confirmButtonLabel != null)
        {
            confirmButtonLabel.text = Localization.Get("okbutton");
        }
    }


    private void SetDefaultButtonAction()
    {
        if (confirmButton != null)
        {
            UIButtonDelegate td = confirmButton.SafeComponent<UIButtonDelegate>();
            td.onClickHandler = InfoPanelOnConfirmClick;
        }
    }


    /// <summary>
    /// Вызывается при нажатии на кнопку подтверждения. 
    /// </summary>
    protected void InfoPanelOnConfirmClick()
    {
        if (onConfirmClick != null)
        {
            onConfirmClick(gameObject);
        }

        Hide();
    }


    protected override void ShowDequeuedPopup(object[] showParams)
    {
        base.ShowDequeuedPopup(showParams);
        // Only a four-element array, as built by Show, is replayed; anything else shows nothing.
        if (showParams != null && showParams.Length == 4)
        {
            Show((string)showParams[0], (string)showParams[1], (string)showParams[2], (bool)showParams[3]);
        }
    }
}
