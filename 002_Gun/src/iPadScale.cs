/*
 * Reports whether the screen is near 4:3 landscape; portrait 1536x2048 fails, because 1152 is
 * under 1843.
 */
using UnityEngine;

public class iPadScale : MonoBehaviour 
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
