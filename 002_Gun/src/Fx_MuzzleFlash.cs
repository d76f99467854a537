using UnityEngine;

/// <summary>
/// Flashes the muzzle effect's renderers for a moment on each shot, turned a random way round.
/// The owner picks which muzzle effect is used and calls SetReferences after changing it.
/// </summary>
public class Fx_MuzzleFlash : MonoBehaviour
{
    public GameObject muzzleFx;
    public float flashDuration = 0.05f;

    private Renderer[] _renderers = new Renderer[0];
    private float _timeLeft;

    private void Start()
    {
        SetReferences();
    }

    public void SetReferences()
    {
        ShowFlash(false);
        _renderers = muzzleFx != null ? muzzleFx.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
        ShowFlash(false);
    }

    public void StartSingleShoot()
    {
        if (muzzleFx == null)
        {
            return;
        }
        muzzleFx.transform.localRotation = muzzleFx.transform.localRotation * Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        ShowFlash(true);
        _timeLeft = flashDuration;
    }

    private void Update()
    {
        if (_timeLeft <= 0f)
        {
            return;
        }
        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            ShowFlash(false);
        }
    }

    private void ShowFlash(bool show)
    {
        foreach (Renderer flashRenderer in _renderers)
        {
            if (flashRenderer != null)
            {
                flashRenderer.enabled = show;
            }
        }
    }
}
