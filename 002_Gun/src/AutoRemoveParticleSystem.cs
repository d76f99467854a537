/*
 * Destroys its GameObject once the attached ParticleSystem is no longer alive, checking every
 * frame.
 */
using UnityEngine;

public class AutoRemoveParticleSystem : MonoBehaviour
{
    ParticleSystem _particleSystem;

    public void Start()
    {
        _particleSystem = this.GetComponent<ParticleSystem>();
    }
	
    public void Update()
    {
        if(!_particleSystem.IsAlive())
        {            
            Destroy(this.gameObject);
        }
    }
}
