/*
 * A camera controller subclass whose Awake override, without calling the base, only removes this
 * component.
 */
using UnityEngine;

public class EditorCameraController : CameraController
{
	public override void Awake()
	{
		Destroy(this);
	}
}
