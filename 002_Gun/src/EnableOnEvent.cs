/*
 * Activates or deactivates a target GameObject when a named event fires. It subscribes on Start
 * and unsubscribes when destroyed.
 */
using UnityEngine;

public class EnableOnEvent : MonoBehaviour
{
    public GameObject target;
    public string eventName;
    public bool enable = false;
    public float delay;
	
	void Start ()
    {
        EvtBase<EvtDelegate>.Register(eventName, OnEvent);
	}

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(eventName, OnEvent);
    }

    void OnEvent()
    {
        // A positive delay defers the change, and the delayed call is passed this GameObject. Zero
        // or a negative delay applies the change at once.
        if(delay > 0)
        {
            UnityHelpers.Delayed.Call(delay, delegate
            {
                target.SetActive(enable);
            }, gameObject);
        }
        else
        {
            target.SetActive(enable);
        }
    }
}
