/*
 * Animates a helicopter that, once its engine event arrives, flies toward the player while turning
 * toward the current point of a looping path. Separate events advance the path point, stop the
 * helicopter or destroy it. Handlers are registered in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityHelpers;

public class Helicopter : MonoBehaviour 
{
	
	Transform majorTransf;
	bool run;
	public Transform path;
	public Transform rotor1;
	public Transform rotor2;
	public Transform L;
	AudioSource audioSource;
	int pointNr;
	
	/// <summary>
	/// The event names are read at Awake for registration and again in OnDestroy for removal, so
	/// they should not change in between.
	/// </summary>
	public string eventNameOn = "EngineOn";
	public string eventNameOff = "EngineOff";
	public string eventNextPoint = "NextPoint";
	public string eventDestroyMe = "DestroyMe";
	void Awake ()
	{
		RegisterEvents();	
	}

	// Use this for initialization
	void Start ()
	{
		GameObject player=GameObject.FindGameObjectWithTag("Player");
		majorTransf=player.transform;
		audioSource = GetComponent<AudioSource>();
		audioSource.Play();
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		// The main rotor spins at 900 degrees per second whether the helicopter is flying or not.
		rotor1.Rotate(0f, -90f * Time.deltaTime * 10, 0f);
		if(run)
		{
			// The helicopter moves toward the player at 15 units per second, but its heading
			// follows the current path point.
			transform.position=Vector3.MoveTowards(transform.position,majorTransf.position,15f * Time.deltaTime);
			Vector3 relativePos = Quaternion.LookRotation(path.GetChild(pointNr).position-transform.position, transform.up).eulerAngles;
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(relativePos), Time.deltaTime * 0.45f);
			// It banks slowly around its forward axis, one way when above the reference transform
			// L and the other way when below it.
			if(transform.position.y > L.transform.position.y)
				transform.Rotate(Vector3.forward * -Time.deltaTime);
			else
				transform.Rotate(Vector3.forward *  Time.deltaTime);

		}
		else
		{
			// While stopped, only the second rotor turns, at 1350 degrees per second.
			rotor2.Rotate(90f * Time.deltaTime * 15f,0f, 0f);
		}
	}
	
	void Run()
	{
		run = true;
	} //-----------------------------------------------------------

	void Stop()
	{
		run = false;
	} //-----------------------------------------------------------

	void NextPoint()
	{
		// The index wraps around the path's children; with 3 points, index 2 goes back to 0.
		pointNr = (pointNr + 1 >= path.childCount) ? 0 : pointNr + 1;
	}
	
	void RegisterEvents()
	{
		Evt.Register(eventDestroyMe, DestroyMe);
		Evt.Register(eventNameOn ,Run);
        Evt.Register(eventNameOff,Stop);
		Evt.Register(eventNextPoint,NextPoint);
	}//---------------------------------------------------------------------
	
	void UnregisterEvents()
	{
		Evt.Unregister(eventDestroyMe, DestroyMe);
		Evt.Unregister(eventNameOn ,Run);
        Evt.Unregister(eventNameOff,Stop); 
        Evt.Unregister(eventNextPoint,NextPoint);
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
