/*
 * Drives the spin and sounds of a minigun's barrel as a special weapon controller. SetItem must
 * run first: it sets the top spin speed from the weapon's rate of fire and an acceleration that
 * reaches that speed in FIRST_SHOT_DELAY. Starting to shoot sets a positive acceleration and plays
 * a warm-up sound, and CanShoot becomes true only at full speed. Stopping or reloading sets the
 * matching negative acceleration and plays a cool-down sound, while pauses between bursts play a
 * looping sound. Update integrates speed, clamps it between zero and the maximum, and turns the
 * barrel about its local Y axis.
 */
using System;
using UnityEngine;
using UnityHelpers;

public class MinigunController : MonoBehaviour, SpecialWeaponController
{
    /// <summary>
    /// Spin-up time from rest to full speed; the warm-up sound is also timed to end at this moment.
    /// </summary>
    private const float FIRST_SHOT_DELAY = 1f;   // in seconds
    private const float MINIGUN_BARRELS = 6f;   // numbers of barrels in minigun
    private const float MINS_PEED = 0f;   // in degree/second

    public Transform minigunCanon;   // minigun object which should rotate

    private WeaponItem _weaponItem;
    private WeaponSoundsSet _sounds;
    private AudioSource _audioSource;
    private bool _instantlySpeedUp = true;

    private Sequence _startingSoundDelayedCall;

    /// <summary>
    /// Current barrel Y angle, which Update decreases by speed times frame time.
    /// </summary>
    private float _minigunCanonAgnel;
    private float _onSpeedUpAcceleration;
    private float _onSlowDownAcceleration;
    private float _currentAcceleration;
    private float _currentSpeed;
    private float _maxSpeed;
    private bool _isWeaponStarted;
    private bool _initialized;

    public bool CanShoot
    {
        // With gradual spin-up, this stays false for FIRST_SHOT_DELAY after a start from rest.
        get { return _currentSpeed >= _maxSpeed; }
    }

    public void OnEnable()
    {
        if (minigunCanon == null)
        {
            DDebug.LogError("Minigun canon transform was not set.", LogTags.defaultTag);
        }
        _audioSource = gameObject.SafeComponent<AudioSource>();

        // Starts from the barrel's authored Y angle so that spinning continues from its placed
        // pose.
        _minigunCanonAgnel = minigunCanon.localRotation.eulerAngles.y;
        _currentAcceleration = 0;
    }

    public void OnDisable()
    {
        CancelSpecialWeaponStartingSound();
        // StopWeapon then plays a cool-down clip, but the next lines stop and clear it at once, so
        // a disabled gun stays silent.
        _currentAcceleration = _currentSpeed = 0f;
        StopWeapon();
        _audioSource.Stop();
        _audioSource.clip = null;
    }

    void Update()
    {
        // Speed changes by acceleration times frame time and is clamped: at 200 deg/s² with a 0.1
        // s frame, speed gains 20 deg/s, up to the maximum.
        _currentSpeed += _currentAcceleration * Time.deltaTime;
        if (_currentSpeed < 0)
        {
            _currentSpeed = 0;
        }
        else
        {
            if (_currentSpeed > _maxSpeed)
            {
                _currentSpeed = _maxSpeed;
            }
        }
        _minigunCanonAgnel -= _currentSpeed * Time.deltaTime;
        // Only Y spins; X stays 0 and Z stays fixed at 90 degrees.
        minigunCanon.localRotation = Quaternion.Euler(0f, _minigunCanonAgnel, 90f);
    }

    public void SetItem(WeaponItem value, WeaponSoundsSet sounds)
    {
        _weaponItem = value;
        _sounds = sounds;
        const float oneRateOfFireInStep = 33.333332f;
        // Degrees per second at full spin, for example 33.333332 × 6 ≈ 200 for a rate of fire of
        // 6.
        _maxSpeed = oneRateOfFireInStep * value.RateOfFire;

        _instantlySpeedUp = false; // US 59999
        // The flag was just set to false, so this always runs: 200 deg/s top speed over 1 s gives
        // 200 deg/s², and slowing down uses the negative, also taking 1 s from full speed.
        if (!_instantlySpeedUp)
        {
            _onSpeedUpAcceleration = _maxSpeed / FIRST_SHOT_DELAY;
        }
        _onSlowDownAcceleration = -_onSpeedUpAcceleration;

        _initialized = true;
    }

    public void OnShootingStart()
    {
        // Repeated calls while already started do nothing, so the warm-up sound is not restarted.
        if (_isWeaponStarted) return;

        StartWeapon();
    }

    /// <summary>
    /// Each shot stops whatever clip is playing, such as the warm-up sound or the loop between
    /// bursts.
    /// </summary>
    public void OnShoot()
    {
        // stop looping sound
        _audioSource.Stop();
    }

    public void OnShootingStop()
    {
        // The loop between bursts needs a started weapon and the sounds from SetItem.
        if (_isWeaponStarted && _initialized)
        {
            PlaySoundBetweenSeries();
        }
    }

    public void OnWeaponHide() {}

    public void OnWeaponShow() {}

    /// <summary>
    /// Reloading spins the barrel down and plays the cool-down sound.
    /// </summary>
    public void OnReload()
    {
        StopWeapon();
    }

    private void StartWeapon()
    {
        if (_isWeaponStarted) return;

        // Resetting speed makes every start spin up from rest, even if the barrel was still
        // coasting.
        _currentSpeed = 0;  // US 465, hot fix for issue with ssound wron played after first shoot

        if (_instantlySpeedUp)
        {
            _currentSpeed = _maxSpeed;
        }
        else
        {
            _currentAcceleration = _onSpeedUpAcceleration;
        }
        PlayWarmUpSound();

        _isWeaponStarted = true;
    }

    private void StopWeapon()
    {
        if (_instantlySpeedUp)
        {
            _currentSpeed = 0f;
        }
        else
        {
            _currentAcceleration = _onSlowDownAcceleration;
        }
        PlayCoolDownSound();
        _isWeaponStarted = false;
    }

    private void PlayWarmUpSound()
    {
        if (_initialized && _sounds.startShootingSounds.Length > 0)
        {
            AudioClip sound = _sounds.startShootingSounds[UnityEngine.Random.Range(0, _sounds.startShootingSounds.Length)];
            // A clip longer than FIRST_SHOT_DELAY plays at once. A shorter one is delayed so that
            // it ends when spin-up finishes: a 0.6 s clip starts after 0.4 s.
            float delay = sound.length - FIRST_SHOT_DELAY;
            _audioSource.clip = sound;
            _audioSource.loop = false;

            if (delay > 0)
            {
                _audioSource.Play();
            }
            else
            {
                _audioSource.time = 0;  // US 465, hot fix for issue with sound is wrong played after first shoot
                // Cancels any pending play so that repeated starts do not queue several plays.
                CancelSpecialWeaponStartingSound();
                _startingSoundDelayedCall = Delayed.Call(-delay /*delay is negative*/, () => _audioSource.Play());
            }
        }
    }

    private void PlayCoolDownSound()
    {
        // The sound set comes from SetItem; the clip arrays must be non-empty, because
        // Random.Range(0, 0) returns 0 and indexing an empty array throws.
        if (!_initialized)
        {
            return;
        }

        _audioSource.Stop();
        _audioSource.clip = _sounds.stopShootingSounds[UnityEngine.Random.Range(0, _sounds.stopShootingSounds.Length)];
        _audioSource.loop = false;
        _audioSource.time = 0; // US 465, hot fix for issue with sound is wrong played after first shoot
        _audioSource.Play();
    }

    private void PlaySoundBetweenSeries()
    {
        _audioSource.Stop();
        _audioSource.clip = _sounds.betweenShotsSounds[UnityEngine.Random.Range(0, _sounds.betweenShotsSounds.Length)];
        // Loops until a shot, a stop or OnDisable stops the source.
        _audioSource.loop = true;
        _audioSource.time = 0;  // US 465, hot fix for issue with sound is wrong played after first shoot
        _audioSource.Play();
    }

    private void CancelSpecialWeaponStartingSound()
    {
        if (_startingSoundDelayedCall != null)
        {
            // Aborts the pending delayed play, if any, so a warm-up clip cannot start after the
            // weapon has stopped or been disabled.
            _startingSoundDelayedCall.Abort();
        }
        _startingSoundDelayedCall = null;
    }
}
