/*
 * Routes a click to UIMap.GoBack, which shows the last history entry or mainScreen.
 */
using UnityEngine;

public class UIMapBackButton : MonoBehaviour
{
	public virtual void OnClick()
	{
		UIMap.GoBack();
	}
}
