/*
 * Fades a glow sprite in and out in an endless loop, changing its alpha once per physics tick.
 */
using UnityEngine;

public class SpritePulse : MonoBehaviour
{
	[SerializeField]
	private UISprite glowSprite;

	private UIWidget widget;

	private int counterFadeIn;
	private int counterFadeOut;

	/// <summary>
	/// With steps of 4/255, alpha rises over 40 ticks to 160/255 (about 0.63), then falls back to 0
	/// over the next 40.
	/// </summary>
	private int counterLimit = 40; // tempo

	private void Start()
	{
		widget = glowSprite.GetComponent<UIWidget>();
	}

	private void FixedUpdate()
	{
		if(counterFadeIn >= 0)
		{
			counterFadeIn++;
			widget.alpha = (counterFadeIn * 4) / 255f;
		}

		if(counterFadeIn == counterLimit)
		{
			// -1 marks the fade-in as finished, so the fade-out block takes over in the same tick.
			counterFadeIn = -1;
			counterFadeOut = counterLimit;
		}

		if(counterFadeOut <= counterLimit && counterFadeIn == -1)
		{
			counterFadeOut--;
			widget.alpha = (counterFadeOut * 4) / 255f;
		}

		if(counterFadeOut == 0)
		{
			counterFadeOut = -1;
			counterFadeIn = 0;
		}

	}
}
