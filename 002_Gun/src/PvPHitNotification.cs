/*
 * Shows a hit marker on a ring around the screen center, pointing toward a world position sent
 * through SHOW_HIT_INDICATOR. It keeps a pool of indicator objects with a parallel flag array;
 * each call takes the first free one and frees it after 0.4 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPHitNotification : MonoBehaviour 
{
	#region events
	public struct Events
	{
		public const string SHOW_HIT_INDICATOR = "ShowHitIndicator";
	}
	#endregion

	private const float HIT_INDICATOR_DISPLAY_TIME = 0.4f;
	private const int RADIUS = 150;
	//---------------public and editor variables----------------
		[SerializeField] private List<GameObject> _indicators;
	//---------------private variables-------------------
		private	bool[] usedIndicators;
	//---------------default functions-------------------
	
	void OnEnable () 
	{
		foreach (var indicator in _indicators)
		{
			indicator.SetActive(false);
		}

		usedIndicators = new bool[_indicators.Count];
		Evt<Vector3>.Register(Events.SHOW_HIT_INDICATOR, ShowHitIndicator);
	}
	void OnDisable()
	{
		Evt<Vector3>.Unregister(Events.SHOW_HIT_INDICATOR, ShowHitIndicator);
	}
	//---------------myMethods-----------------
	
	public void ShowHitIndicator(Vector3 target)
	{
		// If every indicator is in use, the hit is not shown.
		for (int i = 0; i < usedIndicators.Length; i++)
		{
			if (!usedIndicators[i])
			{
				// The index is copied for the delayed closure so that it frees this same slot.
				int uiIndex = i;
				
				
				usedIndicators[i] = true;
				_indicators[i].SetActive(true);
				
				Camera cam = Camera.main;
				// Points behind the camera are moved in front first, so the viewport projection
				// does not mirror them.
				target = CalculateWorldPosition(target, cam);
				var screenPoint = cam.WorldToViewportPoint(target);
				
				Vector3 clampedPoint = new Vector3(Mathf.Clamp01(screenPoint.x), Mathf.Clamp01(screenPoint.y));
				// Viewport coordinates clamped to 0..1 become pixel offsets from the screen
				// center; a target at the right edge gives (width/2, 0), which puts the marker at
				// (150, 0) with an angle of 2π, that is 0 degrees.
				Vector3 screenPosition = new Vector3(clampedPoint.x * Screen.width - (Screen.width / 2), clampedPoint.y * Screen.height - (Screen.height / 2), 0);
				float angle = Mathf.PI + Mathf.Atan2(-screenPosition.y, -screenPosition.x);
				_indicators[i].transform.localPosition = screenPosition.normalized * RADIUS;
				_indicators[i].transform.rotation = Quaternion.AngleAxis(Mathf.Rad2Deg * angle, Vector3.forward);
				UnityHelpers.Delayed.Call(HIT_INDICATOR_DISPLAY_TIME,() =>
				{
					usedIndicators[uiIndex] = false;
					_indicators[uiIndex].SetActive(false);
				});
				break;
			} 
		}
	}

	Vector3 CalculateWorldPosition(Vector3 position, Camera camera)
	{
		Vector3 camNormal = camera.transform.forward;
		Vector3 vectorFromCam = position - camera.transform.position;
		float camNormDot = Vector3.Dot(camNormal, vectorFromCam.normalized);
		// For a point at or behind the camera plane, subtracting 1.01 times its forward part
		// leaves -0.01 of it, so a forward part of -10 becomes +0.1, just in front of the camera.
		if (camNormDot <= 0)
		{
			float camDot = Vector3.Dot(camNormal, vectorFromCam);
			Vector3 proj = (camNormal * camDot * 1.01f);
			position = camera.transform.position + (vectorFromCam - proj);
		}
		return position;
	}
}
