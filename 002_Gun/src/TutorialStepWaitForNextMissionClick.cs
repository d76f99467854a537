/*
 * Ends the step when SwitchSceneMapButton.CLICKED is dispatched, listening only while the step is
 * active.
 */
using UnityEngine;
using UnityHelpers;

public class TutorialStepWaitForNextMissionClick : TutorialStateStep
{

    public TutorialStepWaitForNextMissionClick()
        : base()
    {
        EvtDelegate onNextMissionBtnClicked = delegate
        {
            Exit();
        };

        OnEnter += delegate
        {
            Evt.Register("SwitchSceneMapButton.CLICKED", onNextMissionBtnClicked);
        };

        OnExit += delegate
        {
            Evt.Unregister("SwitchSceneMapButton.CLICKED", onNextMissionBtnClicked);
        };        
       
    }
}
