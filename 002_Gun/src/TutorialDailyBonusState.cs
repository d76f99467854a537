/*
 * Shows the weekly rewards popup as a tutorial. The player is taken to the world view with the
 * screen and back button blocked, then the popup is displayed and the step waits for it to close.
 * Claiming a bonus whose name contains "dailyBonus_day" marks the state finished, but the step
 * ends only when the popup is hidden. If a day is already counted toward the weekly reward, a
 * failure is reported instead. Erase zeroes the grenades, the completed-day count and the current
 * day.
 */
using System;
using Galnovia.Interfaces;
using UnityEngine;
using UnityHelpers;

public class TutorialDailyBonusState : TutorialState
{
    private const string ID = "DailyBonus";

    public TutorialDailyBonusState(ICoroutable coroutinesRunner)
        : base(coroutinesRunner)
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

    public override void Erase()
    {
        MarkStateFinished(false);

        UserPreferences.Grenades = 0;
        Gun.Features.DailyRewards.WeeklyRewardsController.DaysCompletedForWeeklyReward = 0;
        // new DateTime() is DateTime.MinValue.
        Gun.Features.DailyRewards.WeeklyRewardsController.CurrentDay = new DateTime();
    }

    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }

    protected override void DefineAllSteps()
    {
        DefineGotoMissionsView();
        DefineDisplayDailyBonusPopup();
    }

    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView stepGotoMissionsView = new TutorialStepGotoMenuView(_coroutinesRunner);
        stepGotoMissionsView.OnEnter += delegate
        {
            TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
            MenuHubController.BlockSystemBackbutton = true;
        };
        stepGotoMissionsView.OnExit += delegate
        {
            MakeMissionsScreenButtonsVisisble(false);
        };
        AddStep(stepGotoMissionsView);
    }

    private void DefineDisplayDailyBonusPopup()
    {
        TutorialStateStep displayDailyBonus = new TutorialStateStep();

        EvtDelegate onDailyBonusHidden = delegate
        {
            displayDailyBonus.Exit();
        };

        EvtDelegate<string, VirtualGoodsPack> onDailyBonusClaimed = delegate (string bonusName, VirtualGoodsPack rewardsPack)
         {
            // The weekly rewards button is shown on any bonus event, but only daily-bonus names
            // finish the state. Hiding the popup without such a claim leaves the state unfinished.
            MakeWeeklyRewardsButtonVisible(true);
            if (bonusName.Contains("dailyBonus_day"))
            {
                MarkStateFinished(true);
            }
        };

        displayDailyBonus.OnEnter += delegate
        {
            if(Gun.Features.DailyRewards.WeeklyRewardsController.DaysCompletedForWeeklyReward > 0)
            {
                // Returning here skips the listeners and the popup; the failure goes through the
                // base coroutine.
                _coroutinesRunner.StartCoroutine(DelayedNotifySthWrong(displayDailyBonus));
                return;
            }
            // Listeners are registered before the popup is requested, so its events are not
            // missed.
            Evt<string, VirtualGoodsPack>.Register("GameAnalytics.VirtualGoodsBonus", onDailyBonusClaimed);
            Evt.Register("WeeklyRewardsPopup.POPUP_HIDDEN", onDailyBonusHidden);
            Gun.Features.DailyRewards.WeeklyRewardsController.DisplayWeeklyRewardsPopup(null, 0.7f);
        };

        displayDailyBonus.OnExit += delegate
        {
            Evt.Unregister("WeeklyRewardsPopup.POPUP_HIDDEN", onDailyBonusHidden);
            Evt<string, VirtualGoodsPack>.Unregister("GameAnalytics.VirtualGoodsBonus", onDailyBonusClaimed);
        };

        AddStep(displayDailyBonus);
    }
}
