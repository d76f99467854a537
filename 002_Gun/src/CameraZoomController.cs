/*
 * Animates the field of view of every camera in cameraSet between ZoomOutFOV and a zoom-in FOV
 * taken from the player's current weapon. Setting ZoomEnabled flips the target and dispatches an
 * entered or exited event. Update then moves each camera's FOV toward that target at a fixed rate
 * and swaps the near clip plane. The rate is computed only when the
 * "PlayerWeapon.PlayerWeaponInitialized" event arrives. Until then _zoomInOutFOVDiff and
 * _animationSpeed are zero, so Update leaves the FOV where it is.
 */
using UnityEngine;
using UnityHelpers;

#pragma warning disable 108
[RequireComponent(typeof(Camera))]
public class CameraZoomController : MonoBehaviour
{
	/// <summary>
	/// Event names that the ZoomEnabled setter dispatches when the zoom state actually changes.
	/// </summary>
	public struct Events
	{
		public const string ZOOM_ENTERED = "CameraZoomController.ZoomEntered";
		public const string ZOOM_EXITED = "CameraZoomController.ZoomExited";
	}

	//==============
	// Private
	//==============
	static readonly float MIN_ANIMATION_DURATION = 0.00001f;

	/// <summary>
	/// This is the fallback zoom-in FOV, used whenever the player weapon is missing or not yet
	/// initialized.
	/// </summary>
	const float defaultZoomIn = 26f;
	public bool ZoomInForDefault;
	const float shakeFov = 0f;

	[SerializeField]
	Camera[] cameraSet;

	float _zoomInOutFOVDiff;
	float _animationSpeed;
	bool _update;

	public float ZoomOutFOV = 60f;

	bool _zoomEnabled;

	public float AnimationDuration = .5f;

	/// <summary>
	/// ZoomFactor is static, so every instance shares it. At 0 it selects the weapon's zoomFovMin
	/// and at 1 its ZoomFovMax. Awake resets it to 0.
	/// </summary>
	public static float ZoomFactor { get; set; }

	public Camera Camera(int index = 0)
	{
		return cameraSet[index];
	}

    /******
    *Use that property to set the 'ZoomIn' or 'ZoomOut' state.
    */
    public bool ZoomEnabled
	{
		get
		{
			return _zoomEnabled;
		}
		set
		{
			// Assigning the value it already holds does nothing, so repeated assignments dispatch
			// no duplicate events.
			if (_zoomEnabled != value)
			{
				_zoomEnabled = value;
				_update = true;

				if (_zoomEnabled)
				{
					Evt.Dispatch(Events.ZOOM_ENTERED);
				}
				else
				{
					Evt.Dispatch(Events.ZOOM_EXITED);
				}
			}
		}
	}

	public float ZoomInFovCurrent
	{
		get
		{

			if (MonoSingleton<PlayerManager>.instance.playerWeapon == null || !MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized)
			{
				return defaultZoomIn;
			}

			// Mathf.Lerp clamps ZoomFactor to the range 0 to 1. For example, with zoomFovMin 20,
			// ZoomFovMax 40 and ZoomFactor 0.25, this returns 25.
			return Mathf.Lerp(
				MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.zoomFovMin,
				MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.ZoomFovMax,				
				ZoomFactor);
		}
	}
	public float ZoomInFovMin
	{
		get
		{

			if (MonoSingleton<PlayerManager>.instance.playerWeapon == null || !MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized)
			{
				return defaultZoomIn;
			}

			return MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.zoomFovMin;
		}
	}
	public float ZoomInFovMax
	{
		get
		{
			if (MonoSingleton<PlayerManager>.instance.playerWeapon == null || !MonoSingleton<PlayerManager>.instance.playerWeapon.Initialized)
			{
				return defaultZoomIn;
			}

			return MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon.ZoomFovMax;
		}
	}
	/// <summary>
	/// Sets the fov of the current zoom state instantly on all cams
	/// </summary>
	public void SetInstantly()
	{
		for (int idx = 0; idx < cameraSet.Length; idx++)
		{
			if (cameraSet != null)
			{
				_update = false;
				// Snaps each camera straight to the target FOV with no animation, so the next
				// Update has nothing left to move.
				cameraSet[idx].fieldOfView = (!_zoomEnabled) ? ZoomOutFOV : ZoomInFovCurrent;
			}
		}
	}

	private void Awake()
	{
		// The initial state is written to the backing field rather than through the property, so
		// no zoom event fires at startup.
		_zoomEnabled = ZoomInForDefault;

		//Make sure that the animation duration is not too low
		if (AnimationDuration < MIN_ANIMATION_DURATION)
		{
			AnimationDuration = MIN_ANIMATION_DURATION;
			DDebug.LogWarning("Animation duration is too small. Setting value to " + MIN_ANIMATION_DURATION + ".", LogTags.defaultTag);
		}

		ZoomFactor = 0;

		// Registered here and unregistered in OnDestroy. The callback is what gives Update a
		// non-zero animation rate.
		EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
	}

	private void OnDestroy()
	{
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
	}

	private void OnPlayerWeaponsLoaded()
	{
		// The speed is the full zoom sweep divided by the duration. For example, with ZoomOutFOV
		// 60, zoomFovMin 26 and duration 0.5, the step is 34 × 2 = 68 degrees per second, so a
		// full sweep takes 0.5 s.
		_zoomInOutFOVDiff = ZoomOutFOV - ZoomInFovMin;
		_animationSpeed = 1f / AnimationDuration;

		SetInstantly();
	}

	public void ShakeFov()
	{
		if (!ZoomEnabled)
		{
			for (int idx = 0; idx < cameraSet.Length; idx++)
			{
				if(cameraSet[idx])
				{
					cameraSet[idx].fieldOfView = cameraSet[idx].fieldOfView;
				}
				
			}
		}
	}

	private void Update()
	{
		if (_zoomEnabled)
		{
			for (int idx = 0; idx < cameraSet.Length; idx++)
			{
				// MoveTowards never overshoots the target. A zoomed camera uses a near clip plane
				// of 0.5; an unzoomed one uses 0.03.
				cameraSet[idx].fieldOfView = Mathf.MoveTowards(cameraSet[idx].fieldOfView, ZoomInFovCurrent, _zoomInOutFOVDiff * _animationSpeed * Time.deltaTime);

				cameraSet[idx].nearClipPlane = 0.5f;
			}
		}
		else
		{
			for (int idx = 0; idx < cameraSet.Length; idx++)
			{
				cameraSet[idx].fieldOfView = Mathf.MoveTowards(cameraSet[idx].fieldOfView, ZoomOutFOV, _zoomInOutFOVDiff * _animationSpeed * Time.deltaTime);

				cameraSet[idx].nearClipPlane = 0.03f;
			}
		}
	}
}
#pragma warning restore 108
