/*
 * Detects a screen near 4:3 landscape; for example, 2048x1536 passes, since 2048 / 4 * 3 = 1536.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class iPadPanelClippingScale : MonoBehaviour 
{
	public float scale = 0.88f;

	
	void Awake () 
	{
	}
	
	public static bool IsIpad()
	{
		float iPadWidth = Screen.width / 4f * 3f;
		
		if(iPadWidth < Screen.height * 1.1f && iPadWidth > Screen.height * 0.9f)
		{
			return true;
		}
		return false;
	}
}
