/*
 * Drives a radial UISprite fill that shows progress toward the next star bonus. While the
 * countdown runs, the fill is elapsed time over the full interval. Once the countdown reaches
 * zero, it shows the stars in the box out of 12. Each enable starts a coroutine that ramps the
 * fill up over a few frames while _canUpdate holds FixedUpdate off; after the ramp, FixedUpdate
 * recomputes the same value every physics step.
 */
using System.Collections;
using UnityEngine;

public class CircleStarBonus : MonoBehaviour
{
    /// <summary>
    /// Frame count of the enable ramp; with a target of 0.5 the fill goes 0, 0.025, 0.05 and so on,
    /// one slice per frame.
    /// </summary>
    private const int InterpolationSteps = 20;

    private UISprite _circlePercentage;
    /// <summary>
    /// Starts false and stays false during the ramp so FixedUpdate cannot overwrite the animated
    /// fill; if no sprite was found, the coroutine sets it straight away.
    /// </summary>
    private bool _canUpdate;

    private void Start()
    {
        try
        {
            _circlePercentage = GetComponent<UISprite>();
        }
        catch (System.Exception ex)
        {
            Debug.LogError("This component doesen't exist, error: " + ex);
            return;
        }
    }

    void FixedUpdate()
    {
        if (_canUpdate)
        {
            if (StarBonusTimeManager.TimeUntilNextBonus > 0)
            {
                // Elapsed part of the interval: with an interval of 3600 and 900 left, 2700 / 3600
                // gives a fill of 0.75.
                long percentage = UserPreferences.TimeToNextStarBonus - StarBonusTimeManager.TimeUntilNextBonus;
                _circlePercentage.fillAmount = (float)percentage / (float)UserPreferences.TimeToNextStarBonus;
            }
            else
            {
                // Goes through the clamp, so more than 12 stars still shows a full circle and a
                // negative count shows an empty one.
                SetPercentageCircle(StarBonusManager.starsInBox / 12.0f);
            }
        }
    }

    private void OnEnable()
    {
        // Each enable restarts the ramp from an empty circle.
        StartCoroutine(AnimateFillCircle());
    }

	private IEnumerator AnimateFillCircle()
    {
        _canUpdate = false;

        if (_circlePercentage != null)
        {
            float percentage;

            if (StarBonusTimeManager.TimeUntilNextBonus > 0)
            {
                percentage = (float)(UserPreferences.TimeToNextStarBonus - StarBonusTimeManager.TimeUntilNextBonus) / (float)UserPreferences.TimeToNextStarBonus;
            }
            else
            {
                percentage = StarBonusManager.starsInBox / 12.0f;
            }

            for (int i = 0; i < InterpolationSteps; ++i)
            {
                _circlePercentage.fillAmount = (i * percentage) / InterpolationSteps;
                yield return null;
            }
        }

        _canUpdate = true;
    }

    private void SetPercentageCircle(float f)
    {
        if (f >= 1f)
        {
            _circlePercentage.fillAmount = 1f;
        }
        else if (f < 1 && f> 0)
        {
            _circlePercentage.fillAmount = f;
        }
        else
        {
            _circlePercentage.fillAmount = 0f;
        }
    }
}
