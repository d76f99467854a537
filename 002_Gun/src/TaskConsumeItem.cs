/// <summary>
/// Counts "consumeItem" events for the configured GearItem, or for any item when none is set,
/// adding one per match until the target is reached.
/// </summary>
[System.Serializable]
public class TaskConsumeItem : TaskWithAmount
{
    [UnityEngine.SerializeField] public GearItem item;

    protected override void RegisterTaskEvent()
    {
        Evt.Register<GearItem>("consumeItem", Handle);
    }


    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister<GearItem>("consumeItem", Handle);
    }

    private void Handle(GearItem data)
    {
        if (item == null || data == item)
        {
            HandleTaskEvent();
        }
    }
}
