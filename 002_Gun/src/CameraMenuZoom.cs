/*
 * Menu camera for a weapon preview: pinch or scroll wheel either moves the camera toward or away
 * from pointCenterWeapons while in full-screen mode, or asks ArsenalUI to switch views.
 * ChangeViewMode runs the MoveTo coroutine between the start position and a point in front of the
 * weapons. While it runs, zoom is off and _isCamMoving is set, which CanFullScreen and Update both
 * check. _startPos2 keeps where the last move ended and anchors the zoom-out direction.
 */
using UnityEngine;
using System.Collections;

public class CameraMenuZoom : MonoBehaviour
{

	public static CameraMenuZoom instance;

	[SerializeField] private Transform pointCenterWeapons;

	private Camera cam;
	private Vector3 _startPos;
	private Vector3 _startPos2;
	private Vector3 _fullScreenPos;

	public bool _canZoom;
	private bool _isFullScreen;
	private bool _isCamMoving;

	public float zoomMax = 0.3f;
	public float orthoZoomSpeed = 0.5f;

	public bool _canFullScreen = true;

	public bool CanZoom {
		set {
			_canZoom = value;
		}
	}

	public bool CanFullScreen {
		get  {
			// Full screen is allowed only when both flags are set, no move is running, the
			// tutorial is passed and the current item's GearPreview is not loading.
			return (_canFullScreen && _canZoom && !_isCamMoving && TutorialManager.TutorialPassed() && !SwitchNavigatorClass.instance.CurrentItemGraphic.GetComponent<GearPreview>().IsLoadingInProgress());
		}
		set {
			_canFullScreen = value;
		}
	}

	public bool CanZoomAndFullScreen {
		set {
			// Only assigns _canFullScreen; _canZoom is left unchanged.
			_canFullScreen = value;
		}
	}

	void Awake()
	{
		// The first instance registers itself and any later one disables itself, so its Update
		// never runs.
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.Log("secound instance error");
			enabled = false;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Start ()
	{
		cam = GetComponent<Camera>();
		_startPos = new Vector3(0f, 0f, -1f);
		_startPos2 = _startPos;
		// Full-screen spot is pointCenterWeapons shifted 1/1.5 (about 0.67) units along -z.
		_fullScreenPos = pointCenterWeapons.position - Vector3.forward / 1.5f;
	}

	public void ResetZoom()
	{
		transform.position = _startPos;
	}

	public void SetCurrentStartPosDEBUG()
	{
		_startPos = transform.position;
	}

	public void ChangeViewMode(bool toFullScreen)
	{
		if (toFullScreen)
		{
			StartCoroutine(MoveTo(_fullScreenPos, toFullScreen));
		}
		else
		{
			StartCoroutine(MoveTo(_startPos, toFullScreen));
		}
	}

	IEnumerator MoveTo(Vector3 target, bool _toFullScreen)
	{
		_isCamMoving = true;
		_canZoom = false;
		// The loop ends on x distance alone (within 0.005), so a target that differs only in y or
		// z exits at once and is snapped by the assignment after the loop. Speed is 2 units per
		// second, one step per fixed update.
		while (Mathf.Abs(transform.position.x - target.x) > 0.005f)
		{
			transform.localPosition = Vector3.MoveTowards(transform.position, target, Time.deltaTime * 2);
			yield return new WaitForFixedUpdate();
		}
		_canZoom = true;
		transform.localPosition = target;
		// Recorded so zoom-out can mirror the weapon centre about this point.
		_startPos2 = transform.position;
		_isFullScreen = _toFullScreen;
		_isCamMoving = false;
	}

	void Update ()
	{
		if (_canZoom)
		{
			if (Input.touchCount == 2)
			{
				if (pointCenterWeapons != null)
				{
					// Store both touches.
					Touch touchZero = Input.GetTouch(0);
					Touch touchOne = Input.GetTouch(1);

					// Find the position in the previous frame of each touch.
					Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
					Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

					// Find the magnitude of the vector (the distance) between the touches in each frame.
					float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
					float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

					// Find the difference in the distances between each frame.
					float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

					Debug.Log(deltaMagnitudeDiff);

					// A negative difference means the fingers moved apart this frame, which is
					// zoom in.
					if (deltaMagnitudeDiff < 0)
					{
						// Zooming in stops once the camera is within zoomMax of the weapon centre.
						if ((cam.transform.position - pointCenterWeapons.position).magnitude > zoomMax)
						{
							if (_isFullScreen)
							{
								cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, pointCenterWeapons.position, 0.03f); 
							} 

							// The -2 threshold keeps small pinch jitter from triggering the switch
							// to full screen.
							if (!_isCamMoving && _canFullScreen && !_isFullScreen && deltaMagnitudeDiff < -2f)
							{
								ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(true);
							}
						}
					}
					// If the distance was greater, zoom out.
					else if (deltaMagnitudeDiff > 0)
					{
						if (_isFullScreen)
						{
							// 2 * _startPos2 - centre mirrors the centre through _startPos2, so
							// the camera backs straight away from it, e.g. _startPos2 (0,0,-1) and
							// centre (0,0,0.5) give (0,0,-2.5).
							cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, 2 * _startPos2 - pointCenterWeapons.position, 0.03f);
						}

						// Leaves full screen once the camera's z is behind _fullScreenPos.z.
						if (!_isCamMoving && _isFullScreen && cam.transform.localPosition.z < _fullScreenPos.z)
						{
							ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(false);
						}
					}
					
				}
			}
			else if (Input.GetAxis("Mouse ScrollWheel") != 0 && pointCenterWeapons != null)
			{
				if (Input.GetAxis("Mouse ScrollWheel") > 0f )
				{
					if ((cam.transform.localPosition - pointCenterWeapons.position).magnitude > zoomMax )
					{
						if (_isFullScreen)
						{
							// Scroll steps are 0.1 per frame against 0.03 for pinch.
							cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, pointCenterWeapons.position, 0.1f); 
						}

						if (!_isCamMoving && _canFullScreen && !_isFullScreen)
						{
							ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(true);
						}
					}
				}
				else if (Input.GetAxis("Mouse ScrollWheel") < 0f )
				{
					if (_isFullScreen)
					{
						cam.transform.localPosition = Vector3.MoveTowards(cam.transform.localPosition, 2 * _startPos2 - pointCenterWeapons.position, 0.1f);
					}

					if (!_isCamMoving && _isFullScreen)
					{
						if (cam.transform.localPosition.z < _fullScreenPos.z)
						{
							ArsenalUI.instance.SwitchBetweenSkinsAndArsenal(false);
						}
					}
				}
			}
		}
	}
}
