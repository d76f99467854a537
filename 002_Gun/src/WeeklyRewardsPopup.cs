/*
 * Shows the weekly rewards popup. Show refuses duplicate or queued displays and defers to
 * AbstractPopup.Show. It then shows the close button only if today's reward was taken, sets each
 * card's state and schedules a sound and a speech bubble. Cards are marked claimed, claimable or
 * future from the completed-day count modulo 7. Hide releases the blockers that
 * WeeklyRewardsController locked and unloads the popup.
 */
using UnityEngine;
using UnityHelpers;

public class WeeklyRewardsPopup : AbstractPopup
{
    public struct Events
    {
        public const string POPUP_HIDDEN = "WeeklyRewardsPopup.POPUP_HIDDEN";
    }

    [SerializeField] Gun.Features.DailyRewards.WeeklyRewardCardContainer[] cards;

    [SerializeField] private MenuSpeechBubble _SpeechBubble;
    [SerializeField] private GameObject _BreastArea;
    public UIButtonDelegate closeBtn;
    /// <summary>
    /// Reassigned in Start from the children. Cards fire "WeaponLoaded" on it once their icons are
    /// ready.
    /// </summary>
    public Animator myAnim;

    public void Start()
    {
        closeBtn.onClickHandler = ClosePopup;
        myAnim = GetComponentInChildren<Animator>();

        // Clicking this area shows a speech bubble and dispatches a sound event.
        _BreastArea.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
        {
            ShowSpeechBubble("PERVERT!");
            Evt.Dispatch("MainMenuSoundsEffects.BOOBS_CLICKED");
        };
    }

    public void AssignCards()
    {
        // The reward set depends on whether fewer than 7 days have been completed.
        var rewards = Gun.Features.DailyRewards.WeeklyRewardsController.IsFirstWeek
            ? Gun.Features.DailyRewards.WeeklyRewardsController.Instance.firstWeekDailyRewards
            : Gun.Features.DailyRewards.WeeklyRewardsController.Instance.nextWeekDailyRewards;
        for (int i = 0; i < cards.Length; i++)
        {
            Gun.Features.DailyRewards.WeeklyRewardCardContainer.CardType type;
            // Example: 9 completed days gives day 2. Cards 0 and 1 are claimed, card 2 is
            // claimable or future, and cards 3 onward are future.
            var day = Gun.Features.DailyRewards.WeeklyRewardsController.DaysCompletedForWeeklyReward % 7;
            if (i < day)
                type = Gun.Features.DailyRewards.WeeklyRewardCardContainer.CardType.CLAIMED;
            else if (i == day)
            {
                // Once today's reward is taken, today's card behaves like a future card.
                if (Gun.Features.DailyRewards.WeeklyRewardsController.DailyRewardHasBeenTaken)
                {
                    type = Gun.Features.DailyRewards.WeeklyRewardCardContainer.CardType.FUTURE_REWARD;
                    cards[i].SetOnClickHandler(OnFutureDayClicked);
                }
                else
                    type = Gun.Features.DailyRewards.WeeklyRewardCardContainer.CardType.CLAIMABLE;
            }
            else
            {
                type = Gun.Features.DailyRewards.WeeklyRewardCardContainer.CardType.FUTURE_REWARD;
                cards[i].SetOnClickHandler(OnFutureDayClicked);
            }

            // The day passed to the card is 1-based, and rewards needs an entry at every card
            // index.
            cards[i].SetReward(i + 1, rewards[i], type, this, OnRewardClaimed);
        }
    }

    public void DisplayCallToAction()
    {
        if (Gun.Features.DailyRewards.WeeklyRewardsController.DailyRewardHasBeenTaken)
            ShowSpeechBubble(Localization.Get("comebacktommorow"));
        else
            ShowSpeechBubble(Localization.Get("claimyourdailybonus"));
    }

    public override void Hide()
    {
        // Releases the locks and blocks set in DisplayWeeklyRewardsPopup, unlocking before
        // unblocking.
        PopupCanvasBlocker.Unlock();
        MenuScreenBlocker.Unlock();
        PopupCanvasBlocker.Unblock();
        MenuScreenBlocker.Unblock();
        PopupLoader.Instance.UnloadPopup<WeeklyRewardsPopup>();
        OnOutroFinish();
        Evt.Dispatch(Events.POPUP_HIDDEN);
    }

    public void Show(float callToActionDelay, float soundDelay)
    {
        if (IsCurrPopupDisplayed()) return;
        if (IsCurrPopupEnqueued()) return;

        // Nothing below runs when the base Show declines.
        if (!base.Show(true, callToActionDelay, soundDelay)) return;

        gameObject.SetActive(true);
        // The close button appears only after today's claim, so until then the popup cannot be
        // dismissed with it.
        closeBtn.gameObject.SetActive(Gun.Features.DailyRewards.WeeklyRewardsController.DailyRewardHasBeenTaken);
        AssignCards();
        OnIntroFinish();

        // Both delayed calls are passed gameObject along with their delays.
        UnityHelpers.Delayed.Call(soundDelay, () => Evt.Dispatch("MainMenuSoundsEffects.ROTATING_CARD"), gameObject);
        UnityHelpers.Delayed.Call(callToActionDelay, () => DisplayCallToAction(), gameObject);
    }

    private void ShowSpeechBubble(string speechText)
    {
        if (_SpeechBubble != null)
            _SpeechBubble.Show(speechText, MenuSpeechBubble.BubblePointerDirection.leftTop);
        else
            DDebug.LogError("No speach bubble attached");
    }

    private void ClosePopup()
    {
        Evt.Dispatch("MainMenuSoundsEffects.CANCEL_PRESSED");
        PopupCanvasBlocker.Unlock();
        MenuScreenBlocker.Unlock();
        PopupCanvasBlocker.Unblock();
        MenuScreenBlocker.Unblock();
        Hide();
    }

    /// <summary>
    /// Passed to every card as its claim callback.
    /// </summary>
    private void OnRewardClaimed()
    {
        Evt.Dispatch("MainMenuSoundsEffects.DAILY_REWARD_TAKEN");
        ShowSpeechBubble(Localization.Get("comebacktommorow"));
    }

    private void OnFutureDayClicked()
    {
        Evt.Dispatch("MainMenuSoundsEffects.OK_PRESSED");
        ShowSpeechBubble(Localization.Get("rewardwillbeavaliableinfuture"));
    }

    protected override void ShowDequeuedPopup(object[] showParams)
    {
        // Expects the two floats in Show's order (callToActionDelay, soundDelay), and any other
        // parameter count is ignored.
        if (showParams.Length == 2)
            Show((float) showParams[0], (float) showParams[1]);
    }
}
