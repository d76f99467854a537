/*
 * Removes this component during Awake, skipping the base CameraController Awake.
 */
using UnityEngine;

public class iOSCameraController : CameraController
{
	public override void Awake()
	{
        Destroy(this);
	}
}
