/*
 * Keeps a sound object alive across scene loads and destroys it once its clip stops.
 */
using UnityEngine;

public class PlayGameSound : MonoBehaviour {
	
	private bool soundPlayed;

	void Awake () {
		DontDestroyOnLoad(gameObject);
	}

	public void PlaySound (string s){
		GetComponent<AudioSource>().Play ();
		soundPlayed = true;
		// This timed destroy is a backstop; Update and scene loads destroy the object as soon as
		// playback ends.
		Destroy(gameObject, GetComponent<AudioSource> ().clip.length + 0.1f);
	}

	void OnLevelWasLoaded (int level){
		if(soundPlayed){
			if(!GetComponent<AudioSource>().isPlaying){
				Destroy(gameObject);
			}
		}
	}

	void Update () {
		if (soundPlayed) {
			if(!GetComponent<AudioSource>().isPlaying){
				Destroy(gameObject);
			}
		}
	}	

	void OnDestroy () {

	}



}
