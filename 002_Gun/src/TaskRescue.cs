/// <summary>
/// Adds one to the count for each "TaskRescueEvent" while subscribed, finishing the task once the
/// target is reached.
/// </summary>
[System.Serializable]
public class TaskRescue : TaskWithAmount
{
    protected override void RegisterTaskEvent()
    {
        Evt.Register("TaskRescueEvent", HandleTaskRescueEvent);
    }


    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister("TaskRescueEvent", HandleTaskRescueEvent);
    }

    private void HandleTaskRescueEvent()
    {
        HandleTaskEvent();
    }
}
