/*
 * Spins three ray transforms about the forward axis every frame by fixed angles, with the medium
 * ray turning the opposite way.
 */
using UnityEngine;

public class GlowAnimations : MonoBehaviour {

	[SerializeField] private Transform raysBig;
	[SerializeField] private Transform raysMedium;
	[SerializeField] private Transform raysSmall;

	Vector3 dir = Vector3.forward;

	void Update () 
	{ 
		raysBig.Rotate(dir, 0.3f);
		raysMedium.Rotate(-dir, 0.6f);
		raysSmall.Rotate(dir, 0.5f);
	}
}
