/*
 * Singleton that spins a displayed weapon. Update turns the assigned transform 0.3 degrees per
 * frame about the axis of the last swipe. SwipeDetect runs a coroutine that turns it with speed
 * decaying along inertiaCurve and suspends the idle spin until it ends. Setting IsRotatingAllow to
 * false stops any running swipe.
 */
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class WeaponRotatingController : MonoBehaviour
{

    public static WeaponRotatingController instance;

    Transform objectToRotating;

    IEnumerator rotatingCoroutine;

    bool _isRotatingAllow = true;
    public bool IsRotatingAllow
    {
        get { return _isRotatingAllow; }
        set { _isRotatingAllow = value; if (!value) StopRotatingCoroutine(); }
    }
    Vector3 RotationDir = Vector3.up;

    public AnimationCurve inertiaCurve;

    #region INITIALIZATION
    void Awake ()
    {
        // A second instance disables itself and leaves the first as instance.
        if (instance == null) instance = this;
        else
        {
            Debug.Log("secound instance error");
            enabled = false;
        }
    }

    void OnDestroy ()
    {
        if (instance == this) instance = null;
    }
    #endregion

    void Update()
    {
        if (_isRotatingAllow && objectToRotating!=null)
        {
            objectToRotating.Rotate(RotationDir, 0.3f);
        }
    }

    public void SwipeDetect( float velocity, bool isRight )
    {
        // A new swipe replaces any running one.
        if (rotatingCoroutine != null) StopCoroutine(rotatingCoroutine);
        rotatingCoroutine = DoSwipeRotation(velocity, isRight );
        StartCoroutine(rotatingCoroutine);
    }

    void StopRotatingCoroutine()
    {
        if (rotatingCoroutine != null) StopCoroutine(rotatingCoroutine);
    }

    IEnumerator DoSwipeRotation(float velocity, bool isRight )
    {
        _isRotatingAllow = false;

        Vector3 dir;

        if (isRight) dir = Vector3.down;
        else dir = Vector3.up;

        // Stored so that the idle spin continues in the swipe's direction afterward.
        RotationDir = dir;
        velocity *= 2;

        float velocityStatic = velocity;
        float startTime = 0;
        // Starting speed is double the swipe velocity, scaled by the curve. For example, velocity
        // 5 becomes 10, and the loop ends once the curve falls below 0.03. Each pass waits two
        // fixed steps but adds Time.deltaTime only once.
        while (velocity > 0.3f)
        {
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            startTime+=Time.deltaTime;
            velocity = velocityStatic * inertiaCurve.Evaluate(startTime);
            objectToRotating.Rotate(dir, velocity);
        }
        _isRotatingAllow = true;

    }

    public void SetObjectToRotate( Transform obj, bool despiteThisRotate = false )
    {
        objectToRotating = obj;
        // Re-enables the idle spin; a swipe already running keeps turning, now applied to the new
        // object.
        IsRotatingAllow = true;
    }
}
