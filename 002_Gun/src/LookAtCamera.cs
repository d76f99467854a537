/*
 * Turns the object every frame so its forward axis points straight away from the main camera,
 * optionally keeping its previous X and Z angles, and can scale it with distance so it keeps a
 * steady on-screen size.
 */
using UnityEngine;
using UnityHelpers;

public class LookAtCamera : MonoBehaviour {
	
	
	private Camera _camera;
	public bool fixScale = false;
	public bool holdRotationZ = false;
	public float fixedScale = 1.0f;

	// Use this for initialization
	void Start () {
	    _camera = Camera.main;
		
	}
	
	// Update is called once per frame
	void Update () 
    {
		// Camera.main can be missing at Start, so it is looked up again every frame until one is
		// found.
		if(_camera == null)
		{
			_camera = Camera.main;
			if(_camera == null)
			{
				return;
			}
		}

		if(holdRotationZ)
		{
			var lastXZ = transform.localRotation;
			var XZ = lastXZ.eulerAngles;
			// The target is the object's position mirrored away from the camera: an object at
			// (0,0,5) with the camera at the origin gives (0,0,10), so forward faces +Z.
			transform.LookAt(transform.position * 2 - _camera.transform.position);
			
			var temp = transform.localRotation.eulerAngles;
			temp.x = XZ.x;
			temp.z = XZ.z;
			transform.localRotation = Quaternion.Euler(temp);

			if(fixScale)
			{
				float distance = (transform.position - _camera.transform.position).magnitude;
				// Scale grows linearly with distance: fixedScale 1 at distance 10 with a near
				// plane of 0.3 gives about 33.3.
				float temp2 = fixedScale * distance / (_camera.nearClipPlane);
				transform.localScale = new Vector3 (temp2, temp2, temp2);
			}
		}
		else
		{
			transform.LookAt(transform.position * 2 - _camera.transform.position);

			if(fixScale)
			{
				float distance = (transform.position - _camera.transform.position).magnitude;
				float temp2 = fixedScale * distance / (_camera.nearClipPlane);
				transform.localScale = new Vector3 (temp2, temp2, temp2);
			}
		}
	}
}
