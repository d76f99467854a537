/*
 * Loads AudioClips by name from one asset bundle, caches them, and assigns them to AudioSources.
 * LoadAndSetSound starts a coroutine load and then calls SetSound. SetSound assigns a cached clip
 * at once; otherwise it starts a coroutine that polls every frame until the clip is cached and
 * then retries. A non-null onLoaded callback fires once the clip is assigned, and PlayOnLoaded
 * plays the last source that received a clip with a callback. ActiveInstance points to the most
 * recently awakened loader.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class AudioLoader : MonoBehaviour {
    public List<string> allSounds;
    public string bundleName;

    private Dictionary<string, AudioClip> loadedSounds = new Dictionary<string, AudioClip>();
    private List<string> loadingSounds = new List<string>();
    private AudioSource soundToPlay;

    public static AudioLoader ActiveInstance { 
        get;
        private set;
    }
	
	void Awake () 
    {
        ActiveInstance = this;	
	}

    IEnumerator LoadSound(string soundName)
    {
        // This guard keeps repeated requests for the same name from starting a second load.
        if (!loadingSounds.Contains(soundName) && !loadedSounds.ContainsKey(soundName))
        {
            loadingSounds.Add(soundName);
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleName, soundName, typeof(AudioClip));
            AudioClip sound = null;
            while(!request.IsDone())
            {
                yield return null;
            }
            sound = request.GetAsset<AudioClip>();

            if (sound != null)
            {
                loadingSounds.Remove(soundName);
                loadedSounds.Add(soundName, sound);
            }
        }
    }

    public void LoadAndSetSound(AudioSource audioSource, string soundName, System.Action onLoaded = null)
    {        
        StartCoroutine(LoadSound(soundName));
        // The load is asynchronous, so SetSound usually finds nothing cached yet and defers to its
        // waiting coroutine.
        SetSound(audioSource, soundName, onLoaded);
    }

    public void SetSound(AudioSource audioSource, string soundName, System.Action onLoaded = null)
    {
        if (!loadedSounds.ContainsKey(soundName))
        {
            StartCoroutine(WaitForSoundToBeLoaded(audioSource, soundName, onLoaded));

        }

        if (loadedSounds.ContainsKey(soundName)) {
            audioSource.clip = loadedSounds[soundName];
            if(onLoaded != null)
            {
                // Only the latest source is remembered; PlayOnLoaded plays that one.
                soundToPlay = audioSource;
                onLoaded();
            }
        }
    }

    IEnumerator WaitForSoundToBeLoaded(AudioSource audioSource, string soundName, System.Action onLoaded)
    {
        while(!loadedSounds.ContainsKey(soundName))
        {
            yield return null;
        }

        SetSound(audioSource, soundName, onLoaded);        
    }

    void OnDestroy()
    {
        // The static is cleared only if it still points here, so a newer loader's registration is
        // not undone.
        if (ActiveInstance == this)
        {
            ActiveInstance = null;
        }
        loadedSounds.Clear();
        loadingSounds.Clear();
    }

    public void PlayOnLoaded()
    {
        PlaySound(soundToPlay);
    }
    
    private void PlaySound(AudioSource audioSource)
    {
        if(audioSource != null)
        {
            audioSource.Play();
        }
    }

}
