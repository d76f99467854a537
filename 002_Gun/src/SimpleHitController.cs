using UnityEngine;

/// <summary>
/// Sits on an enemy: leaves a hit effect (blood) where a shot landed, a bigger one for headshots.
/// </summary>
public class SimpleHitController : MonoBehaviour
{
    public GameObject hitEffect;
    public GameObject criticalHitEffect;
    public float effectLifetime = 2f;

    public void GetHit(Vector3 hitPosition)
    {
        ShowEffect(hitEffect, hitPosition);
    }

    public void GetCriticalHit(Vector3 hitPosition)
    {
        ShowEffect(criticalHitEffect != null ? criticalHitEffect : hitEffect, hitPosition);
    }

    private void ShowEffect(GameObject effect, Vector3 hitPosition)
    {
        if (effect == null)
        {
            return;
        }
        GameObject instance = (GameObject) Instantiate(effect);
        instance.transform.position = hitPosition;
        instance.transform.parent = transform;
        Destroy(instance, effectLifetime);
    }
}
