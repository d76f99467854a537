/*
 * Reads the device orientation as a quaternion from the native "nativesensors" library and remaps
 * its axes into Unity's space. Initialization happens lazily, once, through static state.
 */
using System.Runtime.InteropServices;
using System;
using UnityEngine;

public class OpenDiveController : MonoBehaviour
{
	[DllImport("nativesensors")]
	private static extern void initialize_sensors();
	[DllImport("nativesensors")]
	private static extern float get_q0();
	[DllImport("nativesensors")]
	private static extern float get_q1();
	[DllImport("nativesensors")]
	private static extern float get_q2();
	[DllImport("nativesensors")]
	private static extern float get_q3();

	private static bool isGyroAvailable = true;

	Quaternion _rot = Quaternion.identity;
	private static bool initDone;

	/// <summary>
	/// initDone becomes true even on devices with no gyroscope. An exception, such as the native
	/// library failing to load, marks the gyro unavailable and leaves initDone false.
	/// </summary>
	public static void InitSensors()
	{
		try
		{
			if (SystemInfo.supportsGyroscope)
			{
				initialize_sensors();
			}
			initDone = true;
		}
		catch (Exception)
		{
			isGyroAvailable = false;
			DDebug.Log("Dive DLL not found!", LogTags.defaultTag);
		}
	}

	private void Start()
	{
		InitSensors();
	}

	public Quaternion GetRotation()
	{
		if (!SystemInfo.supportsGyroscope)
		{
			return Quaternion.identity;
		}

		// A call made before initialization triggers it and returns identity. Real readings arrive
		// only from the next call on.
		if (!initDone)
		{
			InitSensors();
		}
		else
		{
			// The components are remapped as x = -q2, y = q3, z = -q1, w = q0.
			_rot.x = -get_q2();
			_rot.y = get_q3();
			_rot.z = -get_q1();
			_rot.w = get_q0();

			return _rot;
		}
		return Quaternion.identity;
	}

	public static bool IsGyroAvailable()
	{
		return SystemInfo.supportsGyroscope && isGyroAvailable;
	}
}
