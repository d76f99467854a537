using UnityEngine;
using UnityEngine.Events;

///Needs sub-class of this script if there is a need for paramenters

public class CallOnAnimationEvent : MonoBehaviour {
    public UnityEvent method;

    /// <summary>
    /// Intended as the target of an animation event; the UnityEvent's listeners are set up in the
    /// inspector.
    /// </summary>
    public void AnimEvent() {
        if (method != null) method.Invoke();
    }
}
