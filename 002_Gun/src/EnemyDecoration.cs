/*
 * Plays the attached audio source on request, when one is assigned.
 */
using UnityEngine;

public class EnemyDecoration : MonoBehaviour
{
	public AudioSource audioSource;

	public void PlaySound()
	{
		if(audioSource != null)
		{
			audioSource.Play();
		}
	}
}
