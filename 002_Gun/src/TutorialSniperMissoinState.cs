/*
 * Plays a given mission with a given sniper weapon equipped in the "pistol" slot, then waits for
 * the mission to complete and for the next-mission click. It reuses TutorialStatePlayMission's
 * steps and replaces only the load step. Completion is set when the mission-complete step exits.
 */
using UnityEngine;
using Galnovia.Interfaces;

/// <summary>
/// Override normal mission to launch sniper riffle
/// </summary>
public class TutorialSniperMissoinState : TutorialStatePlayMission
{
    #region Static
    private const string ID                     = "SniperMission";
	#endregion
	
	#region Private Variables
    private ChallengeMission _mission = null;
    private WeaponItem _sniperWeapon = null;
	#endregion
		
	#region Public
    /// <summary>
    /// Mission and weapon are stored before DefineAndVerifyAllSteps because DefineAllSteps hands
    /// _mission directly to the load step.
    /// </summary>
    public TutorialSniperMissoinState(ICoroutable coroutinesRunner, ChallengeMission mission, WeaponItem sniperWeapon) : base(coroutinesRunner)
	{
        _mission = mission;
        _sniperWeapon = sniperWeapon;	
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
        DefineLoadMission(_mission);
        DefineWaitForMissionComplete();        
        DefineWaitForNextMissionClick();
	}


    /// <summary>
    /// The isChallenge argument is not used, and the load step is always built with false. The
    /// sniper weapon is equipped when the step is entered.
    /// </summary>
    protected override void DefineLoadMission(ChallengeMission mission, bool isChallenge = false)
    {
        TutorialStepLoadMission loadMissionStep = new TutorialStepLoadMission(mission, false);

        // Enter
        loadMissionStep.OnEnter += delegate ()
        {
            PersistentDataAccessors.EquipItemToSlot("pistol", _sniperWeapon.itemKey);
        };

        AddStep(loadMissionStep);
    }
    #endregion
}
