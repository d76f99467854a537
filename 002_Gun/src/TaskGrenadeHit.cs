/// <summary>
/// Adds one to the count for each "GrenadeHit" event while subscribed, finishing the task once the
/// target is reached.
/// </summary>
[System.Serializable]
public class TaskGrenadeHit : TaskWithAmount
{
    protected override void RegisterTaskEvent()
    {
        Evt.Register("GrenadeHit", HandleTaskGrenadeHitEvent);
    }


    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister("GrenadeHit", HandleTaskGrenadeHitEvent);
    }

    private void HandleTaskGrenadeHitEvent()
    {
        HandleTaskEvent();
    }
}
