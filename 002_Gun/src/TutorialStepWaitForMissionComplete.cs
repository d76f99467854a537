/*
 * Ends the step once PanelLevelSummary.MISSION_COMPLETE_WITH_REWARDS is dispatched. The listener
 * exists only between entering and exiting the step.
 */
using UnityEngine;
using UnityHelpers;

public class TutorialStepWaitForMissionComplete : TutorialStateStep
{

    public TutorialStepWaitForMissionComplete()
        : base()
    {
        EvtDelegate onMissionComplete = delegate
        {
            Exit();
        };

        OnEnter += delegate
        {
            Evt.Register("PanelLevelSummary.MISSION_COMPLETE_WITH_REWARDS", onMissionComplete);
        };

        OnExit += delegate
        {
            Evt.Unregister("PanelLevelSummary.MISSION_COMPLETE_WITH_REWARDS", onMissionComplete);
        };        
       
    }
}
