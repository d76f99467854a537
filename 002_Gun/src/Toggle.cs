/*
 * Shows iconOn when isOn is true and iconOff otherwise. Setting On refreshes the icons, but
 * assigning isOn directly does not until UpdateIcon is called. Start removes this component when
 * either icon is missing.
 */
using UnityEngine;

public class Toggle : MonoBehaviour
{
    public GameObject iconOn;
    public GameObject iconOff;

    public bool isOn;
	// Use this for initialization
	void Start()
	{
	    if (iconOn == null || iconOff == null)
	    {
	        Destroy(this);
	        return;
	    }
	    UpdateIcon();
	}

	public bool On
	{
		get
		{
			return isOn;
		}

		set
		{
			isOn = value;
			UpdateIcon();
		}
	}

	public void UpdateIcon()
	{
		if (isOn)
		{
		    iconOn.SetActive(true);
		    iconOff.SetActive(false);
		}
        else
        {
            iconOn.SetActive(false);
            iconOff.SetActive(true);
        }
	}
}
