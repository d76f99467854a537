/*
 * Drives a thrown grenade that explodes after a delay, damages every live enemy within range and
 * then destroys itself. Throw starts the physics and the timer, Update counts the timer down while
 * the game is not paused, and Explode applies the damage.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;
using Object = UnityEngine.Object;

public class HandGrenade : MonoBehaviour
{
	public Vector3 angularVelocity;
	public float throwVelocity;
	public float yVelocityBoost;
	public float explosionDelay;
	public float explosionRadius;
	public float damageMultiplier;
	public LayerMask enemyLayers;
	public MeshRenderer mesh;
	public UnityEngine.ParticleEmitter glow;
	public UnityEngine.ParticleEmitter sparks;
	public ParticleSystem smoke;
	public AudioSource audioSource;
	Rigidbody body;
	
	bool thrown;
	float explosionCountdown;
		
	void Awake ()
	{
		body = GetComponent<Rigidbody>();
		thrown = false;
		explosionCountdown = 0f;
	}

	public void Update ()
	{
		if(thrown && !UnityHelpers.MonoSingleton<PlayerManager>.instance.paused)
		{
			explosionCountdown -= Time.deltaTime;
			if (explosionCountdown < 0f)
				Explode();
		}
	}

	public void Throw(Vector3 direction)
	{
		// The vertical boost is added after scaling; for example, direction (0,0,1), throwVelocity
		// 10 and boost 3 give (0,3,10).
		Vector3 velocity = direction * throwVelocity;
		velocity.y += yVelocityBoost;
		
		body.isKinematic = false;
		body.velocity = velocity;
		body.angularVelocity = angularVelocity;
		
		thrown = true;
		explosionCountdown = explosionDelay;
	}
	
	public void Explode()
	{
		var enemies = new List<Enemy>();
		var killed = new List<Enemy>();
		float damage = ChallengeBalance.instance.currentMission.RecommendedWeaponPower * damageMultiplier;

		// Disabling the component stops Update, so Explode cannot run again before the object is
		// actually destroyed.
		enabled = false;
		
		//detach explosion particles and sound
		Transform parent = null;

		// Effects are detached from the grenade so they keep playing after Destroy removes the
		// grenade object.
		smoke.transform.parent = parent;
		sparks.transform.parent = parent;
		glow.transform.parent = parent;
		audioSource.transform.parent = parent;
		
		glow.gameObject.SetActive(true);
		sparks.gameObject.SetActive(true);
		smoke.gameObject.SetActive(true);
		
		glow.emit = true;
		sparks.emit = true;
		smoke.Play();
		audioSource.Play();
		
		Handheld.Vibrate();

		Transform dynamic = null;
		dynamic = GameObject.Find("Dynamic").transform;
		foreach(Transform child in dynamic)
		{
			Enemy enemy = child.GetComponent<Enemy>();
			if(!child.gameObject.activeSelf || !enemy)
				continue;
			
			// Squared distances are compared, which avoids a square root; with a radius of 5, any
			// enemy closer than 25 squared units is hit.
			if((child.position - transform.position).sqrMagnitude < explosionRadius*explosionRadius)
			{
				if(enemy != null && enemy.alive)
				{
					enemies.Add(enemy);
					// Kills are predicted from current HP before any damage is applied, so
					// listeners of the explode event see the list before HitEnemyLogic runs.
					if(enemy.currentHp - damage <= 0)
						killed.Add(enemy);
				}
			}
		}	
		
		Evt<List<Enemy>, float, Transform>.Dispatch("HandGrenade.Explode", killed, damage, transform);
		
        foreach(Enemy enemy in enemies)
        {
            EnemyHitHelpers.HitEnemyLogic(enemy, damage, enemy.transform.position + Vector3.up);
        }

        Evt<Vector3>.Dispatch("HandGrenadeExploded", transform.position);
        Object.Destroy(gameObject);
	}

}
