/*
 * Button that switches GameAnalytics between two Engage URLs and labels itself with the active
 * mode, which it reads at Start and after each switch.
 */
using System;
using UnityEngine;

public class EngageURLSwitchButton : MonoBehaviour
{
	public EngageURLSwitchButton()
	{
	}

	public void Start()
	{
        SetLabel((GameAnalytics.IsEngageURLDebug()) ? "ENGAGE DEBUG" : "ENGAGE LIVE");
	}

	private void OnClick()
	{
        // A true result from the switch is read as now being in debug mode.
        if (GameAnalytics.SwitchEngageURLs())
		{
			SetLabel("ENGAGE DEBUG");
		}
		else
		{
			SetLabel("ENGAGE LIVE");
		}
	}

	private void SetLabel(string text)
	{
		gameObject.GetComponentInChildren<UILabelExt>().text = text.ToUpper();
	}
}
