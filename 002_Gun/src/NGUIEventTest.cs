/*
 * Logs a test line whenever the object receives OnClick.
 */
using UnityEngine;

public class NGUIEventTest : MonoBehaviour
{
	private void OnClick()
	{
		DDebug.Log("Test on click");
	}
}
