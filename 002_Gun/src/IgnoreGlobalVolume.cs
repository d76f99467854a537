/*
 * On start, sets the attached audio source to ignore listener volume, then removes this component.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class IgnoreGlobalVolume : MonoBehaviour
{
	void Start()
	{
		GetComponent<AudioSource>().ignoreListenerVolume = true;
		Destroy(this);
	}
}
