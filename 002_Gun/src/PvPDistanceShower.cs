/*
 * Shows a signed distance as two half-sliders and a Close/Medium/Far label, all hidden until
 * ShowDistance is first called.
 */
using UnityEngine;

public class PvPDistanceShower : MonoBehaviour 
{
	//---------------public and editor variables----------------
	[SerializeField] private UIProgressBar _leftSlider;
	[SerializeField] private UIProgressBar _rightSlider;
	[SerializeField] private UILabel _label;
	
	//---------------default functions-------------------
	
	void Start () 
	{
		HideDistance();
	}
	
	//---------------myMethods-----------------
	
	public void ShowDistance(float distance)
	{
	    _leftSlider.gameObject.SetActive(true);
	    _rightSlider.gameObject.SetActive(true);
        _label.gameObject.SetActive(true);

        const float maximumSliderRadius = 700;

	    // Distance is scaled by 700; positive values fill the right slider and negative values
	    // fill the left one, capped at full.
	    float progress = distance/maximumSliderRadius;
	    float absProgress = Mathf.Abs(progress);

	    // A distance of zero takes the else branch and leaves both sliders at 0.
	    if (distance > 0)
	    {
	        _leftSlider.value = 0;
	        _rightSlider.value = Mathf.Min(progress, 1);
	    }
        else
	    {
	        _rightSlider.value = 0;
	        _leftSlider.value = Mathf.Min(absProgress, 1);
	    }

	    // Example: a distance of -420 gives progress -0.6, so the left slider is 0.6 and the label
	    // reads Medium in yellow; at 700 or beyond it reads Far.
	    if (absProgress < 0.5f)
	    {
            _label.text = "Close";
	        _label.color = Color.green;
	    }
        else if (absProgress >= 0.5f && absProgress < 1f)
	    {
            _label.text = "Medium";
            _label.color = Color.yellow;
        }
	    else
	    {
            _label.text = "Far";
            _label.color = Color.red;
        }
	}

	public void HideDistance()
	{
	    _rightSlider.gameObject.SetActive(false);
	    _leftSlider.gameObject.SetActive(false);
        _label.gameObject.SetActive(false);
	}
}
