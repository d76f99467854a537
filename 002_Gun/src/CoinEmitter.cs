/*
 * Bursts the child coin rigidbodies: Start places them near the emitter, makes them non-kinematic
 * and gives each a random velocity and spin, waits destroyDelay seconds, then ScaleDown shrinks
 * every renderer and destroys the emitter. Each x and z value gets a random sign; y keeps its
 * configured range.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CoinEmitter : MonoBehaviour
{
    public Rigidbody[] coins;

    public MeshRenderer[] renderers;

    public Vector3 velocityMin;

    public Vector3 velocityMax;

    public Vector3 angularVelocityMin;

    public Vector3 angularVelocityMax;

    public float destroyDelay;

    public float fadeoutSpeed;

    private Vector3[] velocities;

    public float RandomSign
    {
        get
        {
            // Returns 1 or -1 with even odds.
            return (!(Random.value > 0.5f)) ? 1 : (-1);
        }
    }

    private IEnumerator Start()
    {
        coins = GetComponentsInChildren<Rigidbody>();
        renderers = GetComponentsInChildren<MeshRenderer>();
        velocities = new Vector3[coins.Length];
        foreach (Rigidbody coin in coins)
        {
            // Every axis takes the same random size with its own sign, so each coin starts up to
            // 0.2 units from the emitter along a diagonal.
            coin.transform.position = transform.position + new Vector3(RandomSign, RandomSign, RandomSign) * Random.value * 0.2f;
        }
        foreach (Rigidbody rigidbody in coins)
        {
            rigidbody.isKinematic = false;
            rigidbody.velocity = new Vector3(RandomSign * Random.Range(velocityMin.x, velocityMax.x), Random.Range(velocityMin.y, velocityMax.y), RandomSign * Random.Range(velocityMin.z, velocityMax.z));
            rigidbody.angularVelocity = new Vector3(RandomSign * Random.Range(angularVelocityMin.x, angularVelocityMax.x), Random.Range(angularVelocityMin.y, angularVelocityMax.y), RandomSign * Random.Range(angularVelocityMin.z, angularVelocityMax.z));
        }
        yield return new WaitForSeconds(destroyDelay);
        StartCoroutine(ScaleDown());
    }

    private IEnumerator ScaleDown()
    {
        // The loop ends when the first renderer's x scale reaches 0.05; all renderers shrink at
        // the same rate.
        while (renderers.First().transform.localScale.x > 0.05f)
        {
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.transform.localScale = Vector3.MoveTowards(renderer.transform.localScale, Vector3.zero, Time.deltaTime * fadeoutSpeed);
            }
            yield return null;
        }
        Object.Destroy(gameObject);
    }
}
