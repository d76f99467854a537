/*
 * Shows or hides a zoom toggle sprite depending on whether the current weapon has aim mode, and
 * switches zoom on click. After enabling, a coroutine polls at each end of frame until the
 * player's weapon is initialised, then applies the sprite state with zero fade time. Later
 * weapon-switch events fade it over 0.3 s. The switch listener is added in Start and removed in
 * OnDestroy with the same method of this instance, so the two delegates compare equal.
 */
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class SwitchZoomButton : MonoBehaviour
{
	public UISprite sprite;

	private CameraController	_cameraController;
	private PlayerManager		_playerManager;
	private Coroutine			_determineZoomingCoroutine;
	private Action				_alphaAnim;
	private bool				_clickDelay;
	private float				_targetOpacity;
	private float				_opacity			= 1f;

	private void Start ()
	{
		EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);

		_playerManager = MonoSingleton<PlayerManager>.instance;
		_cameraController = _playerManager.CameraControllerOwner.GetComponent<CameraController>();
	}

	private void OnDestroy()
	{
		if (_alphaAnim != null)
		{
			_alphaAnim.Abort();
		}
		EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
	}

	public void OnEnable()
	{
		_determineZoomingCoroutine = StartCoroutine(DetermineZooming());
	}

	public void OnDisable()
	{
		if (_determineZoomingCoroutine != null)
		{
			StopCoroutine(_determineZoomingCoroutine);
		}
	}

	private IEnumerator DetermineZooming()
	{
		while (true)
		{
			if (_playerManager != null && _playerManager.playerWeapon != null && _playerManager.playerWeapon.Initialized)
			{
				// A zero duration makes the first state change immediate rather than faded.
				SetButtonAlpha(0f);
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	private bool isAimModeAvailable()
	{
		if (_playerManager.playerWeapon == null)
		{
			return false;
		}
		// Aim mode counts only when the weapon allows it and its minimum and maximum zoom field of
		// view match.
		if (_playerManager.playerWeapon.CurrentWeapon.aimModeAvailable && _playerManager.playerWeapon.CurrentWeapon.zoomFovMin == _playerManager.playerWeapon.CurrentWeapon.ZoomFovMax)
		{
			return true;
		}
		return false;
	}

	private void OnWeaponSwitch(string weaponKey)
	{
		SetButtonAlpha(0.3f);
	}

	private void SetButtonAlpha(float duration)
	{
		_targetOpacity = !isAimModeAvailable() ? 0f : 1f;
		// This early return skips restarting a fade. _opacity starts at 1, so if the weapon has
		// aim mode at startup, no fade runs and the sprite keeps whatever alpha it already has.
		if (Mathf.Approximately(_opacity, _targetOpacity))
		{
			return;
		}
		_opacity = _targetOpacity;
		if (_alphaAnim != null)
		{
			_alphaAnim.Abort();
		}
		_alphaAnim = new FadeUISpriteTo(_targetOpacity, duration);
		_alphaAnim.Start(sprite.gameObject);
	}

	private void OnClick()
	{
		if (isAimModeAvailable())
		{
			if (!_cameraController.playerShootingEnabled)
			{
				return;
			}
			_playerManager.playerWeapon.SetZoomMode(!_playerManager.playerWeapon.IsInZoomMode);
		}
	}
}
