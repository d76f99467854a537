/*
 * Turns a GameObject into an explosive that detonates once, through StartExplosion or the event
 * named by eventName. Awake and Start hide and stop every child effect, and Start polls for the
 * shared "Dynamic" node that holds enemies. On detonation it damages live enemies within
 * explosionRadius with linear falloff, triggers grenades in range, and tweens the top "Exploding
 * Object" ancestor upward before destroying this object's grandparent.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class ObjectExplosion : MonoBehaviour {
	/// <summary>
	/// Shared by every explosive and looked up by name only while it is still null.
	/// </summary>
	public static Transform enemiesNode;
	
	private bool alreadyExploded;
	
	public float explosionRadius = 4.5f;
	public float explosionDamage = 10000;
	public float coinMultiplier = 2;
	public int notificationMinimumKillCount = 2;

	private List<GameObject> emittersCopy = new List<GameObject>();
	
	[Header ("Controlled explosion")]
	public string eventName = "explosion";

	void Awake () {
		Transform child;
		Transform tr = gameObject.transform;
		
		for (int i = 0; i < tr.childCount; ++i) {
			child = tr.GetChild (i);
			child.gameObject.SetActive (false);
			ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem> ();
			ParticleEmitter pe = child.gameObject.GetComponent<ParticleEmitter> ();
			if (ps) ps.Stop();
			
			if (pe) {
				pe.emit = false;
				emittersCopy.Add(Instantiate(pe.gameObject));
			}
		}

		// Each legacy emitter is cloned while still inactive, and the clones are parented only
		// after the scan, so the loop above never visits them; StartExplosion later activates them
		// like any other child.
		foreach (var particleEmitter in emittersCopy)
		{
			particleEmitter.transform.parent = tr;
			particleEmitter.transform.localPosition = Vector3.zero;
		}
		
		alreadyExploded = false;
		RegisterEvents ();
	}
	
	IEnumerator Start () {
		Transform tr = gameObject.transform;
		Transform child;
		for (int i = 0; i < tr.childCount; ++i) {
			child = tr.GetChild (i);
			child.gameObject.SetActive (false);
			ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem> ();
			ParticleEmitter pe = child.gameObject.GetComponent<ParticleEmitter> ();
			if (ps) ps.Stop();
			if (pe) pe.emit = false;
		}
		// Retries every 0.5 s until a GameObject named Dynamic exists.
		while(enemiesNode == null){
			
			GameObject dynamicNode = GameObject.Find("Dynamic");
			if(dynamicNode != null) enemiesNode = dynamicNode.transform;
			if(enemiesNode != null) break;
			yield return new WaitForSeconds(0.5f);
		}
		alreadyExploded = false;
	}

	public void StartExplosion () {
		if(alreadyExploded)
			return;
		// Requires an AudioSource on this same object.
		gameObject.GetComponent<AudioSource>().Play();
		
		alreadyExploded = true;
		Evt.Dispatch ("BarrelExploded");
		
		Transform child = null;
		Transform tr = gameObject.transform;
		for (int i = 0; i < tr.childCount; ++i) {
			child = tr.GetChild (i);
			child.gameObject.SetActive (true);
			ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem> ();
			ParticleEmitter pe = child.gameObject.GetComponent<ParticleEmitter> ();
			if (ps) ps.Play();
			if (pe) pe.emit = true;
		}
		
		child = tr;
		Transform parent;
		// Climbs from this transform while the next parent is tagged "Exploding Object"; parent
		// ends on the highest tagged ancestor, or on this transform if the direct parent is
		// untagged.
		do{
			parent = child;
			child = parent.parent;
		}while(child.gameObject.tag == "Exploding Object");

		int killed = 0;
		foreach (Transform enemyTransform in enemiesNode)
		{
			if(!enemyTransform.gameObject.activeSelf) {
				continue;
			}
			
			Vector3 distance = enemyTransform.position - tr.position;
			// Comparing squared distances avoids a square root in the range test.
			if (distance.sqrMagnitude < explosionRadius * explosionRadius) {
				Enemy enemy = enemyTransform.gameObject.GetComponent<Enemy> ();
				if (enemy != null && enemy.alive && !enemy.immuneToBarrelDamage) {
					// Damage falls off linearly: at distance 1.5 with the defaults, 10000 × (4.5 −
					// 1.5) / 4.5 ≈ 6667.
					EnemyHitHelpers.HitEnemyLogic(enemy, explosionDamage * (explosionRadius - distance.magnitude) / explosionRadius, enemyTransform.position + new Vector3(0, 1.5f, 0), true, coinMultiplier);
					if(!enemy.alive) if(enemy.type == Enemy.Type.EnemyFbiAgent) killed++;
					continue;
				}
				GrenadeExplosion grenade = enemyTransform.gameObject.GetComponent<GrenadeExplosion>();
				if (grenade) {
					EnemyHitHelpers.GrenadeHit(grenade.gameObject);
					continue;
				}
			}
		}

		// Random.Range with int arguments excludes the upper bound, so the lift is 20 to 49 units
		// and the sideways offsets are −15 to 14.
		Vector3 rot = parent.position;
		rot.y += UnityEngine.Random.Range (20, 50);
		rot.x += UnityEngine.Random.Range (-15, 15);
		rot.z += UnityEngine.Random.Range (-15, 15);
		
		LTDescr ltd = LeanTween.move (parent.gameObject, rot, 5f);
		ltd.setEase (LeanTweenType.easeOutSine);
		// After the 5 s flight, this object's grandparent is destroyed, which need not be the
		// tweened transform.
		ltd.onComplete = () => {
			Destroy (transform.parent.transform.parent.gameObject);
		};
		
		ltd = LeanTween.rotateLocal (parent.gameObject, UnityEngine.Random.onUnitSphere * 50f, 0.2f);
		ltd.setEase (LeanTweenType.easeInSine);
	}

	
	private void RegisterEvents (){
		Evt.Register ( eventName, StartExplosion);
	}
	
	private void UnregisterEvents (){
		Evt.Unregister ( eventName, StartExplosion);
	}
	
	private void OnDestroy(){
		UnregisterEvents ();
	}
}
