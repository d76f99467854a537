/*
 * Shows or hides the content object on each Toggle, and toggles once at Start when toggledOnStart
 * is set. Turning it off goes through AlphaIntro.Hide when content has one, so the object can fade
 * out; turning it on simply activates it.
 */
using UnityEngine;

public class Decoration : MonoBehaviour
{
	public GameObject content;
	public bool toggledOnStart = false;
	
	bool toggled = false;
	
	public void Start()
	{
		if (toggledOnStart)
			Toggle();
	}
	
	public void Toggle()
	{
		// The flag flips before it is read, so the first Toggle with the default false state shows
		// the content.
		toggled = !toggled;
        if (!toggled)
        {
            if (content.GetComponent<AlphaIntro>())
            {
                content.GetComponent<AlphaIntro>().Hide();
            }
            else
            {
                content.SetActive(toggled);
            }
        }
        else
        {
            // Activating the content triggers AlphaIntro's own fade-in, if present, through its
            // OnEnable.
            content.SetActive(toggled);
        }
	}
}
