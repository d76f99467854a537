/*
 * Teaches claiming the star chest. The first step goes to the world view and adjusts the
 * StarBonusManager counts. The second sets the box to 12, shows a tooltip on the star bonus
 * button, and after the claim waits for the summary popups. Erase resets the completion flag, the
 * box, the gathered count and the bonus timer.
 */
using Galnovia.Interfaces;
using UnityEngine;
using UnityHelpers;

public class TutorialClaimStarChestState : TutorialState
{
    private const string ID = "ClaimStarChest";

    public TutorialClaimStarChestState(ICoroutable coroutinesRunner)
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
        StarBonusManager.SetOrResetStarsInBox(0);
        StarBonusManager.StarsGathered = 0;
        StarBonusTimeManager.ResetTimer(0);
    }

    protected override void MarkStateFinished(bool value)
    {
        SetStateComplete(ID, value);
    }

    protected override void DefineAllSteps()
    {
        DefineGotoMissionsView();
        DefineCollectStarCrate();
    }

    private void DefineGotoMissionsView()
    {
        TutorialStepGotoMenuView stepGotoMissionsView = new TutorialStepGotoMenuView(_coroutinesRunner);
        stepGotoMissionsView.OnEnter += delegate
		{
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
            // Example: with 5 stars gathered, 7 are needed and passed to the box. With 0 gathered
            // the result is 12, so gathered is raised to 3 and the needed count drops to 9.
            int starsNeedForStarBox = 12 - StarBonusManager.StarsGathered;
            if(starsNeedForStarBox >= 12)
            {
                StarBonusManager.StarsGathered = 3;
                starsNeedForStarBox = 9;
            }

            StarBonusManager.SetOrResetStarsInBox(starsNeedForStarBox);
		};
        stepGotoMissionsView.OnExit += delegate
        {          
            MakeMissionsScreenButtonsVisisble(false);
            MakeWeeklyRewardsButtonVisible(true);
            MakeDailyTasksVisible(true);
            MakeStarsCrateVisible(true);
        };
        AddStep(stepGotoMissionsView);
    }
    
    private void DefineCollectStarCrate()
    {
        TutorialStateStep collectFreeCrate = new TutorialStateStep();

        EvtDelegate onStarRewardsHidden = delegate
        {
            collectFreeCrate.Exit();
        };

        collectFreeCrate.OnEnter += delegate
        {
            // There is no delay when 12 or more stars are already gathered; otherwise one second
            // passes before the box is set to 12.
            float waitForAnim = StarBonusManager.StarsGathered >= 12 ? 0f : 1f;
            UnityHelpers.Delayed.Call(waitForAnim, delegate
            {

                StarBonusManager.SetOrResetStarsInBox(12);
                TooltipsManagerMainMenu.instance.ShowTooltipForButton(TooltipsManagerMainMenu.GUIButton.starBonus, Localization.Get("tutorialcollectstarbonus"), true,
                    MenuSpeechBubble.BubblePointerDirection.leftBottom, new Vector2(0.3f, 0), (MenuTutorialStep.ExtraParams)0, delegate
                {
                    MarkStateFinished(true);
                    // The exit listener is registered only inside the tooltip callback, after the
                    // flag is set, so the step cannot end before the chest is claimed.
                    Evt.Register("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", onStarRewardsHidden);
                });

            });
        };

        collectFreeCrate.OnExit += delegate
        {
            Evt.Unregister("PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED", onStarRewardsHidden);
        };
        
        AddStep(collectFreeCrate);
    }
}
