using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

/// <summary>
/// A grenade or rocket thrown by an enemy. While it flies it counts in its wave (the wave is not
/// over before it lands) and is marked on the HUD; the player may shoot it down, which blows it up
/// in the air before it reaches him.
/// </summary>
public class GrenadeExplosion : MonoBehaviour
{
    public GameObject explosionEffect;
    public GameObject model;
    public AudioClip explosionSound;
    public bool rotate = true;
    public float removeDelay = 1f;

    [HideInInspector] public EnemyWave wave;
    [HideInInspector] public float duration;
    [HideInInspector] public Transform target;
    [HideInInspector] public Vector3 targetOffset;
    /// <summary>
    /// The flights that end in the hit on the player; cancelled when the grenade is shot down.
    /// </summary>
    [HideInInspector] public List<Sequence> scheduledExplode = new List<Sequence>();

    private bool _counting;
    private bool _removed;

    public bool exploded { get; private set; }

    public void StartCounting()
    {
        if (_counting)
        {
            return;
        }
        _counting = true;
        if (wave != null)
        {
            wave.AddGrenade();
        }
        AttackNotifications.RegisterEnemyGameObject(gameObject, duration);
    }

    private void Update()
    {
        // A rocket keeps its nose on the target.
        if (target != null && !exploded)
        {
            transform.LookAt(target.position + targetOffset);
        }
    }

    public void Cancel()
    {
        foreach (Sequence sequence in scheduledExplode)
        {
            sequence.Abort();
        }
        scheduledExplode.Clear();
    }

    public void StartExplosion()
    {
        if (exploded)
        {
            return;
        }
        Explode();
        Finish();
    }

    /// <summary>
    /// Ends the flight; with explode set the blast is shown unless it already went off.
    /// </summary>
    public void Remove(bool explode)
    {
        if (explode && !exploded)
        {
            Explode();
        }
        Finish();
    }

    private void Explode()
    {
        exploded = true;
        if (explosionEffect != null)
        {
            GameObject effect = (GameObject) Instantiate(explosionEffect);
            effect.transform.position = transform.position;
            Destroy(effect, 3f);
        }
        if (model != null)
        {
            model.SetActive(false);
        }
        if (explosionSound != null)
        {
            gameObject.SafeComponent<AudioSource>().PlayOneShot(explosionSound);
        }
    }

    private void Finish()
    {
        StopCounting();
        Destroy(gameObject, removeDelay);
    }

    private void StopCounting()
    {
        if (_removed)
        {
            return;
        }
        _removed = true;
        if (_counting)
        {
            if (wave != null)
            {
                wave.RemoveGrenade();
            }
            AttackNotifications.UnregisterEnemyGameObject(gameObject);
        }
    }

    private void OnDestroy()
    {
        // A grenade destroyed on its timer still leaves its wave.
        StopCounting();
    }
}
