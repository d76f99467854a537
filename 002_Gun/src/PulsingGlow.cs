/*
 * Pulses a widget's alpha up and down every physics step while isGlowing is set and hides it
 * otherwise, keeping the RGB the widget had in Start.
 */
using UnityEngine;

public class PulsingGlow : MonoBehaviour
{
    public bool isGlowing = false;
    private UIWidget widget;
    private int counterFadeIn;
    private int counterFadeOut;
    private Color color = Color.white;
    /// <summary>
    /// Steps per half pulse; at 4/255 alpha per step the peak is 160/255, and a full cycle takes
    /// roughly 80 physics steps.
    /// </summary>
    private int counterLimit = 40;

    private void Start()
    {
        widget = GetComponent<UIWidget>();
        color = widget.color;
    }

    private void FixedUpdate()
    {
        if (isGlowing)
        {
            if (counterFadeIn >= 0)
            {
                counterFadeIn += 1;
                widget.alpha = counterFadeIn * 4f / 255f;
            }
            if (counterFadeIn == counterLimit)
            {
                counterFadeIn = -1;
                counterFadeOut = counterLimit;
            }
            // Runs only after the fade-in has marked itself idle with -1, so the two ramps never
            // both change alpha in one direction.
            if (counterFadeOut <= counterLimit && counterFadeIn == -1)
            {
                counterFadeOut -= 1;
                widget.alpha = counterFadeOut * 4f / 255f;
            }
            if (counterFadeOut == 0)
            {
                counterFadeOut = -1;
                counterFadeIn = 0;
            }
        }
        else
        {
            // Keeps the Start colour's RGB and zeroes only alpha; the counters are left alone, so
            // the pulse resumes where it stopped.
            widget.color = new Color(color.r, color.g, color.b, 0f);
        }
    }
}
