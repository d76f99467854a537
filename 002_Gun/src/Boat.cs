/*
 * Moves a boat along with a followed transform at a fixed height while running and drives its
 * engine sound. Named events switch running, accelerating and turning on or off, and advance the
 * current path point. When turning is on, it rotates toward the camera while accelerating, or
 * toward the current path point otherwise. Every frame, whether running or not, its forward
 * direction is eased back toward the horizontal plane.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Boat : MonoBehaviour
{
	private float startPosY;

	private bool run;

	private bool fixR;

	private bool accelerate;

	public Transform majorTransf;

	public Transform camTransf;

	public string eventNameOn = "EngineOn";

	public string eventNameOff = "EngineOff";

	public string eventFixRotaterOn = "FixRotateOn";

	public string eventFixRotateOff = "FixRotateOff";

	public string eventAccelerateOn = "AccelerateOn";

	public string eventAccelerateOff = "AccelerateOff";

	public string eventNextPoint = "NextPoint";

	private Quaternion qTo;

	private AudioSource audioSource;

	private const float boatTarget = 0.5f;

	private float boatTargetTmp;

	public Transform[] path;

	private int pointNr;

	private void Awake()
	{
		RegisterEvents();
	}

	private void RegisterEvents()
	{
		EvtBase<EvtDelegate>.Register(eventNameOn, Run);
		EvtBase<EvtDelegate>.Register(eventNameOff, Stop);
		EvtBase<EvtDelegate>.Register(eventFixRotaterOn, FixRotateOn);
		EvtBase<EvtDelegate>.Register(eventFixRotateOff, FixRotateOff);
		EvtBase<EvtDelegate>.Register(eventAccelerateOn, AccelerateOn);
		EvtBase<EvtDelegate>.Register(eventAccelerateOff, AccelerateOff);
		EvtBase<EvtDelegate>.Register(eventNextPoint, NextPoint);
	}

	private void UnregisterEvents()
	{
		EvtBase<EvtDelegate>.Unregister(eventNameOn, Run);
		EvtBase<EvtDelegate>.Unregister(eventNameOff, Stop);
		EvtBase<EvtDelegate>.Unregister(eventFixRotaterOn, FixRotateOn);
		EvtBase<EvtDelegate>.Unregister(eventFixRotateOff, FixRotateOff);
		EvtBase<EvtDelegate>.Unregister(eventAccelerateOn, AccelerateOn);
		EvtBase<EvtDelegate>.Unregister(eventAccelerateOff, AccelerateOff);
		EvtBase<EvtDelegate>.Unregister(eventNextPoint, NextPoint);
	}

	private void Start()
	{
		audioSource = GetComponent<AudioSource>();
		// The starting height is kept so that following majorTransf changes only x and z.
		startPosY = base.transform.position.y;
	}

	private void Run()
	{
		run = true;
	}

	private void Stop()
	{
		run = false;
	}

	private void FixRotateOn()
	{
		fixR = true;
	}

	private void FixRotateOff()
	{
		fixR = false;
	}

	private void AccelerateOn()
	{
		accelerate = true;
	}

	private void AccelerateOff()
	{
		accelerate = false;
	}

	private void NextPoint()
	{
		// Wraps to the first point after the last one.
		pointNr = ((pointNr + 1 < path.Length) ? (pointNr + 1) : 0);
	}

	private void OnDestroy()
	{
		UnregisterEvents();
	}

	private void LateUpdate()
	{
		if (run)
		{
			base.transform.position = new Vector3(majorTransf.position.x, startPosY, majorTransf.position.z);
			if (accelerate)
			{
				// Pitch rises by one per second while accelerating and falls otherwise, staying
				// between 1 and 1.5; a step may overshoot slightly before being snapped back on
				// the next frame.
				audioSource.pitch = ((!(audioSource.pitch < 1.5f)) ? 1.5f : (audioSource.pitch + Time.deltaTime));
			}
			else
			{
				audioSource.pitch = ((!(audioSource.pitch > 1f)) ? 1f : (audioSource.pitch - Time.deltaTime));
			}
			if (!audioSource.isPlaying)
			{
				audioSource.Play();
			}
			if (fixR)
			{
				Vector3 eulerAngles;
				if (accelerate)
				{
					// A vertical offset rises to 0.5 while accelerating and falls to 0 otherwise,
					// raising or lowering the point the boat looks at.
					boatTargetTmp = ((!(boatTargetTmp < 0.5f)) ? 0.5f : (boatTargetTmp + Time.deltaTime));
					// Although named eulerAngles, this holds a world point used as the look
					// target.
					eulerAngles = new Vector3(camTransf.position.x, startPosY + boatTargetTmp, camTransf.position.z);
				}
				else
				{
					boatTargetTmp = ((!(boatTargetTmp > 0f)) ? 0f : (boatTargetTmp - Time.deltaTime));
					eulerAngles = new Vector3(path[pointNr].position.x, startPosY + boatTargetTmp, path[pointNr].position.z);
				}
				if (!audioSource.isPlaying)
				{
					audioSource.Play();
				}
				Vector3 eulerAngles2 = Quaternion.LookRotation(eulerAngles - base.transform.position, base.transform.up).eulerAngles;
				// Slerp with factor deltaTime times 5 turns the boat gradually toward the target.
				base.transform.rotation = Quaternion.Slerp(base.transform.rotation, Quaternion.Euler(eulerAngles2), Time.deltaTime * 5f);
			}
		}
		// Flattening forward and lerping toward it pulls the boat's pitch back toward level.
		Vector3 normalized = base.transform.forward;
		normalized.y = 0f;
		base.transform.forward = Vector3.Lerp(base.transform.forward, normalized.normalized, Time.deltaTime);
	}
}
