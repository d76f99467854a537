/// <summary>
/// Counts "itemHasBeenPurchased" events only when the purchased item equals the configured
/// GearItem; an unset item does not act as a wildcard.
/// </summary>
[System.Serializable]
public class TaskPurchaseItem : TaskWithAmount
{
    [UnityEngine.SerializeField] public GearItem item;

    protected override void RegisterTaskEvent()
    {
        Evt.Register<GearItem>("itemHasBeenPurchased", Handle);
    }


    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister<GearItem>("itemHasBeenPurchased", Handle);
    }


    private void Handle(GearItem purchased)
    {
        if (purchased == item)
        {
            HandleTaskEvent();
        }
    }
}
