using UnityEngine;
using System;

[RequireComponent(typeof (UIFloatAnchor))]
public class AttackNotificationWidget : MonoBehaviour 
{
	[HideInInspector]
	private Camera			_camera			= null;
	private GameObject		_target			= null;
	private Collider		_targetCollider	= null;
    private UIFloatAnchor _floatAnchor;
	private bool			_visible		= false;

    public float timeToDisappear = -1f;

    [HideInInspector]
    public Vector3          centerOffset    = new Vector3(0, 0, 0);

	public Action<AttackNotificationWidget> onVisibleAction;
	public Action<AttackNotificationWidget> onTargetDestroy;
    public Action<AttackNotificationWidget> onTimeout;

	public GameObject Target
	{
		get { return _target; }
		set { _target = value; }
	}

	public void SetCamera( Camera cam )
	{
		_camera = cam;
	}

	// Use this for initialization
	private void Start() 
	{
		if ( _camera == null )
		{
			DDebug.LogError( "Camera was not set." );
		}

		if ( _target == null )
		{
			DDebug.LogError( "Target was not set." );
		}

		// Logs on a missing target but then dereferences it, so a null target throws here.
		_targetCollider = _target.GetComponent<Collider>();
		_floatAnchor = GetComponent<UIFloatAnchor>();
		
		if ( _targetCollider == null )
		{
			DDebug.LogError( "Missing collider in target object '" + _target.name + "'." );
		}
	}
	
	// Update is called once per frame
	private void Update() 
	{
        // Negative means no timeout; onTimeout must be set once a non-negative time is given.
        if (timeToDisappear >= 0f)
        {
            timeToDisappear -= Time.deltaTime;
            if (timeToDisappear <= 0f)
            {
                onTimeout( this );
                return;
            }
        }

		if ( _target == null )
		{
			// onTargetDestroy must be assigned, it is called without a null check.
			onTargetDestroy( this );
			return;
		}
		Transform camTransform = _camera.transform;
        Transform targetTransform = _target.transform;

        Vector3 targetObjPos = (targetTransform.position + targetTransform.TransformDirection(centerOffset));


		// Calculate whether the central point of the target is within frustrum of
		// the camera.  If it is, we just hide the widget as there is no need to show 
		// it since it is already on the screen where the player can see where the enemy is.
		// however, if the enemy is outside the frustrum, we need to check whether the collider
		// of the target has vertices within the frustrum.  If so, there is a chance that
		// even though the enemy is not within the centre of the frustrum, it is still peeking
		// into the screen somewhere, so we should still show the widget.
        var camPlanes = GeometryUtility.CalculateFrustumPlanes(_camera);
        // A tiny 0.1 box around the offset centre stands in for the target, so only the centre
        // point is tested.
        Bounds bounds = new Bounds(targetObjPos, new Vector3(0.1f, 0.1f, 0.1f));
        if (GeometryUtility.TestPlanesAABB(camPlanes, bounds))
        {
            SetVisible(false);
            if (onVisibleAction != null) onVisibleAction(this);
            return;
        }
		
		SetVisible(true);

		// Convert direction into local space of camera and normalise coordinates
		Vector3 newPosition = camTransform.InverseTransformDirection( targetObjPos - camTransform.position );
		// Scaling by screen size corrects aspect before picking the dominant axis.
		newPosition.x /= Screen.width;
		newPosition.y /= Screen.height;
		
		// Determine ratio between 2 images based on largest difference between x and y
		Vector2 finalPos;
		finalPos = new Vector2();
		float absX = Mathf.Abs(newPosition.x);
		float absY = Mathf.Abs(newPosition.y);
		// Divides by the larger component so the point lands on the square edge: x 0.5, y 0.2
		// gives ratio 2 and anchor (1, 0.7).
		float ratio2 = absX > absY ? 1f/absX : 1f/absY;
		finalPos.x = ((newPosition.x * ratio2) + 1f) * 0.5f;
		finalPos.y = ((newPosition.y * ratio2) + 1f) * 0.5f;
		
		// Calculate angle
		float angle = -Mathf.Atan2(finalPos.x - .5f, finalPos.y - .5f) * 180 / Mathf.PI;
		
		_floatAnchor.anchor = finalPos;

        foreach (Transform child in transform)
		{
			child.eulerAngles = new Vector3(0.0f, 0.0f, angle);
		}
	}

	public void Show()
	{
        // Forces the flag out of step so SetVisible(false) really deactivates the children.
        _visible = true;
        SetVisible(false);
    }
	
	public void Hide()
	{
		Destroy( gameObject );
	}

    void SetVisible (bool visible)
    {
        // Only acts on change, avoiding SetActive on every frame.
        if (_visible != visible)
        {
            _visible = visible;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(visible);
            }
        }
    }
}
