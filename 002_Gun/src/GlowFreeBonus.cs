/*
 * While the static isGlow is true, pulses the glow sprite's alpha in FixedUpdate: it rises over 40
 * steps to 160/255, falls over 40 steps back to 0, and repeats. When isGlow is false, the color is
 * set to transparent white. Because isGlow is static, it switches every instance at once.
 */
using UnityEngine;

public class GlowFreeBonus : MonoBehaviour {

    [SerializeField]
    UISprite glowSprite;

    public static bool isGlow;

    private UIWidget widget;
    private int counterFadeIn = 0;
    private int counterFadeOut = 0;
    private const int counterLimit = 40;
	// Use this for initialization
	void Start () {
        try
        {
            // If glowSprite is unassigned, the exception is logged and widget stays null.
            widget = glowSprite.GetComponent<UIWidget>();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("UIWidget doesen't exist, error: "+e);            
        }
	}

    void FixedUpdate()
    {
        if (isGlow)
        {
            if (counterFadeIn >= 0)
            {
                counterFadeIn++;
                // Fade-in counts 1 to 40, so alpha climbs in steps of 4/255, from about 0.016 to
                // about 0.63.
                widget.alpha = counterFadeIn * 4f/255f;
            }

            if (counterFadeIn == counterLimit)
            {
                counterFadeIn = -1;
                // Switching to fade-out at 40 lets the next block run in this same step, so the
                // fade-out starts at 39.
                counterFadeOut = counterLimit;
            }
            

            if (counterFadeOut <= counterLimit && counterFadeIn == -1)
            {
                counterFadeOut--;
                widget.alpha = counterFadeOut * 4f / 255f;
            }

            // When fade-out reaches 0 (alpha 0), fade-in restarts from 0, so a full cycle lasts 80
            // fixed steps.
            if (counterFadeOut == 0)
            {
                counterFadeOut = -1;
                counterFadeIn = 0;
            }

            
        }
        else
        {
            widget.color = new Color(1f, 1f, 1f, 0f);
        }
    }
}
