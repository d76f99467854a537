/*
 * Sets a target component's enabled flag to a configured value whenever a named event fires. It
 * registers on Start and unregisters when destroyed.
 */
using UnityEngine;

public class EnableComponentOnEvent : MonoBehaviour
{
    public Behaviour target;
    public string eventName;
    public bool enable = false;
	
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
        target.enabled = enable;
    }
}
