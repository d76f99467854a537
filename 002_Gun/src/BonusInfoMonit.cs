/*
 * Info popup that shows either a fixed message or, when timerFunction is set, a live countdown
 * rebuilt every frame that hides the popup once it reaches zero.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class BonusInfoMonit : SimpleMonit
{
    public delegate long TimerFunction();

    public GameObject confirmButton;
    /// <summary>
    /// Returns the seconds remaining; it is called once per frame while set, and negative results
    /// are clamped to zero.
    /// </summary>
    public TimerFunction timerFunction;
    public Action<GameObject> onConfirmClick;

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
        if (confirmButton != null)
        {
            UIButtonDelegate td = confirmButton.SafeComponent<UIButtonDelegate>();
            td.onClickHandler = InfoPanelOnConfirmClick;
        }
    }

    public void Update()
    {
        if (timerFunction != null)
        {
            long secondsLeft = Math.Max(timerFunction(), 0);
            // Hours are not wrapped: 3725 seconds gives 3725/3600 = 1, 3725/60%60 = 2, 3725%60 =
            // 5, i.e. "01:02:05".
            string time = string.Format("{0:00}:{1:00}:{2:00}", secondsLeft / 3600, secondsLeft / 60 % 60, secondsLeft % 60);
            // The bracketed tags around the time are label color markup.
            message.text = Localization.Get("bonusWillBeAvailableIn") + " [F67B01]" + time + "[-]";
            if (secondsLeft <= 0)
            {
                Hide();
            }
        }
        else
        {
            message.text = Localization.Get("starbonuswithtimer");
        }
    }

    /// <summary>
    /// Here the popup hides before the callback runs.
    /// </summary>
    protected void InfoPanelOnConfirmClick()
    {
        Hide();
        if (onConfirmClick != null) onConfirmClick(gameObject);
    }
}
