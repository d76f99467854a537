using UnityEngine;
using UnityHelpers;

/// <summary>
/// Enables the gyroscope and compass directly on Kindle Fire devices,
/// otherwise initializes the sensors through the OpenDive controller.
/// </summary>
public class GyroEnabler : MonoBehaviour 
{	
	/// <summary>
	/// On the listed device models the gyroscope and compass are enabled through Unity input
	/// directly. Every other device goes through the controller's sensor setup instead.
	/// </summary>
	private void Awake()
	{
		//fix for Kindle Fire.
		if (SystemInfo.deviceModel.Contains("KFAP") || SystemInfo.deviceModel.Contains("KFTH") || SystemInfo.deviceModel.Contains("KFJW") || SystemInfo.deviceModel.Contains("KFTT"))
		{
			Input.gyro.enabled = true;
			Input.compass.enabled = true;
			DDebug.Log("DETECTED KINDLE FIRE DEVICE, ENABLING NORMAL GYRO", LogTags.defaultTag);
		}
		else
			OpenDiveController.InitSensors();
	}
}
