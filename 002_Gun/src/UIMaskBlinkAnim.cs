/*
 * Adds a sweeping highlight to a UI element. Start adds a RectMask2D and a stretched child Image,
 * parks the image 5000 units to the left, and then sets inited. While canAnimate is true, a main
 * coroutine waits one second and then starts a sweep every four seconds; each sweep moves the
 * image 100 units right per frame for 100 frames. Setting CanAnimate or enabling the object
 * restarts the main loop, and turning it off or disabling the object returns the image to its
 * parked spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

//-------------------------------------------------------------------
/// <summary>
/// masterful blink animation for buttoms.
/// </summary>
public class UIMaskBlinkAnim : MonoBehaviour
{
    private GameObject _blink;
    private Vector3 _StartPos;
    public bool canAnimate = false;

    /// <summary>
    /// The setter does more than store the value: it stops the blink loop and, when the value is
    /// true, starts it again.
    /// </summary>
    public bool CanAnimate { get { return canAnimate; } set { ActivateAnim(value); } }

    void ActivateAnim(bool active)
    {
        canAnimate = active;

        if (MainLoop != null)
            StopCoroutine(MainLoop);

        if (active)
        {
            MainLoop = AnimateBlinkAnimations();
            StartCoroutine(MainLoop);
        }
        else if (inited)
            _blink.transform.localPosition = _StartPos;
    }

    void OnEnable()
    {
        ActivateAnim(canAnimate);
    }

    void OnDisable()
    {
        if (inited)
            _blink.transform.localPosition = _StartPos;
    }

    

    void Start ()
    {
        gameObject.AddComponent<RectMask2D>();

        

        _blink = new GameObject();
        _blink.transform.SetParent(transform);
        _blink.name = "MaskedBlinkAnim";

        _blink.AddComponent<Image>().sprite = MonoSingleton<PersistentAssets>.instance.graphics.ButtonBlinkSprite;
        RectTransform rect = _blink.GetComponent<RectTransform>();
        rect.localScale = Vector3.one;
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 1);
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;

        // The compound assignment shifts the image and stores the shifted position as the start
        // position in one step.
        _StartPos = _blink.transform.localPosition += Vector3.left * 5000;
        inited = true;
    }

    public bool inited = false;

    IEnumerator MainLoop;
    IEnumerator BlinkAnim;
    IEnumerator AnimateBlinkAnimations() {
        yield return new WaitForSeconds(1);
        while (canAnimate)
        {
            if (inited)
                StartCoroutine(AnimateMaskedBlink());

            yield return new WaitForSeconds(4);
        }

        yield break;
    }
    IEnumerator AnimateMaskedBlink()
    {
        _blink.transform.localPosition = _StartPos;
        // 100 steps of 100 units carry the image 10000 units to the right of its parked spot.
        for(int i = 0; i < 100; i++)
        {
            _blink.transform.localPosition += Vector3.right * 100;
            yield return null;
        }
    }
}

/*
 implemetns UI mask blinks  
 at enable start loop of blinks effect
 if disable,stop loop
    */
