/*
 * Clicking resets the gyroscope and recenters the camera controller attached to the player
 * manager's camera owner.
 */
using UnityEngine;
using UnityHelpers;

public class ButtonCenterCamera : MonoBehaviour
{
	private void OnClick() // Gyroscope
	{
		MonoSingleton<PlayerManager>.instance.CameraControllerOwner.GetComponent<CameraController>().ResetGyroAndCenter();
	}
}
