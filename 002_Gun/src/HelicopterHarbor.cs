/*
 * Flies a helicopter along one of two waypoint paths, chosen by event, while it turns to face that
 * path's target. Start hides all child meshes and disables the component, so nothing moves until
 * the turn-on event shows the meshes, starts the audio and enables LateUpdate. Run0 and Run1
 * select a path and target and restart from the first waypoint. The engine sound fades in or out
 * with the distance to the main camera.
 */
using UnityEngine;
using UnityHelpers;

public class HelicopterHarbor : MonoBehaviour 
{
	bool run0;
	bool run1;
	public Transform target0;
	public Transform target1;
	/// <summary>
	/// The position is copied when a run starts, so later movement of the target transform is not
	/// followed. Before any run it is the zero vector.
	/// </summary>
	Vector3 target;
	
	public Transform path0;
	public Transform path1;
	public Transform rotor1;
	public Transform rotor2;
	public Transform L;
	AudioSource audioSource;
	int pointNr;
	float audioVolumeFadeDistance = 40;

    MeshRenderer[] go;
	
	public string eventRun0 = "Run0";
	public string eventRun1 = "Run1";
	public string eventTunOnHeli = "TurnOn";
	public string eventDestroyMe = "DestroyMe";
	void Awake ()
	{
		RegisterEvents();	
	}
	
	// Use this for initialization
	void Start ()
	{
		if (target0 == null || target1 == null || path0 == null || path0 == null)
		{
			// Without the required transforms the component stays disabled, and the meshes stay
			// visible.
			this.enabled = false;
			return;
		}
		audioSource =GetComponent<AudioSource>();
		go =GetComponentsInChildren<MeshRenderer>();
		pointNr = 0;
		for (int i=0; i<go.Length; i++)
		{
			go[i].enabled = false;
		}
		// The component is disabled so LateUpdate does not run until TurnOn enables it.
		enabled=false;
	}//-------------------------------------------------------------------------------

	// Update is called once per frame
	void LateUpdate ()
	{
		if (UnityHelpers.MonoSingleton<PlayerManager>.instance.paused)
			return;
		
		rotor1.Rotate(0f, -90f * Time.deltaTime * 10, 0f);
		rotor2.Rotate(90f * Time.deltaTime * 15f,0f, 0f);

		// With no run active, the target is the helicopter's own position, so it stays where it
		// is.
		Vector3 targetPosition = transform.position;
		if (run0 && (pointNr < path0.childCount))
		{
			targetPosition = path0.GetChild(pointNr).position;
			// The helicopter advances to the next waypoint once it is within 1 unit of the current
			// one.
			if (Vector3.Distance(targetPosition, transform.position) < 1f)
				NextPoint(path0);
		}
		else if (run1 && pointNr < path1.childCount)
		{
			targetPosition =path1.GetChild(pointNr).position;
			if (Vector3.Distance(targetPosition, transform.position) < 1f)
					NextPoint(path1);
		}
		// It follows the path at a fixed 8 units per second.
		transform.position=Vector3.MoveTowards(transform.position,targetPosition,8 * Time.deltaTime);

		Vector3 relativePos;
		// It turns toward the run's target rather than the next waypoint, easing in at a rate of
		// deltaTime times 0.45 each frame.
		Quaternion look=Quaternion.LookRotation(target-transform.position, transform.up);
		relativePos=look.eulerAngles;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(relativePos), Time.deltaTime * 0.45f);
		
		if(transform.position.y > L.transform.position.y)
			transform.Rotate(Vector3.forward * -Time.deltaTime);
		else
			transform.Rotate(Vector3.forward *  Time.deltaTime);
		
		//experimental audio volume fade out
		float volume = audioSource.volume;
		if(Vector3.Distance(transform.position, Camera.main.transform.position) > audioVolumeFadeDistance)
		{
			// Volume changes by 1 per second, so a full fade between silent and full volume takes
			// about a second after crossing the 40-unit distance.
			volume -= Time.deltaTime;
		}
		else
		{
			volume += Time.deltaTime;
		}
		audioSource.volume = Mathf.Clamp (volume, 0f, 1f);
	}//-------------------------------------------------------------------------------
	
	void Run0()
	{
		run0 = true;
		run1 = false;
		target = target0.position;
		pointNr = 0;
	} //-------------------------------------------------------------------------------
	
	void Run1()
	{
		run1 = true;
		run0 = false;
		target = target1.position;
		pointNr = 0;
	} //-------------------------------------------------------------------------------


	void NextPoint(Transform path)
	{
		// Unlike a wrapping index, this one stops at the last waypoint; with 4 points, index 3
		// stays 3, so the helicopter holds at the end of the path.
		pointNr = (pointNr + 1 >= path.childCount) ? path.childCount -1 : pointNr + 1;		
	}//-------------------------------------------------------------------------------
	
	void TurnOn()
	{
		enabled=true;
		audioSource.Play();
		for(int i=0; i<go.Length; i++)
		{
			go[i].enabled = true;
		}
	}//-------------------------------------------------------------------------------


	
	void RegisterEvents()
	{
		Evt.Register(eventDestroyMe, DestroyMe);
		Evt.Register(eventRun0 ,Run0);
        Evt.Register(eventRun1,Run1);
        Evt.Register(eventTunOnHeli,TurnOn);
	}//---------------------------------------------------------------------
	
	void UnregisterEvents()
	{
		Evt.Unregister(eventDestroyMe, DestroyMe);
		Evt.Unregister(eventRun0 ,Run0);
        Evt.Unregister(eventRun1,Run1); 
        Evt.Unregister(eventTunOnHeli,TurnOn);
	}//---------------------------------------------------------------------
	
	void DestroyMe()
	{
		Destroy(gameObject);
	}//---------------------------------------------------------------------
	
	void OnDestroy()
	{
		UnregisterEvents();
	}
}
