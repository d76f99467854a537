using UnityEngine;

/// <summary>
/// Keeps its object at a point of the screen given in viewport units (0,0 bottom left to 1,1 top
/// right), as seen by the UI camera above it.
/// </summary>
public class UIFloatAnchor : MonoBehaviour
{
    public Camera uiCamera;

    public Vector2 anchor = new Vector2(0.5f, 0.5f);

    private void Start()
    {
        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindInParents<Camera>(gameObject);
        }
    }

    private void LateUpdate()
    {
        if (uiCamera == null)
        {
            return;
        }
        Vector3 position = uiCamera.ViewportToWorldPoint(new Vector3(anchor.x, anchor.y, 0f));
        position.z = transform.position.z;
        transform.position = position;
    }
}
