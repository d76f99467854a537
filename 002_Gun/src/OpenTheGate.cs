/*
 * Lifts the object upward once a named event fires, enabling its collider and playing its sound
 * while it rises, until it is distance units above its start height.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class OpenTheGate : MonoBehaviour 
{
    public string eventName = "open";
	public float distance = 2;
	public float speed = 1;
	private AudioSource audioSource;
	private float startPos;
	private bool open = false;
	private Collider c;

	void Awake()
	{
		RegisterEvents();
	}

    private void RegisterEvents()
    {
        EvtBase<EvtDelegate>.Register(eventName, OpenGate);
    }

	private void UnregisterEvents()
	{
        EvtBase<EvtDelegate>.Unregister(eventName, OpenGate);
	}

	void Start()
	{
		c = GetComponent<Collider>();
		// The collider stays off until OpenGate turns it on.
		c.enabled = false;
		audioSource = GetComponent<AudioSource>();
		startPos = transform.position.y;
	}

	void OpenGate()
	{
		c.enabled = true;
		open = true;
	}

	void OnDestroy()
	{
        UnregisterEvents();
	}

	void Update (){
		if(open){
			// Rises at speed units per second; with speed 1 and distance 2 the gate takes about
			// two seconds.
			transform.position += Vector3.up * Time.deltaTime * speed;
			if(!audioSource.isPlaying)
				audioSource.Play();
			// Checked after moving, so the gate can stop up to one frame's step above the target
			// height.
			if(transform.position.y >= startPos + distance){
				open = false;
			}
		}
	}
}
