/*
 * Plays this object's AudioSource each time the event named by eventName is dispatched while the
 * object is active; it registers in Start and unregisters on destroy.
 */
using UnityEngine;

public class PlaySoundOnEvent : MonoBehaviour
{
    public string eventName;

    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        EvtBase<EvtDelegate>.Register(eventName, SetTrigger);
    }
    
	void OnDestroy() {
		EvtBase<EvtDelegate>.Unregister(eventName, SetTrigger);
	}
    
    void SetTrigger()
    {
        if (gameObject.activeInHierarchy)
        {
            audioSource.Play();
        }
    }
}
