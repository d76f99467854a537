/*
 * Fills a circular gauge, an icon and two labels for one stat, either as a value against a maximum
 * or as one count against a second count. The Initialize methods set the name, the icon and the
 * percentage mode. The Update methods reuse that stored mode, so an Initialize call should come
 * first.
 */
using UnityEngine;

public class DetailedStatView : MonoBehaviour {

	[SerializeField]
	private UISprite circleFill;
	[SerializeField]
	private UITexture statIcon;
	[SerializeField]
	private UILabel topLabel;
	[SerializeField]
	private UILabel bottomLabel;
    private bool showPercentage;

	public void InitializeDetailedView(string statName, float statValue, float statValueMax, Texture icon, bool showPercentage = false)
	{
		// A zero maximum shows an empty gauge instead of dividing by zero.
		if (statValueMax != 0)
		{
			circleFill.fillAmount = statValue / statValueMax;
		}
		else
		{
			circleFill.fillAmount = 0;
		}

		topLabel.text = statName;
		statIcon.mainTexture = icon;

        this.showPercentage = showPercentage;
		if (showPercentage)
		{
			// The percentage is statValue alone times 100, so 0.42 shows 42% whatever the maximum
			// is.
			bottomLabel.text = Mathf.RoundToInt(statValue * 100f) + "%";
		}
		else
		{
			bottomLabel.text = statValue + " / " + statValueMax;
		}
	}

	public void InitializeDetailedViewWithTwoValues(string statName, int statValue, int secondStatValue, Texture icon, bool showPercentage = false)
	{
		if (secondStatValue != 0)
		{
			// Fill is the first count's share of the sum, so 3 and 1 give 0.75, shown as 75% in
			// percentage mode.
			circleFill.fillAmount = statValue / (float)(secondStatValue + statValue);
		}
		else
		{
			circleFill.fillAmount = 0;
		}

		topLabel.text = statName;
		statIcon.mainTexture = icon;

		this.showPercentage = showPercentage;
		if(showPercentage)
		{
			// The percentage comes from the computed fill, not from the raw counts.
			bottomLabel.text = Mathf.RoundToInt(circleFill.fillAmount * 100f) + "%";
		}
		else
		{
			bottomLabel.text = statValue + " / " + secondStatValue;
		}
	}

	public void UpdateStatView(float statValue, float statValueMax)
	{
		circleFill.fillAmount = statValueMax != 0 ? statValue / statValueMax : 0;

        if(showPercentage)
        {
            bottomLabel.text = Mathf.RoundToInt(statValue * 100f) + "%";
        }
        else
        {
            bottomLabel.text = statValue + " / " + statValueMax;
        }
	}

	public void UpdateStatViewWithTwoValues(int statValue, int secondStatValue)
	{
		// Checks the summed counts before dividing; a sum of 0 gives an empty gauge.
		circleFill.fillAmount = (secondStatValue + statValue) != 0 ? statValue / (float)(secondStatValue + statValue) : 0;

		if (showPercentage)
		{
			bottomLabel.text = Mathf.RoundToInt(circleFill.fillAmount * 100f) + "%";
		}
		else
		{
			bottomLabel.text = statValue + " / " + secondStatValue;
		}
	}
}
