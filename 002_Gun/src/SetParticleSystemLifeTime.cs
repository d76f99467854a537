/*
 * Overrides the particle system's start lifetime once, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class SetParticleSystemLifetime : MonoBehaviour
{
	public float lifeTime;

	void Awake ()
	{
		GetComponent<ParticleSystem>().startLifetime = lifeTime;
	}
}
