/*
 * Adds reported int or float values to the count, carrying fractions in a buffer so only whole
 * units count. Three reports of 0.4 add nothing, nothing, then 1, leaving 0.2 buffered. A buffer
 * that floors to zero or below adds nothing and is kept as is.
 */
using UnityEngine;

[System.Serializable]
public class TaskReachValue : TaskWithAmount
{
    [SerializeField] public string eventName = "aValueChanged";

    private float buffer;

    protected override void RegisterTaskEvent()
    {
        Evt.Register<int>(eventName, HandleInt);
        Evt.Register<float>(eventName, HandleFloat);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister<int>(eventName, HandleInt);
        Evt.Unregister<float>(eventName, HandleFloat);
    }

    private void HandleInt(int data)
    {
        SetReachedValue(data);
    }

    private void HandleFloat(float data)
    {
        SetReachedValue(data);
    }

    protected void SetReachedValue(float data)
    {
        buffer += data;
        var wholePart = Mathf.FloorToInt(buffer);
        if (wholePart > 0)
        {
            buffer -= wholePart;
            SetAmount(GetAmount() + wholePart);
            if (CheckAmountComplete())
            {
                SetIsDone();
            }
        }
    }
}
