using UnityEngine;

// this script fix for NGUI bug when updating ui atlas the culling mask of a camera set to default value
[RequireComponent(typeof(Camera))]
public class CullingMaskFix : MonoBehaviour
{
    int startCullingMask;
    Camera cam;

    void Awake()
    {
        cam = GetComponent<Camera>();
        startCullingMask = cam.cullingMask;

    }

    void Update()
    {
        // The mask captured in Awake is put back every frame whenever anything else changes it.
        if (startCullingMask != cam.cullingMask)
            cam.cullingMask = startCullingMask;
    }
}
