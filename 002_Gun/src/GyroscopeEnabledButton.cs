/*
 * Clicking hides the GyroscopeEnabled object and forces compass mode on the main camera's
 * controller.
 */
using UnityEngine;


public class GyroscopeEnabledButton : MonoBehaviour
{
	private void OnClick()
	{
		GameObject menuGO = GameObject.Find("GyroscopeEnabled");
		menuGO.SetActive(false);

		CameraController camControl = GameObject.Find("Camera - Main").GetComponent<CameraController>();
		camControl.ForceCompass();
	}
}
