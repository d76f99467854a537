/*
 * Colours one upgrade-step widget by its state: white when upgraded, the inactive colour when not
 * upgraded, and green when it is next or upgrading. Each setter first cancels the repeating
 * UpdateUpgradingStep invoke, and the two upgrading setters restart it every 0.01 s to pulse the
 * colour. SetAsToUpgradeNow sets a flag, so the next SetAsUpgraded plays the impact-then-blink
 * animation even without animate.
 */
using UnityEngine;
using UnityHelpers;

public class UpgradeStepUI : MonoBehaviour
{
    const float invokeRepeatRate = 0.01f;
    public UIWidget step;
    /// <summary>
    /// These static colours are read once, when the class is first used, and are shared by every
    /// step.
    /// </summary>
    static Color inactiveColor = PredefinedColor.GetColor(PredefinedColor.COLOR.STEP_INACTIVE);
    static Color activeColor = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);
    public AnimationCurve curve;
    bool active = false;
    bool lastToUpgradeNow = false;

	public void SetAsUpgraded(bool animate = false)
    {
        if (animate || lastToUpgradeNow)
        {
            var scaleAndAlphaAnimation = step.gameObject.SafeComponent<Galnovia.AnimEngine.UIImpactAnim>();
            scaleAndAlphaAnimation.SetAnimationParams(5f, 0.4f, false, true, null, 0f, 0, false, false);
            scaleAndAlphaAnimation.OnFinished = () =>
                {
                    step.gameObject.SafeComponent<Galnovia.AnimEngine.UISpriteBlink>().Play();
                };
            scaleAndAlphaAnimation.Play();
        }

        step.color = Color.white;

        CancelInvoke("UpdateUpgradingStep");
        this.lastToUpgradeNow = false;
	}

	public void SetAsNotUpgraded()
    {
        step.color = inactiveColor;
        CancelInvoke("UpdateUpgradingStep");
	}

    public void SetAsToUpgradeNow(bool animate = false)
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        this.lastToUpgradeNow = true;
    }

    public void SetAsUpgrading()
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        this.active = false;
        InvokeRepeating("UpdateUpgradingStep", invokeRepeatRate, invokeRepeatRate);
    }

    public void SetAsUpgradingActive()
    {
        step.color = activeColor;
        CancelInvoke("UpdateUpgradingStep");
        this.active = true;
        InvokeRepeating("UpdateUpgradingStep", invokeRepeatRate, invokeRepeatRate);
    }

    void UpdateUpgradingStep()
    {
        // PingPong turns time into a 0→1→0 wave lasting 2 s, and the curve reshapes it. At t=1 the
        // step is fully green. At t=0 it is black in the active state and the inactive colour
        // otherwise, so t=0.5 on an active step gives half green plus half black.
        float t = curve.Evaluate(Mathf.PingPong(Time.time, 1));
        step.color = activeColor * t + (active ? Color.black : inactiveColor) * (1-t);
    }

    /// <summary>
    /// Disabling the step stops the pulse, and enabling it again does not restart it; a setter has
    /// to be called again.
    /// </summary>
    void OnDisable()
    {
        CancelInvoke("UpdateUpgradingStep");
    }
}
