using UnityEngine;

/// <summary>
/// Anything enemies can shoot at: keeps its health as a fraction of the full one (1 = unhurt).
/// The player's PlayerHealth keeps its own health and replaces TakeDamage.
/// </summary>
public class MortalGameObject : MonoBehaviour
{
    [SerializeField] private float health = 1f;

    public float Health
    {
        get { return health; }
        set { health = value; }
    }

    /// <summary>
    /// Returns true when this hit took the last of the health.
    /// </summary>
    public virtual bool TakeDamage(float damageValue, Vector3 hitPosition)
    {
        if (health <= 0f)
        {
            return false;
        }
        health = Mathf.Max(0f, health - damageValue);
        return health <= 0f;
    }
}
