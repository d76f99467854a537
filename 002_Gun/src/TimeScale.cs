/*
 * Exposes Unity's global Time.timeScale directly as a static property.
 */
using UnityEngine;

public static class TimeScale
{
	public static float scale
	{
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}
}
