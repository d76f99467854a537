/*
 * Spawns a particle burst prefab, sets its particle cap to the given amount, and destroys it one
 * second after the system's duration ends.
 */
using System.Collections;
using UnityEngine;

public class CurrencyParticles : MonoBehaviour
{
    [SerializeField]
    ParticleSystem currencyParticleSystem;

    // spawn a prefab with the given number of particles in the certain place
    public static void SpawnCurrencyParticles(GameObject toSpawn, int amount, Transform spawn)
    {
        GameObject go = Object.Instantiate(toSpawn, spawn.position, Quaternion.identity) as GameObject;
        // The prefab must carry this component. SetParticles runs right after instantiation,
        // before Start.
        go.GetComponent<CurrencyParticles>().SetParticles(amount);
    }

    public void SetParticles(int count)
    {
        currencyParticleSystem.maxParticles = count;
        currencyParticleSystem.Play();
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(currencyParticleSystem.duration + 1);

        Destroy(gameObject);
    }
}
