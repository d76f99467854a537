/*
 * Drives the daily tasks screen and keeps it in step with DailyTaskManager. Refresh runs on every
 * enable, on resume from pause, on a REFRESH or tutorial-finished event, and at local midnight. It
 * asks the manager to update, then redraws the task cards, the week's day indicators, the weekly
 * and whole-day rewards and the countdown. UpdateCard wires each card's buttons to the task's own
 * actions followed by this screen's handlers, which spend hard currency, open popups, spawn
 * currency particles and call Refresh again. A shared buttonCooldown flag, cleared only by
 * Refresh, lets one go or claim click act per redraw, and CARDS_ARRANGED is dispatched once every
 * shown card reports its intro animation done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityHelpers;
using UnityEngine;
using Random = UnityEngine.Random;

public class DailyTasksScreen : MonoBehaviour
{
    /// <summary>
    /// Cost in UserPreferences.HardCurrency of swapping one task for another; the same value goes
    /// to the purchase popup and to analytics.
    /// </summary>
    private const int DAILY_TASK_CHANGE_PRICE = 1;
    public GameObject weeklyPanel;
    public GameObject timerPanel;
    public AnimationClip animationClip;

    public UIButtonDelegate closeButton;
    public UIWidget fade;
    public CurrencyParticles coinParticles;
    public CurrencyParticles eagleParticles;
    public Animator dailyCompletedReward;
    public Animator completedCard;
    public Animator weeklyReward;
    public UILabel timeLeftLabel;
    public UIGrid tasksGrid;
    /// <summary>
    /// View name passed to UIMap.Show when a go button is clicked.
    /// </summary>
    public string goToViewOnGoButtonClicked;

    private UIRoot uiRoot;
    private DailyTasksScreenCard[] cards;
    /// <summary>
    /// Indexed by day of the week; Refresh compares each index with DailyTaskManager.CurrDayIndex.
    /// </summary>
    [SerializeField] private DailyTasksScreenDayIndicator[] days;
    [SerializeField] private DailyTasksScreenWeekIndicator _WeekReward;
    [SerializeField] private DailyTasksScreenCurrentDayIndicator _WholeDayReward;
    /// <summary>
    /// Indicator that receives today's progress: the matching day, or _WeekReward when the day
    /// index is past the end of days.
    /// </summary>
    private DailyTasksScreenDayIndicator _currDay;
    /// <summary>
    /// Shared by OnGoButtonClicked and OnClaimButtonClicked, so only the first of these clicks acts
    /// until Refresh clears it.
    /// </summary>
    private bool buttonCooldown = false;
    private bool _cardsArranged = false;
    /// <summary>
    /// Number of cards that have reported the end of their intro animation; reset in UpdateCard.
    /// </summary>
    private int _numCardsCompletedIntro = 0;

    /// <summary>
    /// Animator parameter IDs are hashed once so the SetBool calls skip string lookups.
    /// </summary>
    private readonly int glowAnimHash = Animator.StringToHash("Glow");
    private readonly int claimedAnimHash = Animator.StringToHash("Claimed");
    private readonly int waitAnimHash = Animator.StringToHash("Wait");

    public struct Events
    {
        public const string CARDS_ARRANGED = "DailyTasksScreen.CARDS_ARRANGED";
        public const string REFRESH = "DailyTasksScreen.REFRESH";
    }

    private void Awake()
    {
        // Cards come in hierarchy order, and card i shows CurrentTasks[i].
        cards = GetComponentsInChildren<DailyTasksScreenCard>();

        // Registered for the object's lifetime; OnDestroy unregisters both handlers.
        EvtBase<EvtDelegate>.Register(DailyTasksScreen.Events.REFRESH, OnRefreshEvent);
        EvtBase<EvtDelegate>.Register("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
    }

    public void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// Refreshing on resume makes the screen match the manager's state after time spent in the
    /// background.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
            Refresh();
    }

    public void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(DailyTasksScreen.Events.REFRESH, OnRefreshEvent);
        EvtBase<EvtDelegate>.Unregister("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
    }

    IEnumerator RefreshAtTheEndOfTheDay()
    {
        // Time until local midnight. At 23:59:30.4 it is 29.6 s, which is rounded up to 30 so the
        // refresh lands after the day has turned.
        var waitTime = DateTime.Today.AddDays(1) - DateTime.Now;
        yield return new WaitForSeconds(Mathf.Ceil((float)waitTime.TotalSeconds));
        Refresh();
    }

    private void Refresh()
    {
        // Opening or refreshing the screen marks the new tasks as seen.
        DailyTaskManager.HaveNotSeenNewTasks = false;
        int tasksDone = 0;

        buttonCooldown = false;
        DailyTaskManager.Instance.Refresh();

        // Stops any earlier midnight wait, and any other coroutine on this component, so only one
        // wait is pending.
        StopAllCoroutines();
        StartCoroutine(RefreshAtTheEndOfTheDay());

        // Bounded by both counts: extra tasks get no card, and extra cards are hidden by the next
        // loop.
        for (int i = 0; i < DailyTaskManager.Instance.CurrentTasks.Count && i < cards.Length; i++)
        {
            UpdateCard(cards[i], DailyTaskManager.Instance.CurrentTasks[i]);
            if (DailyTaskManager.Instance.CurrentTasks[i].IsCompleted) tasksDone++;
        }

        for (int i = DailyTaskManager.Instance.CurrentTasks.Count; i < cards.Length; i++)
        {
            // Hides the card's parent object, not the card itself.
            cards[i].transform.parent.gameObject.SetActive(false);
        }

        // Converts the percent to a fraction for the progress bars: 75 becomes 0.75.
        float taskCompletedFraction = DailyTaskManager.Instance.TasksCompletedPercent / 100f;

        var currWeekRewards = DailyTaskManager.Instance.GetCurrWeekDailyRewards();
        for (var i = 0; i < days.Length; ++i)
        {
            // Null when the week has fewer rewards than day indicators; it is only read for later
            // days under the same length check.
            var dailyReward = i < currWeekRewards.Length ? currWeekRewards[i] : null;

            // Days before today show as completed, today as active, and later days as inactive
            // with their reward icon tinted blue.
            if (i == DailyTaskManager.CurrDayIndex)
            {
                _currDay = days[i];
                _currDay.SetState(DailyTasksScreenDayIndicator.State.active);
            }
            else if (i < DailyTaskManager.CurrDayIndex)
            {
                days[i].SetState(DailyTasksScreenDayIndicator.State.completed);
            }
            else
            {
                days[i].SetState(DailyTasksScreenDayIndicator.State.inactive);
                if (i < currWeekRewards.Length)
                    days[i].SetIcon(dailyReward.iconName, new Color(0.074f, 0.56f, 1f, 0.9f));
            }

            var temp = i; //local var used inside the lambda 
            // Each day's button opens a popup for that day's reward. The rewards are read again at
            // click time, and the title shows temp + 1, so index 0 reads as day 1.
            days[i].inactivePanel.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
            {
                var reward = DailyTaskManager.Instance.GetCurrWeekDailyRewards()[temp];
                var title = Localization.Get("Reward").ToUpper() + ": [FFD203]" + Localization.Get("dailyday") + " " +
                            (temp + 1) + "[-]";
                DisplayRewardPopup(reward, title, Localization.Get("weeklyBonusDsc").ToUpper());
            };
        }


        // Skin and weapon rewards show their name; other rewards show their amount label.
        if (DailyTaskManager.WeekCompletedReward.ContainsSkin() || DailyTaskManager.WeekCompletedReward.ContainsWeapon())
        {
            _WeekReward.SetLebel(DailyTaskManager.WeekCompletedReward.rewardName);
        }
            
        else
        {
            _WeekReward.SetLebel(DailyTaskManager.WeekCompletedReward.amountLabel);
        }
        
        _WeekReward.SetIcon(DailyTaskManager.WeekCompletedReward.iconName, new Color(0.96f, 0.76f, 0f, 1f));
        _WeekReward.inactivePanel.SafeComponent<UIButtonDelegate>().onClickHandler =
            OnWeeklyRewardButtonClicked;
        // The weekly reward glows only while the current day index is 6.
        weeklyReward.SetBool(glowAnimHash, DailyTaskManager.CurrDayIndex == 6);

        _WholeDayReward.Button.SafeComponent<UIButtonDelegate>().onClickHandler = OnClaimAllDailyTasksRewardButtonClicked;
        _WholeDayReward.SetDailyProgress(taskCompletedFraction);
        _WholeDayReward.SetIcon(DailyTaskManager.DayCompletedReward.iconName,
            new Color(1f, 1f, 1f, 1f));
        // A weapon shows its name, a skin shows a localized new-skin line above its upper-cased
        // name, and anything else shows its amount.
        if (DailyTaskManager.DayCompletedReward.ContainsWeapon())
            _WholeDayReward.SetLebel(DailyTaskManager.DayCompletedReward.rewardName);
        else if (DailyTaskManager.DayCompletedReward.ContainsSkin())
            _WholeDayReward.SetLebel(Localization.Get("confirmationDscNewSkin").ToUpper() + "\n" +
                                     DailyTaskManager.DayCompletedReward.rewardName.ToUpper());
        else
            _WholeDayReward.SetLebel(DailyTaskManager.DayCompletedReward.amountLabel);
       
        // Runs after the SetLebel calls above, which hid the claim label, so a claimable reward
        // shows the claim label in place of the text.
        if (DailyTaskManager.CanClaimAllTasksCompletedReward)
        {
            _WholeDayReward.SetClaimLabel();
        }
        
        dailyCompletedReward.SetBool(glowAnimHash, DailyTaskManager.CanClaimAllTasksCompletedReward);
        completedCard.SetBool(waitAnimHash, false);
        // The completed card plays its claimed state once the complete-all task has been claimed.
        completedCard.SetBool(claimedAnimHash, DailyTaskManager.Instance.CompleteAllTasksDailyTask.IsClaimed);

        // No day matched when the index is past the last day, so the weekly indicator shows
        // today's progress instead.
        if (DailyTaskManager.CurrDayIndex >= days.Length)
        {
            _currDay = _WeekReward;
        }
        _currDay.SetDailyProgress(taskCompletedFraction);


        // The weekly days and the countdown stay hidden until the tutorial is passed;
        // OnTutorialFinished refreshes the screen to show them.
        var tutorialPassed = TutorialManager.TutorialPassed();
        weeklyPanel.SetActive(tutorialPassed);
        timerPanel.SetActive(tutorialPassed);
        SetTimeLeft();

        // Appears on every refresh while everything for today is claimed, including each time the
        // screen is enabled.
        if (TutorialManager.TutorialPassed() && !DailyTaskManager.Instance.HasUnclaimedTask && 
            DailyTaskManager.IsDailyRewardClaimed())
        {
            DisplayComeBackTomorrowPopup();
        }
    }

    /// <summary>
    /// Returns the claim button of the first card, in card order, that is completed but not yet
    /// claimed, or null if there is none.
    /// </summary>
    public GameObject GetFirstClaimButton()
    {
        for (int i = 0; i < cards.Length; i++)
        {
            if (cards[i].GetState() == DailyTasksScreenCard.State.completed)
            {
                return cards[i].claimButton.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the go button of the card at the same index as task in CurrentTasks, or null if the
    /// task is not shown or is already completed.
    /// </summary>
    public GameObject GetGoButtonOf(DailyTask task)
    {
        for (int i = 0; i < cards.Length && i < DailyTaskManager.Instance.CurrentTasks.Count; i++)
        {
            DailyTask cardTask = DailyTaskManager.Instance.CurrentTasks[i];
            if (cardTask != task)
                continue;

            if (cardTask.IsCompleted)
                continue;

            return cards[i].goButton.gameObject;
        }

        return null;
    }
    
    /// <summary>
    /// Sets one card's text, progress bar, state, button handlers and reward visuals from its task;
    /// Refresh calls it for each shown card.
    /// </summary>
    private void UpdateCard(DailyTasksScreenCard card, DailyTask task)
    {
        int progress = Mathf.RoundToInt(task.Progress * 100f);
        if (!task.IsCompleted && progress >= 100) progress = 99;

        card.taskName.text = task.Description;
        card.progressBar.fillAmount = task.Progress;

        if (!task.IsCompleted)
        {
            card.SetState(DailyTasksScreenCard.State.active);

            // The index is looked up at click time, so it follows the task's position in
            // CurrentTasks at that moment.
            card.changeTaskButton.onClickHandler = () => {
                OnChangeTaskClicked(DailyTaskManager.Instance.CurrentTasks.IndexOf(task), card.gameObject);
            };

            // Delegates run in the order they were added, so the task's own go action runs before
            // the screen navigates.
            if (task.OnGoButtonClicked != null)
            {
                card.goButton.onClickHandler = task.OnGoButtonClicked;
                card.goButton.onClickHandler += OnGoButtonClicked;
            }
            else
                card.goButton.onClickHandler = OnGoButtonClicked;
        }
        else if (!task.IsClaimed)
        {
            card.SetState(DailyTasksScreenCard.State.completed);
            // The assignment replaces handlers from earlier refreshes. The reward is claimed
            // first, then particles spawn at the button, then OnClaimButtonClicked redraws the
            // card as claimed.
            card.claimButton.onClickHandler = task.ClaimReward;
            card.claimButton.onClickHandler += () => SpawnParticles(card.claimButton.transform, task.Reward);
            card.claimButton.onClickHandler += OnClaimButtonClicked;
        }
        else
        {
            card.SetState(DailyTasksScreenCard.State.claimed);
        }
        // Reset for each card, so after a Refresh the count starts from zero for the new round of
        // intro animations.
        _numCardsCompletedIntro = 0;
        // Removing before adding keeps a single subscription when the same card is updated on many
        // refreshes.
        card.OnIntroAnimComplete -= OnCardIntroAnimComplete;
        card.OnIntroAnimComplete += OnCardIntroAnimComplete;

        for (int i = 0; i < card.rewardAmountLabels.Length; i++)
            card.rewardAmountLabels[i].text = task.Reward.amountLabel;
        for (int i = 0; i < card.rewardIcons.Length; i++)
        {
            card.rewardIcons[i].spriteName = task.Reward.iconName;
            // MakePixelPerfect with Free sizes the icon to its sprite. BasedOnHeight then keeps
            // that aspect when the height is set to 35, so a 70×50 sprite ends up 49×35.
            card.rewardIcons[i].keepAspectRatio = UIWidget.AspectRatioSource.Free;
            card.rewardIcons[i].MakePixelPerfect();
            card.rewardIcons[i].keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            card.rewardIcons[i].height = 35;
        }
    }

    private void OnCardIntroAnimComplete()
    {
        // CARDS_ARRANGED fires once every shown card has reported its intro animation finished.
        if (++_numCardsCompletedIntro >= Mathf.Min(DailyTaskManager.Instance.CurrentTasks.Count, cards.Length))
        {
            // The counter keeps rising until the next UpdateCard, so any further report dispatches
            // the event again.
            Evt.Dispatch(Events.CARDS_ARRANGED);
        }
    }

    /// <summary>
    /// taskId is the task's index in CurrentTasks. With too little hard currency a purchase popup
    /// opens first, and its completion callback leads to the same confirmation.
    /// </summary>
    public void OnChangeTaskClicked(int taskId, GameObject card)
    {
        if (UserPreferences.HardCurrency >= DAILY_TASK_CHANGE_PRICE)
        {
            ShowChangeTaskConfirm(taskId, card);
        }
        else
        {
            var ifNotEnoughCoinsCallback =
                new PopupLoader.PopupDelegate<PurchasePopup>((purchasePopup) => {
                    purchasePopup.Show(DAILY_TASK_CHANGE_PRICE, 
                                       false, 
                                       "CHANGE_DAILY_TASK", 
                                       () => ShowChangeTaskConfirm(taskId, card));
                });
            PopupLoader.Instance.GetPopup(ifNotEnoughCoinsCallback, null);
        }
    }

    /// <summary>
    /// Only the first click navigates until Refresh clears buttonCooldown.
    /// </summary>
    public void OnGoButtonClicked()
    {
        if (!buttonCooldown)
        {
            buttonCooldown = true;
            UIMap.Show(goToViewOnGoButtonClicked);
        }
    }
    
    /// <summary>
    /// Runs after the task's ClaimReward in the claim button's delegate chain; the cooldown stops
    /// repeated clicks from refreshing again before the redraw.
    /// </summary>
    public void OnClaimButtonClicked()
    {
        if (!buttonCooldown)
        {
            buttonCooldown = true;
            Refresh();
        }
    }
    
    /// <summary>
    /// On confirm, swaps the task, charges the price, reports the purchase and redraws. The
    /// analytics type name is read after the swap, so it names the new task at that index.
    /// </summary>
    private void ShowChangeTaskConfirm(int taskId, GameObject card)
    {
        PopupLoader.PopupDelegate<ConfirmationPopup> confirmationMsg =
            delegate (ConfirmationPopup popup)
            {
                popup.Show(DAILY_TASK_CHANGE_PRICE,
                    false,
                    Localization.Get("changeTaskHeader"),
                    Localization.Get("changeTaskDescription"),
                    () => {
                        DailyTaskManager.Instance.ChangeTaskAndAnimate(taskId, card);
                        UserPreferences.HardCurrency -= DAILY_TASK_CHANGE_PRICE;
                        Evt<bool, int, string>.Dispatch("GameAnalytics.DailyTaskChangeBought", 
                                                            false, 
                                                            DAILY_TASK_CHANGE_PRICE,
                                                            DailyTaskManager.Instance.CurrentTasks[taskId].GetType().Name);
                        Refresh();
                    });
            };

        PopupLoader.Instance.GetPopup(confirmationMsg, null);
    }



    /// <summary>
    /// Opens a story popup with the dailyTask and come-back-tomorrow keys.
    /// </summary>
    private void DisplayComeBackTomorrowPopup()
    {
        PopupLoader.PopupDelegate<StoryPopup> storyPopup = 
            (popup) =>
            {
                popup.Show("dailyTask", 
                            "dailyTasksStoryPopupComeBackTomorrow",
                            false);
            };

        PopupLoader.Instance.GetPopup(storyPopup, null);
    }

	/// <summary>
	/// When the whole-day reward can be claimed, plays the claimed animation, claims it, spawns
	/// particles at the button and redraws; otherwise it only shows a popup describing the reward.
	/// </summary>
	private void OnClaimAllDailyTasksRewardButtonClicked()
	{	
        if (DailyTaskManager.CanClaimAllTasksCompletedReward)
        {
            completedCard.SetBool(claimedAnimHash, true);
            DailyTaskManager.ClaimAllTasksCompletedReward();
            SpawnParticles(_WholeDayReward.Button.transform, DailyTaskManager.DayCompletedReward);
            Refresh();
        }
        else
        {
            var dailyTaskReward = DailyTaskManager.DayCompletedReward;
            DisplayRewardPopup(dailyTaskReward, Localization.Get("dailyCompletionBonus"), Localization.Get("dailyCompletionBonusDsc").ToUpper());
        }
	}

    private void OnWeeklyRewardButtonClicked()
    {
        // [FFD203] and [-] are NGUI color markup around the reward name.
        var title = Localization.Get("weeklyBonus") + ": [FFD203]" + DailyTaskManager.WeekCompletedReward.rewardName + "[-]";
        DisplayRewardPopup(DailyTaskManager.WeekCompletedReward, title, Localization.Get("weeklyBonusDsc").ToUpper());
    }

    private void DisplayRewardPopup(VirtualGoodsTaskReward reward, string title, string littleTitle)
    {
        PopupLoader.PopupDelegate<TaskRewardPopup> popupDelegate = (tasksPopup) =>
        {
            tasksPopup.Show(reward, title, littleTitle);
        };
        PopupLoader.Instance.GetPopup(popupDelegate, null);
    }

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so each block runs for a reward of that currency type or
	/// for a virtual-goods reward with a positive amount of that currency. A virtual reward with
	/// both currencies spawns both kinds.
	/// </summary>
	private void SpawnParticles(Transform position, TaskReward reward)
	{
        var coinsReward = reward as CoinDailyTaskReward;
        var eaglesReward = reward as EaglesDailyTaskReward;
        var virtualReward = reward as VirtualGoodsTaskReward;
		int amount = 0;
		if (coinsReward != null || virtualReward != null && virtualReward.SoftCurrency > 0)
		{
            amount = coinsReward == null ? (int)virtualReward.SoftCurrency : coinsReward.CoinsAmount;
            // One coin particle per 10 coins, capped at 35: 200 coins give 20, 500 give 35, and
            // under 10 give none.
            CurrencyParticles.SpawnCurrencyParticles(coinParticles.gameObject, Mathf.Min(amount / 10, 35), position);
		}

		if (eaglesReward != null || virtualReward != null && virtualReward.HardCurrency > 0)
		{
            amount = eaglesReward == null ? (int)virtualReward.HardCurrency : eaglesReward.EaglesAmount;
            // One eagle particle per eagle, capped at 35.
            CurrencyParticles.SpawnCurrencyParticles(eagleParticles.gameObject, Mathf.Min(amount, 35), position);
		}
	}

    /// <summary>
    /// Does nothing unless a PromoTimer is on this object. The timer counts down the tasks'
    /// remaining time into timeLeftLabel and calls OnCurrentTasksExpired at the end.
    /// </summary>
    private void SetTimeLeft()
    {
        var promoTimer = GetComponent<PromoTimer>();
        if (promoTimer)
        {
            promoTimer.SetTimer(DailyChallengeController.localTime,
                DailyTaskManager.GetTasksTimeLeft(), timeLeftLabel, PromoTimer.DisplayMode.digital,
                OnCurrentTasksExpired);
        }
    }

    /// <summary>
    /// Refreshes only while the screen is shown in the hierarchy, through Delayed.Call with 3 and
    /// this gameObject.
    /// </summary>
    private void OnCurrentTasksExpired()
    {
        if (gameObject.activeInHierarchy)
            UnityHelpers.Delayed.Call(3, Refresh, gameObject);
    }

    private void OnTutorialFinished()
    {
        OnRefreshEvent();
    }

    /// <summary>
    /// Unity's == reports a destroyed component as null, so an event that arrives after destruction
    /// is ignored.
    /// </summary>
    private void OnRefreshEvent()
    {
        if (this == null)
            return;

        Refresh();
    }
}
