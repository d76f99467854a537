/*
 * Plays an AudioSource after a delay once Start runs, optionally fading the volume up from zero.
 * PlayOnAnimEvent plays it immediately instead.
 */
using UnityEngine;
using System.Collections;

public class AudioDelay : MonoBehaviour
{
	[SerializeField]
	private AudioSource audioSource;
	[SerializeField]
	private bool fadeIn;
	[SerializeField]
	private float delay = .1f;
	[SerializeField]
	private bool playOnStart = true;

	private void Awake()
	{
		if (audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}
		if (fadeIn)
		{
			audioSource.volume = 0f;
		}
		if (audioSource != null)
		{
			// Auto-play is turned off so the source waits for the delay.
			audioSource.playOnAwake = false;
		}
	}

	IEnumerator Start ()
	{
		if (playOnStart)
		{
			yield return new WaitForSeconds(delay);

			if (audioSource != null)
			{
				audioSource.Play();
			}
			
			if (fadeIn)
			{
				while (audioSource.volume < 1f)
				{
					// Raising the volume by 0.01 each frame reaches full volume in about 100
					// frames.
					audioSource.volume += 0.01f;
					yield return null;
				}
			}
		}
	}
	
	public void PlayOnAnimEvent()
	{
		if (audioSource != null)
		{
			audioSource.Play();
		}
	}
}
