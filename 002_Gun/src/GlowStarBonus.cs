/*
 * Pulses a glow sprite and starts the star bonus icon shake while the static isGlow flag is set,
 * and hides the glow and stops the shake when it is cleared. The pulse is a two-counter alpha ramp
 * run every physics step. The shake state is read back from the icon's Animator.
 */
using UnityEngine;

public class GlowStarBonus : MonoBehaviour
{
    public static bool isGlow = false;
    private bool isShake = false;
    
    [SerializeField]
    private UISprite glowSprite;
    private UIWidget widget;
    private int counterFadeIn;
    private int counterFadeOut;
    /// <summary>
    /// Steps per half pulse; at 4/255 alpha per step the peak is 160/255, about 0.63.
    /// </summary>
    private int counterLimit = 40;

    private void Start()
    {
        widget = glowSprite.GetComponent<UIWidget>();
    }

    private void FixedUpdate()
    {
        if (isGlow)
        {
            if (counterFadeIn >= 0)
            {
                counterFadeIn += 1;
                widget.alpha = counterFadeIn * 4f / 255f;
            }
            if (counterFadeIn == counterLimit)
            {                   
                // -1 marks the fade-in as idle, so only the fade-out branch runs until
                // counterFadeOut reaches 0 and the fade-in restarts.
                counterFadeIn = -1;
                counterFadeOut = counterLimit;
            }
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

            if (!isShake)
            {
                IconStarBonus.Play("UIStarBonusShake");
                isShake = true;
            }
            else
            {
                // When the Animator's Animate flag reads false, isShake is cleared, so the next
                // step calls Play again.
                if(!IconStarBonus.GetAnimateParameterFormAnimator())
                {
                    isShake = false;
                }
            }
        }
        else
        {
            // Forces white with zero alpha, replacing any tint on the glow; the counters keep
            // their values.
            widget.color = new Color(1f, 1f, 1f, 0f);
            if (isShake)
            {
                IconStarBonus.Stop();
                isShake = false;
            }
        }          
    }
}
