using UnityHelpers;
using UnityEngine;

/// <summary>
/// used to start a animation queue after a period of time.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimationDelay : MonoBehaviour
{
    public float    delay;

    private Animation   animationComponent  = null;

    // Called by UnityEngine loop
    void Start ()
    {
        // Delay is in seconds via Delayed.Call; the component is fetched right after scheduling,
        // which works only while delay is long enough that the callback runs after Start finishes.
        Delayed.Call( delay, EnableAnimation );
        animationComponent = GetComponent<Animation>();
    }

    // make animation start to play..
    private void EnableAnimation()
    {
        animationComponent.Play();
    }
}
