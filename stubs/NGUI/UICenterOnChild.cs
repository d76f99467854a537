// Stand-in for NGUI's UICenterOnChild: springs the scroll view above it so that a given child sits at the panel's centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    public OnCenterCallback onCenter;

    private GameObject mCenteredObject;

    public GameObject centeredObject
    {
        get { return mCenteredObject; }
    }

    /// <summary>
    /// This stub centres only when called, while NGUI's version also recentres on the nearest child
    /// by itself, on start and after a drag.
    /// </summary>
    public void CenterOn(Transform target)
    {
        UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = view != null ? view.panel : null;
        if (panel == null || target == null) return;
        Transform pt = panel.transform;
        Vector3[] corners = panel.worldCorners;
        Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint((corners[0] + corners[2]) * 0.5f);
        if (!view.canMoveHorizontally) offset.x = 0f;
        if (!view.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
        if (onCenter != null) onCenter(mCenteredObject);
    }
}
