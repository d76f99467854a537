/*
 * Adds target boards to a PvP mission: every TARGET_SHOT event credits its points to the shooter
 * ID. Helpers sink a target below ground and slide it back up.
 */
using UnityEngine;

public class PvPMissionWithTargets : PvPMissionBehaviour
{

    [SerializeField]
    protected AbstractTargetBoard[] _targets;

    #region EVENT_HANDLERS
    protected override void RegisterEvents()
    {
        base.RegisterEvents();
        EvtBase<EvtDelegate<float, GameObject, string>>.Register(AbstractTargetBoard.Events.TARGET_SHOT, OnTargetShot);
    }

    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();
        EvtBase<EvtDelegate<float, GameObject, string>>.Unregister(AbstractTargetBoard.Events.TARGET_SHOT, OnTargetShot);
    }

    protected virtual void OnTargetShot(float points, GameObject target, string shooterID)
    {
        AddPoints(points, shooterID);
    }
    #endregion


    protected void SetTargetUnderGroundLevel(float groundLevel, Transform target)
    {
        // Lowers the pivot by half the height of the first child mesh's local bounds, keeping x
        // and z. For example, ground 0 and extents.y 1.5 give y -1.5.
        target.position = new Vector3(target.position.x, groundLevel - target.GetComponentInChildren<MeshFilter>().mesh.bounds.extents.y, target.position.z);
    }

    protected void ShowTargetFromUnderGround(Transform target, float groundLevel, float duration)
    {
        // The original position is saved first, so the move returns the target to where it
        // started.
        var aux = target.position;
        SetTargetUnderGroundLevel(groundLevel, target);
        new UnityHelpers.MoveTo(aux, duration, false).Start(target.gameObject);
    }
}
