/*
 * Component holding a screen name; OnClick copies that name onto every GAScreenChange in
 * overrideThisName, and a null or empty list changes nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GAScreenChange : MonoBehaviour
{
	public String screenName = "newScreenName";
	public List<GAScreenChange> overrideThisName;

	public GAScreenChange()
	{
	}

	public void OnClick()
	{
		if(overrideThisName != null && overrideThisName.Count > 0)
		{
			foreach(GAScreenChange p in overrideThisName)
			{
				p.screenName = this.screenName; 
			}
		}
	}
}
