/*
 * On the "ccf" event, parses the string as a float and sets it as the far clip plane of every
 * target camera, except that cameras whose name contains "outline" in any case get 80 percent (500
 * gives 400).
 */
using UnityEngine;

public class ChangeCameraFarOnEvent : MonoBehaviour
{
    public Camera[] targets;

    private void Awake()
    {
        EvtBase<EvtDelegate<string>>.Register("ccf", OnFarChanged);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<string>>.Unregister("ccf", OnFarChanged);
    }

    private void OnFarChanged(string newFar)
    {
        float farClipPlane = float.Parse(newFar);
        foreach (Camera c in targets)
        {
            if (c.name.ToLower().Contains("outline"))
            {
                c.farClipPlane = farClipPlane - farClipPlane * 0.2f;
            }
            else
            {
                c.farClipPlane = farClipPlane;
            }
        }
    }
}
