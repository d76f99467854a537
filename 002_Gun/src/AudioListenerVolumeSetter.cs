using UnityEngine;

/// <summary>
/// Sets the global listener volume, which affects all audio, once on Awake.
/// </summary>
public class AudioListenerVolumeSetter : MonoBehaviour
{
	public float     volume ;
	
	// Use this for initialization
	private void Awake()
	{
		AudioListener.volume = volume ;
	}
}
