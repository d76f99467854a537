/*
 * ToggleFlashing starts blinking with the flare shown, or stops it; while flashing, Update flips
 * the flare once per blinkInterval of scaled time, and StopFlashing hides it.
 */
using UnityEngine;

/// <summary>
/// The glint of an enemy sniper's scope: while flashing, the flare blinks on and off.
/// </summary>
public class SniperScopeFlashingController : MonoBehaviour
{
    public GameObject flare;
    public float blinkInterval = 0.5f;

    private bool _flashing;
    private float _timer;

    public void ToggleFlashing()
    {
        if (_flashing)
        {
            StopFlashing();
        }
        else
        {
            _flashing = true;
            _timer = 0f;
            SetFlare(true);
        }
    }

    public void StopFlashing()
    {
        _flashing = false;
        SetFlare(false);
    }

    private void Update()
    {
        if (!_flashing || flare == null)
        {
            return;
        }
        _timer += Time.deltaTime;
        if (_timer >= blinkInterval)
        {
            // Subtracting rather than zeroing carries leftover time over: a 0.6 s tick with a 0.5
            // s interval leaves 0.1 s, keeping a steady beat.
            _timer -= blinkInterval;
            SetFlare(!flare.activeSelf);
        }
    }

    private void SetFlare(bool visible)
    {
        if (flare != null)
        {
            flare.SetActive(visible);
        }
    }
}
