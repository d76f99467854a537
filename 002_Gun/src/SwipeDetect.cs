/*
 * Turns pointer input on this object into gestures. Two presses within 0.3 s call
 * ArsenalUI.instance.DoubleTap, and a drag builds up its screen offset and elapsed time between
 * OnDragStart and OnDragEnd. WeaponRotatingController rotation is switched off while dragging. At
 * the end the offset is classed as horizontal or vertical by ratioThreshold and turned into
 * centimetres using the screen DPI, and a quick enough horizontal flick is passed to
 * WeaponRotatingController.SwipeDetect with its speed. When non-empty, the begin, under and end
 * touch strings name methods sent to receiver through SendMessage.
 */
using System;
using UnityEngine;

public class SwipeDetect : MonoBehaviour
{
    public GameObject receiver;

    private bool isSwiped;

    /// <summary>
    /// swipeLeftDelegate and swipeRightDelegate act only as non-empty gates for the flick call;
    /// their text is never sent.
    /// </summary>
    public String swipeLeftDelegate = string.Empty;
    public String swipeRightDelegate = string.Empty;
    public String swipeUpDelegate = string.Empty;
    public String swipeDownDelegate = string.Empty;
    public String clickDelegate = string.Empty;

    public float ratioThreshold = 2.0f;
    public float minimumSwipeDuration = 0.01f;
    public float minimumDistance = 0.4f;
    public float minimumVelocity = 1f;

    private float duration;
    private float dpcm;
    private bool singletap;

    public String beginTouchDelegate = string.Empty;
    public String underTouchDelegate = string.Empty;
    public String endTouchDelegate = string.Empty;
    public bool swipeEnabled = true;

    void Start()
    {
        // Screen.dpi can be 0 when unknown, so anything at or below 10 falls back to 160, giving
        // dpcm = 160 / 2.54 ≈ 63 pixels per centimetre.
        float num = (!(Screen.dpi > 10f)) ? 160f : Screen.dpi;
        dpcm = num / 2.54f;
    }

    private Vector2 offset = Vector2.zero;

    /// <summary>
    /// A press while singletap is still set from an earlier press counts as a double tap; the
    /// Invoke clears the flag 0.3 s after each press.
    /// </summary>
    void OnMouseDown()
    {
        if (singletap)
            ArsenalUI.instance.DoubleTap();
        singletap = true;
        Invoke("TapLisenerEnded", 0.3f);
    }

    void TapLisenerEnded()
    {
        singletap = false;
    }

    /// <summary>
    /// Clearing offset and duration here makes each drag measured on its own.
    /// </summary>
    void OnDragStart()
    {
        offset = Vector2.zero;
        duration = 0f;
        WeaponRotatingController.instance.IsRotatingAllow = false;
        if (beginTouchDelegate != string.Empty)
        {
            receiver.SendMessage(beginTouchDelegate);
        }
        isSwiped = true;
    }

    void OnDrag(Vector2 delta)
    {
        if (isSwiped)
        {
            offset += delta;
            // Duration adds the current frame time on each drag event.
            duration += Time.deltaTime;
            if (underTouchDelegate != string.Empty)
                receiver.SendMessage(underTouchDelegate, offset, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnDragEnd()
    {
        if (isSwiped)
        {
            bool horizontal = false;
            bool vertical = false;
            if (underTouchDelegate != string.Empty)
                receiver.SendMessage(underTouchDelegate, offset, SendMessageOptions.DontRequireReceiver);
            // A zero Y offset counts as horizontal, even when X is also zero, and a zero X counts
            // as vertical. Otherwise one axis must exceed the other by more than ratioThreshold:
            // with 2, (300, 100) is horizontal and (150, 100) is neither, so no flick is sent.
            if (offset.y == 0)
            {
                horizontal = true;
            }
            else if (offset.x == 0)
            {
                vertical = true;
            }
            else
                if (Mathf.Abs(offset.x / offset.y) > ratioThreshold)
                {
                    horizontal = true;
                }
                else if (Mathf.Abs(offset.y / offset.x) > ratioThreshold)
                {
                    vertical = true;
                }
            // Rotation is re-allowed before a flick is handled, so the flick's spin can hold it off
            // until that spin ends.
            WeaponRotatingController.instance.IsRotatingAllow = true;
            if (horizontal)
            {
                // Example: 189 px at 63 px/cm is 3 cm, and over 0.2 s that is 15 cm/s. This passes
                // the default 0.4 cm, 0.01 s and 1 cm/s limits and, being under 0.3 s, is sent as
                // a rightward flick when offset.x is positive.
                float dCm = Mathf.Abs(offset.x) / dpcm;
                float vel = dCm / duration;
                if (dCm < minimumDistance)
                {
                }
                else
                    if (duration < minimumSwipeDuration)
                    {
                    }
                    else
                        if (vel < minimumVelocity)
                        {
                        }
                        else
                        {
                            if (offset.x > 0)
                            {
                                if (!swipeRightDelegate.Equals(string.Empty))
                                {
                                    if (duration < 0.3f)
                                    {
                                        WeaponRotatingController.instance.SwipeDetect(vel, true);
                                    }
                                }
                            }
                            else
                            {
                                if (!swipeLeftDelegate.Equals(string.Empty))
                                {
                                    if (duration < 0.3f)
                                    {
                                        WeaponRotatingController.instance.SwipeDetect(vel, false);
                                    }
                                }
                            }
                        }

            }
            else if (vertical)
            {
                float dcm = Mathf.Abs(offset.y) / dpcm;
                float vel = dcm / duration;
                if (dcm < minimumDistance)
                {
                }
                else
                    if (duration < minimumSwipeDuration)
                    {
                    }
                    else
                        if (vel < minimumVelocity)
                        {
                        }
            }
            // The end message is sent for each tracked drag, whether or not it was a flick.
            if (endTouchDelegate != string.Empty)
                receiver.SendMessage(endTouchDelegate);
            isSwiped = false;
        }
        else
        {
            // Rotation is also re-allowed on a drag end with no drag in progress.
            WeaponRotatingController.instance.IsRotatingAllow = true;
        }
    }

    /// <summary>
    /// Sends the touch position to receiver under clickDelegate when that string is set.
    /// </summary>
    private void Click(Vector2 positionTouch)
    {
        if (!clickDelegate.Equals(string.Empty))
        {
            receiver.SendMessage(clickDelegate, positionTouch, SendMessageOptions.DontRequireReceiver);
        }
    }
}
