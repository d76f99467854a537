/*
 * Counts an event under a configurable name in three payload forms: no payload adds 1, an int adds
 * its value, and a float adds its rounded value. Each addition checks the target and calls
 * SetIsDone once it is reached.
 */
using UnityEngine;

[System.Serializable]
public class TaskCollectEvent : TaskWithAmount
{
    [SerializeField] public string eventName = "eventName";

    protected override void RegisterTaskEvent()
    {
        Evt.Register(eventName, Handle);
        Evt.Register<int>(eventName, HandleInt);
        Evt.Register<float>(eventName, HandleFloat);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister(eventName, Handle);
        Evt.Unregister<int>(eventName, HandleInt);
        Evt.Unregister<float>(eventName, HandleFloat);
    }

    private void HandleInt(int data)
    {
        SetReachedValue(data);
    }

    private void HandleFloat(float data)
    {
        // Mathf.RoundToInt rounds halves to even, so 2.5 adds 2 and 3.5 adds 4.
        SetReachedValue(Mathf.RoundToInt(data));
    }

    private void Handle()
    {
        SetReachedValue(1);
    }

    protected void SetReachedValue(int data)
    {
        SetAmount(GetAmount() + data);
        if (CheckAmountComplete())
        {
            SetIsDone();
        }
    }
}
