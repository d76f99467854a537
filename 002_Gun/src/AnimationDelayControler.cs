/*
 * Update calls CheckAnim once per frame, and CheckAnim counts frames in _timer and fires the
 * "animate" trigger on animators at fixed multiples of timeThreshold. In repeating mode only
 * animators 0 and 1 fire. At 45 × timeThreshold (90 frames by default) the counter resets and the
 * parents of those two animators get new random Z rotations. With repeat off, animators 2 to 7
 * also fire, so the array then needs at least eight entries. The counter is never reset in that
 * mode, so the sequence plays once.
 */
using UnityEngine;

public class AnimationDelayControler : MonoBehaviour
{
    [SerializeField]
    private Animator[]  _animators;
    public int          _timer;
    
    [SerializeField]
    private bool    isRepeating = true;

    private int     timeThreshold = 2;                              // frames between animations in the sequence

    //-------------------------------------------------------------------
    // events handler
    //-------------------------------------------------------------------
    private void Evt_EnableScript()
    {
    }

    private void Evt_DisableScript()
    {
    }

    //-------------------------------------------------------------------
    // Repeat control
    //-------------------------------------------------------------------

    public void EnableRepeat ()
    {
        isRepeating = true;
    }

    public void DisableRepeat ()
    {
        isRepeating = false;
    }

    private void CheckAnim ()
    {
        _timer++;

        // With the default timeThreshold of 2, the branches match at frames 2, 6, 8, 14, 18 and
        // 22. Because they use exact equality, each one fires on a single frame only.
        if (_timer == timeThreshold)
        {
            _animators[0].SetTrigger("animate");

            if (!isRepeating) _animators[2].SetTrigger("animate");
        }

        else if (_timer == timeThreshold*3) 
        {
           _animators[1].SetTrigger("animate");

            if (!isRepeating) _animators[3].SetTrigger("animate");
        }

        else if (_timer == timeThreshold*4)
        {
            if (!isRepeating) _animators[4].SetTrigger("animate");
        }

        else if (_timer == timeThreshold*7)
        {
            if (!isRepeating) _animators[5].SetTrigger("animate");
        }

        else if (_timer == timeThreshold*9)
        {
            if (!isRepeating) _animators[6].SetTrigger("animate");
        }

        else if (_timer == timeThreshold*11)
        {
            if (!isRepeating) _animators[7].SetTrigger("animate");
        }

        if (_timer >= timeThreshold*45 && isRepeating)
        {
            _timer = 0;

            // The integer Random.Range excludes its upper bound, so this gives 0 to 359 degrees,
            // and the second parent is offset a further 60 to 129 degrees.
            var     newRot = Random.Range(0, 360);

            _animators[0].gameObject.transform.parent.localRotation = Quaternion.Euler(0, 0, newRot);
            _animators[1].gameObject.transform.parent.localRotation = Quaternion.Euler(0, 0, newRot+Random.Range(60, 130));
        }
    }

    void Update () 
    {
        CheckAnim ();
    }
}
