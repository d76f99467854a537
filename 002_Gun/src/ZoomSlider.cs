/*
 * Drives scope zoom from a vertical scroll slider. The slider's local y is converted to a zoom
 * level, and while the weapon can aim and shoot, that zoom sets the camera ZoomFactor and the
 * weapon's zoom mode. Start fetches the player manager, camera controller and scroll view that the
 * other methods rely on. A weapon switch or the unzoom event resets the slider to its 1.5x end,
 * and the slider's colliders are enabled only for weapons with a real zoom range.
 */
using UnityEngine;
using System.Collections;

public class ZoomSlider : MonoBehaviour
{
	public struct Events
	{
		public const string UNZOOM = "ZoomSlider.Unzoom";
	}
	
	private const float ANIMATION_SCALE = 0.02f;
	private const float REPEAT_RATE = 0.01f;
	private const float MIN_ZOOM = 1.5f;
	private const float ZOOM_RANGE = 13.5f;
	
	public GameObject sliderCollider;
	public GameObject sliderSafetyZoneCollider;
	public UIWidget sprite;
	public Transform thumb;
	
	public float oneAndHalfXZoomPosition;
	public float fifteenZoomPosition;
	
	
	private UIScrollView _slider;
	private CameraController _cameraController;
	private PlayerManager _playerManager;
	private Coroutine _determineZoomingCoroutine;
	private UnityHelpers.Action _alphaAnim;
	private float _opacity = 1.0f;
	private float _targetOpacity;
	private float minPosition, maxPosition;
	private float lastPosition;
	/// <summary>
	/// Latches true once a reload is seen and stays set until the zoom branch of Update consumes
	/// it, which forces one re-evaluation after reloading.
	/// </summary>
	private bool _wasReloading;
	
	void Start()
	{
		EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
		EvtBase<EvtDelegate>.Register(Events.UNZOOM, Unzoom);
		_playerManager = UnityHelpers.MonoSingleton<PlayerManager>.instance;
		_cameraController = _playerManager.CameraControllerOwner.GetComponent<CameraController>();
		_slider = GetComponent<UIScrollView>();
		lastPosition = transform.position.y;
		SetSliderPosition(oneAndHalfXZoomPosition);
	}

	void OnDestroy()
	{
		if(_alphaAnim != null)
		{
			_alphaAnim.Abort();
		}
		EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
		EvtBase<EvtDelegate>.Unregister(Events.UNZOOM, Unzoom);
	}
	
	public void OnEnable()
	{
		_determineZoomingCoroutine = StartCoroutine(DetermineZooming());
	}
	
	public void OnDisable()
	{
		if(_determineZoomingCoroutine != null)
		{
			StopCoroutine(_determineZoomingCoroutine);
		}
	}

	/// <summary>
	/// Polls each frame until the weapon is initialized, then shows or hides the slider once to
	/// match that weapon.
	/// </summary>
	IEnumerator DetermineZooming()
	{
		while(!(_playerManager!=null && _playerManager.playerWeapon!=null && _playerManager.playerWeapon.Initialized))
		{
			yield return new WaitForEndOfFrame();
		}
		SetButtonAlpha(0f);
	}
	
	private void Unzoom()
	{
		SetSliderPosition(ZoomToSliderPosition(MIN_ZOOM));
	}
	
	/// <summary>
	/// True only when the weapon allows aim mode and its minimum and maximum zoom FOV differ, so a
	/// weapon with one fixed FOV gets no slider.
	/// </summary>
	private bool isAimModeAvailable()
	{
		if(_playerManager.playerWeapon == null)
			return false;
		if(_playerManager.playerWeapon.CurrentWeapon.aimModeAvailable && 
			_playerManager.playerWeapon.CurrentWeapon.zoomFovMin != _playerManager.playerWeapon.CurrentWeapon.ZoomFovMax)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	private void OnWeaponSwitch(string weaponKey)
	{
		SetButtonAlpha(0.3f);
		Unzoom();
	}
	
	private void SetButtonAlpha(float duration)
	{
		var show = isAimModeAvailable();
		
		_targetOpacity = show ? 1.0f : 0f;

		sliderCollider.SetActive(show);
		sliderSafetyZoneCollider.SetActive(show);

		
		// The colliders are toggled on every call, but a fade starts only when the target opacity
		// changes, and any running fade is aborted first.
		if(Mathf.Approximately(_opacity, _targetOpacity))
			return;
		
		_opacity = _targetOpacity;
		
		if(_alphaAnim != null)
		{
			_alphaAnim.Abort();
		}

		_alphaAnim = new UnityHelpers.FadeUISpriteTo(_targetOpacity, 0.3f);
		_alphaAnim.Start(sprite.gameObject);			
	}
	

	/// <summary>
	/// Linear map from zoom 1.5 to 15 onto the slider span. For example, with ends -100 and 100,
	/// zoom 15 gives -100 + 1 * 200 = 100 and zoom 8.25 gives 0.
	/// </summary>
	private float ZoomToSliderPosition( float zoom)
	{
		return oneAndHalfXZoomPosition + ( ( zoom - MIN_ZOOM )/ ZOOM_RANGE ) * ( Mathf.Abs(oneAndHalfXZoomPosition) + Mathf.Abs(fifteenZoomPosition) );
	}
	
	/// <summary>
	/// Inverse of ZoomToSliderPosition: with ends -100 and 100, position 0 gives -13.5 * (-100 /
	/// 200) + 1.5 = 8.25.
	/// </summary>
	private float SliderPositionToZoom( float position)
	{
		return ( -13.5f )*((oneAndHalfXZoomPosition - position)/( Mathf.Abs(oneAndHalfXZoomPosition) + Mathf.Abs(fifteenZoomPosition)) ) + MIN_ZOOM ;
	}
	
	private void SetSliderPosition(float position)
	{
		// UIScrollView moves relative to its current place, so passing the offset from the current
		// local y turns this into an absolute placement.
		_slider.MoveRelative(Vector3.up * (position - transform.localPosition.y));
	}

	private void ClampSlider()
	{
		minPosition = oneAndHalfXZoomPosition;
		maxPosition = ZoomToSliderPosition(WeaponItem.FovToZoom(_playerManager.playerWeapon.CurrentWeapon.ZoomFovMax));
		if(transform.localPosition.y > maxPosition)
		{
			SetSliderPosition(maxPosition);
		}
		else if(transform.localPosition.y < minPosition)
		{
			SetSliderPosition(minPosition);
		}
	}
	
	void Update()
	{
		var weapon = _playerManager.playerWeapon;
		if(weapon == null || !weapon.Initialized)
			return;
		
		if( ! _wasReloading)
		{
			_wasReloading = weapon.IsReloading;
		}
		
		if( isAimModeAvailable() && _cameraController.playerShootingEnabled && weapon.CanShoot)
		{

			var currentWeapon = weapon.CurrentWeapon;
			
			var currentZoom = SliderPositionToZoom(transform.localPosition.y);
			
			
			// Zoom is applied only when the slider has moved in world space or a reload was seen
			// since the last update.
			if(!Mathf.Approximately(lastPosition, transform.position.y) || _wasReloading)
			{
				_wasReloading = false;
				ClampSlider();

				if(currentZoom > WeaponItem.FovToZoom(currentWeapon.zoomFovMin) )
				{
					// Normalizes zoom to 0..1 between the weapon's minimum and maximum zoom; for
					// example, zooms 2 and 6 with a current zoom of 4 give 0.5.
					CameraZoomController.ZoomFactor = (currentZoom - WeaponItem.FovToZoom(currentWeapon.zoomFovMin))/
						(WeaponItem.FovToZoom(currentWeapon.ZoomFovMax) - WeaponItem.FovToZoom( currentWeapon.zoomFovMin ));
					weapon.SetZoomMode(true);
					
					// Moving up raises the camera sensitivity by one; any other change lowers it
					// by one.
					if(lastPosition < transform.position.y)
						(_cameraController.sensitivity)++;
					else
						(_cameraController.sensitivity)--;
				}
				else
				{
					CameraZoomController.ZoomFactor = 0.0f;
					weapon.SetZoomMode(false);
				}
				lastPosition = transform.position.y;
			}

		}
		else if(!weapon.IsZooming)
		{
			// When the slider cannot drive zoom and the weapon is not zooming, the slider is still
			// held within the weapon's range.
			ClampSlider();
		}
	}
}
