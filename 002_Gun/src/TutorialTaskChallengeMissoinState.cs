using System;
using UnityEngine;
using Galnovia.Interfaces;


public class TutorialTaskChallengeMissoinState : TutorialStatePlayMission
{
    #region Static
    /// <summary>
    /// Persistence key for this state's completion flag.
    /// </summary>
    private const string ID                     = "TaskChallengeMission";
	#endregion
	
	#region Private Variables		
    private ChallengeMission _mission           = null;
	#endregion
	
	#region Public
    public TutorialTaskChallengeMissoinState(ICoroutable coroutinesRunner, ChallengeMission mission) : base(coroutinesRunner)
	{
        _mission				                = mission;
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

        // Erase also locks challenge mode again, so a replay starts with it unavailable.
        UserPreferences.ChallengeUnlocked     = false;
    }
    public override ChallengeMission GetMissionToBePlayed()
    {
        return _mission;
    }
	#endregion
	
	#region Protected
	protected override void MarkStateFinished(bool value)
	{
		SetStateComplete(ID, value);
	}
	protected override void DefineAllSteps()
	{
		DefineGotoMissionsView();
        // Waits for the map unlock animation, so the challenge button is in place before the
        // tooltip points at it.
        DefineWaitForButtonAnimation();        
        DefineSelectChallengeMissions();
        // Passes isChallenge = true, unlike the sniper state.
        DefineLoadMission(_mission, true);
        DefineWaitForMissionComplete();
        DefineWaitForNextMissionClick();
	}
	
	private void DefineGotoMissionsView()
	{
		TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
		
		// Enter
		gotoMissionsViewStep.OnEnter += delegate ()
		{			
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
		};
		
		// Exit
		gotoMissionsViewStep.OnExit += delegate ()
		{
			MakeMissionsScreenButtonsVisisble(false);
            Gun.Map.MapView.Instance.ClickButtonForMissionType(ChallengeMission.Type.primary);


            // Remove challenge limit
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("MapButtonView.Challenge");
            // Make challenge mission available
            Gun.Map.MapView.Instance.UnlockGameType(ChallengeMission.Type.weaponTrial);

            MakeDailyTasksVisible(true);
			MakeStarsCrateVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
			MakeChallengeButtonActive(true);
		};
		
		AddStep(gotoMissionsViewStep);
	}

    protected void DefineWaitForButtonAnimation()
    {
        TutorialStepWaitForMapAnimation waitForMapAnimation = new TutorialStepWaitForMapAnimation(_coroutinesRunner);
        AddStep(waitForMapAnimation);
    }
    private void DefineSelectChallengeMissions()
    {
        TutorialStateStep selectChallengeMissions = new TutorialStateStep();

        selectChallengeMissions.OnEnter += delegate()
        {
            UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.ShowTooltipForButton(
                TooltipsManagerMainMenu.GUIButton.challengeSelect, Localization.Get("tutorialplaychallengemission"), false,
                pointingDirection: MenuSpeechBubble.BubblePointerDirection.bottomLeft,
                bubbleOffsetMultiplier: new Vector2(0.1f, 0.1f),
                onTooltipClick: delegate {
                    selectChallengeMissions.Exit();
                }
            );
        };

        // Exit
        selectChallengeMissions.OnExit += delegate ()
        {
            // The trial timer is reset when the player selects challenge missions, so the
            // tutorial's challenge run starts from a fresh timer.
            WeaponTrialMissionTimer.ResetTimer();
        };

        AddStep(selectChallengeMissions);
    }
	#endregion
}
