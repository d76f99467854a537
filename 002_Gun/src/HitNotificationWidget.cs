/*
 * Runs a hit flash widget through timed stages: Start tilts it and turns its children on, Show
 * fades alphaTarget in from zero, a duration countdown then calls onTimeout, and Hide fades it out
 * and, after delayBeforeDestroy, calls onRemove and destroys the object. SetCamera and both
 * callbacks must be set first, as they are used without null checks.
 */
using System;
using UnityEngine;

/// <summary>
/// Script for red flash widget on screen when player got hit by gunner's bullet
/// </summary>
[ExecuteInEditMode]
/// EDITOR: Run in Edit mode
public class HitNotificationWidget : MonoBehaviour
{
	[HideInInspector] private Camera _camera;

	public float duration = 0.3f;
	public float positionRandomRange = 10;
	public float rotationRandomRange;
	public float fadeInDuration = 0.3f;
	public float fadeOutDuration = 0.3f;
	public float delayBeforeDestroy = 1.0f;
	public Vector3 positionOnScreen = Vector3.zero;
	public UIWidget alphaTarget;

	[HideInInspector] public Vector3 hitSourcePosition = new Vector3();

	private bool _visible = false;
	private bool _fadeIn = false;
	private bool _fadeOut = false;

	// Callbacks.
	[HideInInspector] public Action<GameObject> onTimeout;
	[HideInInspector] public Action<GameObject> onRemove;

	// Setters / getters.
	public void SetCamera(Camera cam)
	{
		_camera = cam;
	}

	public void Start()
	{
		if (duration <= 0)
		{
			DDebug.LogError("Invalid duration value. Value must be a value greater than 0.", LogTags.defaultTag);
		}

		var cameraTransform = _camera.transform;
		// The hit source is expressed in camera-local space, so x is left-right and y is up-down
		// relative to the view.
		var dirToHitSource = cameraTransform.InverseTransformDirection(hitSourcePosition - cameraTransform.position);

		var randomPosition = UnityEngine.Random.insideUnitCircle * positionRandomRange;

		dirToHitSource.x /= Screen.width;
		dirToHitSource.y /= Screen.height;
		dirToHitSource.y += randomPosition.y/ Screen.height;
		dirToHitSource.z = 0;
		// Scaling by screen size, adding random vertical jitter within positionRandomRange pixels
		// and dropping depth leaves a unit direction in the screen plane.
		dirToHitSource = dirToHitSource.normalized;

		var pos = new Vector2((dirToHitSource.x + 1f) * 0.5f, (dirToHitSource.y + 1f) * 0.5f);

		var rotation = new Quaternion();
		// Random.value is in [0,1], so the z tilt lies between 0 and rotationRandomRange degrees.
		rotation.eulerAngles = new Vector3(0, 0, UnityEngine.Random.value * rotationRandomRange);
		transform.rotation = rotation;

		SetVisible(true);
	}

	public void Update()
	{
		if (_fadeIn)
		{
			alphaTarget.alpha += Time.deltaTime / fadeInDuration;

			if (alphaTarget.alpha >= 1.0f)
			{
				alphaTarget.alpha = 1.0f;
				_fadeIn = false;
			}
		}
		else if (_fadeOut)
		{
			if (alphaTarget.alpha > 0.0f)
			{
				alphaTarget.alpha -= Time.deltaTime / fadeOutDuration;

				// Once alpha goes below zero the children are turned off; later frames take the
				// else branch and run the destroy delay.
				if (alphaTarget.alpha < 0.0f)
				{
					SetVisible(false);
				}
			}
			else
			{
				delayBeforeDestroy -= Time.deltaTime;
				if (delayBeforeDestroy <= 0.0f)
				{
					onRemove(gameObject);
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}
		else if (duration > 0.0f)
		{
			duration -= Time.deltaTime;

			// After reaching zero the countdown stops, so onTimeout fires once; with a duration of
			// 0 or less it never fires.
			if (duration <= 0.0f)
			{
				onTimeout(gameObject);
			}
		}
	}

	public void Show()
	{
		_visible = true;
		SetVisible(false);
		alphaTarget.alpha = 0;
		_fadeIn = true;
	}

	public void Hide()
	{
		_fadeIn = false;
		_fadeOut = true;
	}

	private void SetVisible(bool visible)
	{
		if (_visible != visible)
		{
			_visible = visible;

			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(visible);
			}
		}
	}
}
