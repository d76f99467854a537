using UnityEngine;
using UnityHelpers;

/// <summary>
/// Sits on the player: shows the blast overlay and plays the blast when an enemy grenade lands.
/// </summary>
public class Fx_GrenadeHit : MonoBehaviour
{
    public GameObject hitOverlay;
    public AudioClip hitSound;
    public float overlayDuration = 1f;

    private float _timeLeft;

    public void GrenadeHit()
    {
        if (hitOverlay != null)
        {
            hitOverlay.SetActive(true);
            _timeLeft = overlayDuration;
        }
        if (hitSound != null)
        {
            gameObject.SafeComponent<AudioSource>().PlayOneShot(hitSound);
        }
    }

    private void Update()
    {
        if (_timeLeft <= 0f)
        {
            return;
        }
        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f && hitOverlay != null)
        {
            hitOverlay.SetActive(false);
        }
    }
}
