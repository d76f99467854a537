/*
 * A coroutine wait that ends once real time since startup passes the end time. It therefore
 * ignores Time.timeScale, including a pause at zero.
 */
using UnityEngine;

public class WaitForSecondsUnscaled : CustomYieldInstruction
{
    public override bool keepWaiting
    {
        get
        {
            return (endTime >= Time.realtimeSinceStartup);
        }
    }

    private float endTime;
    private float startTime = Time.realtimeSinceStartup;

    public WaitForSecondsUnscaled (float duration) 
    {
        endTime = Time.realtimeSinceStartup + duration;
    }
}
