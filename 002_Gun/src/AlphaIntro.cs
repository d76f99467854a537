/*
 * Fades the UIWidget on the same GameObject from transparent up to opacity over 0.3 seconds each
 * time the object is enabled. Hide either fades it to zero and then deactivates it, or deactivates
 * it at once, depending on fadeOutEnabled. At most one fade sequence runs at a time, because each
 * new fade and each disable first aborts the one held in seq.
 */
using UnityEngine;

public class AlphaIntro : MonoBehaviour
{
    public float opacity = 1.0f;

    public bool fadeOutEnabled; 

    /// <summary>
    /// Holds the running fade; its final Call clears it, so AbortAction never aborts a sequence
    /// that has already finished.
    /// </summary>
    private UnityHelpers.Sequence seq;

    private new void OnEnable()
    {
        FadeTo();
    }

    private new void OnDisable()
    {
        AbortAction();
    }

    private void FadeTo()
    {
        AbortAction();
        UIWidget widget = gameObject.GetComponent<UIWidget>();

        // Resetting alpha to zero first makes every enable fade in from invisible, even when the
        // widget was left at full opacity.
        widget.alpha = 0f;

        UnityHelpers.FadeUIWidgetTo fadeTo = new UnityHelpers.FadeUIWidgetTo(opacity, 0.3f);

        UnityHelpers.Call callback = new UnityHelpers.Call(delegate()
        {
            seq = null;
        });

        seq = new UnityHelpers.Sequence(fadeTo, callback);
        seq.Start(gameObject);
    }

    private void FadeOut()
    {
        AbortAction();

        UnityHelpers.FadeUIWidgetTo fadeTo = new UnityHelpers.FadeUIWidgetTo(0f, 0.3f);

        UnityHelpers.Call callback = new UnityHelpers.Call(delegate()
        {
            seq = null;

            // Deactivating here fires OnDisable, which finds seq already null and so has nothing
            // to abort.
            gameObject.SetActive(false);
        });

        seq = new UnityHelpers.Sequence(fadeTo, callback);
        seq.Start(gameObject);
    }

    public void Hide()
    {
        if (fadeOutEnabled)
        {
            FadeOut();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void AbortAction()
    {
        if (seq != null)
        {
            seq.Abort();
            seq = null;
        }
    }
}
