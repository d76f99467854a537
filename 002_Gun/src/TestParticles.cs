/*
 * Test helper: pressing K plays the animator's WeaponUpgradeAnim state, and Evt_PlayParticles
 * stops then replays the particle system so it restarts.
 */
using UnityEngine;

public class TestParticles : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem _ParticleSystem;

	[SerializeField]
	private Animator _Animator;

	public void Evt_PlayParticles()
	{
		_ParticleSystem.Stop();
		_ParticleSystem.Play();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.K))
		{
			_Animator.Play("WeaponUpgradeAnim");
		}
	}
}
