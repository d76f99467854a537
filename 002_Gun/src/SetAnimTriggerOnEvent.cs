/*
 * Fires an animator trigger whenever the named event is dispatched. It registers in Start and
 * unregisters in OnDestroy.
 */
using UnityEngine;

public class SetAnimTriggerOnEvent : MonoBehaviour
{
    public string animationTriggerName;
    public string eventName;

    Animator animator;

    int animHash;

	void Start ()
    {
        animator = GetComponent<Animator>();
        // Hashed once, so each trigger avoids a string lookup.
        animHash = Animator.StringToHash(animationTriggerName);

        EvtBase<EvtDelegate>.Register(eventName, SetTrigger);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister(eventName, SetTrigger);
    }

    void SetTrigger()
    {
        // Events that arrive while the object is inactive are dropped.
        if (gameObject.activeInHierarchy)
        {
            animator.SetTrigger(animHash);
        }

    }
}
