using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Util;

public class PerlinShake : MonoBehaviour {

	public bool test;
	public float duration = 0.5f;
	public float speed = 1f;
	public float magnitude = 0.1f;

	private bool shaking;
	private Vector3 shakeStart;


	public void PlayShake() {
		// Stops any running shake so two never fight over the camera; a shake stopped early
		// restores its start position first.
		StopAllCoroutines();
		if (shaking) {
			Camera.main.transform.position = shakeStart;
		}
		StartCoroutine("Shake");
	}

	IEnumerator Shake() {
		
		float elapsed = 0.0f;

		Vector3 startPosition = Camera.main.transform.position;
		shakeStart = startPosition;
		shaking = true;

		// A random noise offset makes each shake follow a different path.
		float randomStart = Random.Range(-1000.0f, 1000.0f);
		
		while (elapsed < duration) {

			elapsed += Time.deltaTime;       
            
			float percentComplete = elapsed / duration;         
			// Full strength for the first half, then fades linearly to zero at the end.
			float damper = 1.0f - Mathf.Clamp(2.0f * percentComplete - 1.0f, 0.0f, 1.0f);
            
			// map noise to [-1, 1]
			float alpha = randomStart + speed * percentComplete;
			float x = Noise.GetNoise(alpha, 0.0, 0.0) * 2.0f - 1.0f;
			float y = Noise.GetNoise(0.0, alpha, 0.0) * 2.0f - 1.0f;
			
			x *= magnitude * damper;
			y *= magnitude * damper;

			// X and Y are the start position plus the offset, so the camera jitters around its
			// own position during the shake.
			Camera.main.transform.position = new Vector3(startPosition.x + x, startPosition.y + y, startPosition.z);

			yield return null;
		}
		Camera.main.transform.position = startPosition;
		shaking = false;
	}

	void Update() {
		// Inspector toggle that fires one shake and clears itself.
		if (test) {
			test = false;
			PlayShake();
		}
	}

}
