/*
 * PvP target mission that ends once it has received as many TARGET_SHOT events as there are
 * targets. The behaviour registers for two activation events, and the duel one activates this game
 * object.
 */
using UnityEngine;

public class PvPRandomizeSpawnpoint : PvPMissionWithTargets
{
    public const string ACTIVATE_PVP_COMMON_TARGETS_DUEL = "PvPRandomizeSpawnpoint.Activate";
    public const string ACTIVATE_PVP_COMMON_TARGETS_RANDOM = "PvPRandomizeSpawnpoint.RandomizeSpawnpoint";


    private int _numTargetsShot;

    #region ABSTRACT_METHODS

    public override void InitializeBehaviour()
    {
        base.InitializeBehaviour();
        EvtBase<EvtDelegate>.Register(ACTIVATE_PVP_COMMON_TARGETS_DUEL, OnInitialize);
        EvtBase<EvtDelegate>.Register(ACTIVATE_PVP_COMMON_TARGETS_RANDOM, OnRandomize);
    }

    public override void DestroyBehaviour()
    {
        base.DestroyBehaviour();
        // Unregisters the same handlers that InitializeBehaviour registered.
        EvtBase<EvtDelegate>.Unregister(ACTIVATE_PVP_COMMON_TARGETS_DUEL, OnInitialize);
        EvtBase<EvtDelegate>.Unregister(ACTIVATE_PVP_COMMON_TARGETS_RANDOM, OnRandomize);
    }
    #endregion

    #region EVENT_HANDLERS
    private void OnInitialize()
    {
        gameObject.SetActive(true);
    }

    private void OnRandomize()
    {
        
    }

    private void ShowTarget(AbstractTargetBoard target)
    {
        var enemies = GameObject.FindObjectsOfType<Enemy>();

        // Sinks the target below ground level 0 and raises it back over 0.3 seconds.
        ShowTargetFromUnderGround(target.transform, 0, 0.3f);
    }

    protected override void OnTargetShot(float points, GameObject target, string shooterID)
    {
        base.OnTargetShot(points, target, shooterID);
        // Each TARGET_SHOT received counts, whichever board sent it; with three targets, the third
        // shot finishes the mission.
        _numTargetsShot++;

        if (_numTargetsShot >= _targets.Length)
        {
            FinishMission();
        }
    }

    #endregion

}
