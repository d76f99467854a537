/*
 * Logs the GameObject's name and game time at error level each time it is enabled or disabled.
 */
using UnityEngine;

public class DebugGO : MonoBehaviour {

    private void OnEnable()
	{
		DDebug.LogError("DebugGO -> OnEnable: " + gameObject.name + " Time: " + Time.time);
	}

	private void OnDisable()
	{
		DDebug.LogError("DebugGO -> OnDisable: " + gameObject.name + " Time: " + Time.time);
	}
}
