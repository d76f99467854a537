/*
 * Passes any trigger name it receives on to the Animator assigned in toTrigger.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour
{
    public Animator toTrigger;

    public void SetAnimTrigger(string triggerName)
    {
        toTrigger.SetTrigger(triggerName);
    }
}
