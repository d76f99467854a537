/*
 * Orbit camera singleton around a target, placed by yaw x and pitch y at distance. Setting Target
 * restarts a one-second coroutine; while it runs, LateUpdate eases the camera toward the orbit
 * pose. Afterwards, holding the left mouse button snaps it to that pose each frame, with the
 * scroll wheel changing distance. SetRotation adds yaw only outside that second.
 */
using UnityEngine;
using System.Collections;

public class CameraRotator : MonoBehaviour  {
    public static CameraRotator instance;
    
	private Transform target;
	private float distance = 0.75f;
 
	public float xMargin = 1f; 
	public float yMargin = 1f; 

    public float xSmooth = 8f; 
	public float ySmooth = 8f; 

	public Vector2 maxXAndY; 	
	public Vector2 minXAndY;

	private float x = 0.0f;
	private float y = 0.0f;
    
    private IEnumerator camMoveCoroutine;

	private Transform pointCenterWeapons;

	private bool _camIsMoving;

	public Transform Target {
		set { 
			target = value;
			// Restarting replaces any earlier timer, so the eased reset lasts one second from the
			// latest target change.
			StopCoroutine(camMoveCoroutine);
			
			camMoveCoroutine = camM();
			StartCoroutine(camMoveCoroutine);
		}
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Debug.Log("secound instance error");
			enabled = false;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

    void Start () 
	{	
        camMoveCoroutine = camM();
		// Seeds yaw and pitch from the current rotation so the first orbit pose matches it.
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
	}

    IEnumerator camM()
    {
        _camIsMoving = true;
        yield return new WaitForSeconds(1);
        _camIsMoving = false;
    }
    
	void LateUpdate () {
		if(target) 
		{
            if (!_camIsMoving)
            {
                if (Input.GetMouseButton(0))
                {
                    updateRotation();
                }
            }
            else
            {
                ResetPosition();
            }
		}
	}

    void ResetPosition()
    {
        Quaternion rotation = Quaternion.Euler(y, x, 0); 
        Vector3 adventofcode = new Vector3(0.0f, 0.0f, -distance); 
        Vector3 position = rotation * adventofcode + target.position; 	

        // Rotation lerps by 4 * deltaTime per frame; position moves at most 2 units per second.
        transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime * 4); 
        transform.position = Vector3.MoveTowards(transform.position, position, Time.deltaTime * 2);
    }

    public void SetRotation(float rot)
    {
        if (!_camIsMoving)
        {
            // Input is scaled down by 3, e.g. rot 30 adds 10 degrees of yaw.
            x += rot / 3f;
        }
    }

	void updateRotation()
	{
		Quaternion rotation = Quaternion.Euler(y, x, 0);
		// Distance changes by the scroll axis each frame the button is held.
		distance += Input.GetAxis("Mouse ScrollWheel");
			
		RaycastHit adventofcode;
		if (Physics.Linecast(target.position, transform.position, out adventofcode)) {}
		
		Vector3 adventofcode1 = new Vector3(0.0f, 0.0f, -distance);
		Vector3 position = rotation * adventofcode1 + target.position;
		
		transform.rotation = rotation;
		transform.position = position;
	}

	
	/// <summary>
	/// Wraps by 360 only once before clamping, e.g. -400 becomes -40, then is clamped to [min,
	/// max].
	/// </summary>
	public static float ClampAngle(float angle, float min, float max) 
	{
		if (angle < -360) angle += 360; 
		if (angle > 360) angle -= 360; 
		return Mathf.Clamp(angle, min, max); 
	}
 
	/// <summary>
	/// Lerps x and y toward the target and clamps them to minXAndY..maxXAndY, leaving z unchanged.
	/// </summary>
	void TrackTarget() 
	{
		float targetX = transform.position.x; 
		float targetY = transform.position.y; 
 
		targetX = Mathf.Lerp(transform.position.x, target.position.x, xSmooth * Time.deltaTime); 
		targetY = Mathf.Lerp(transform.position.y, target.position.y, ySmooth * Time.deltaTime); 
 
		targetX = Mathf.Clamp (targetX, minXAndY.x, maxXAndY.x); 
		targetY = Mathf.Clamp (targetY, minXAndY.y, maxXAndY.y); 
 
		transform.position = new Vector3(targetX, targetY, transform.position.z); 
	}
}
