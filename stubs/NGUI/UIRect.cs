// Stand-in for NGUI's UIRect: base of widgets and panels; keeps alpha and the four edge anchors and lays itself
// out from them (each frame while anchored, or on UpdateAnchors).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        [System.NonSerialized] public UIRect rect;

        public AnchorPoint() { }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        // The anchored edge in `space`'s local coordinates, along x (horizontal) or y.
        public float Edge(Transform space, bool horizontal)
        {
            UIRect r = rect != null ? rect : target.GetComponent<UIRect>();
            if (r != null)
            {
                Vector3[] sides = r.GetSides(space);
                float a = horizontal ? sides[0].x : sides[3].y;
                float b = horizontal ? sides[2].x : sides[1].y;
                return Mathf.Lerp(a, b, relative) + absolute;
            }
            Vector3 p = space != null ? space.InverseTransformPoint(target.position) : target.position;
            return (horizontal ? p.x : p.y) + absolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    // Corners bottom-left, top-left, top-right, bottom-right.
    public abstract Vector3[] localCorners { get; }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public UIRect parent
    {
        get { return transform.parent != null ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null; }
    }

    public UIRoot root
    {
        get { return NGUITools.FindInParents<UIRoot>(gameObject); }
    }

    public bool isAnchored
    {
        get { return IsSet(leftAnchor) || IsSet(rightAnchor) || IsSet(bottomAnchor) || IsSet(topAnchor); }
    }

    protected static bool IsSet(AnchorPoint a)
    {
        return a != null && a.target != null;
    }

    // Midpoints of the left, top, right and bottom sides, in relativeTo's space (world space when null).
    public virtual Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] c = worldCorners;
        Vector3[] s = { (c[0] + c[1]) * 0.5f, (c[1] + c[2]) * 0.5f, (c[2] + c[3]) * 0.5f, (c[3] + c[0]) * 0.5f };
        if (relativeTo != null)
            for (int i = 0; i < 4; ++i) s[i] = relativeTo.InverseTransformPoint(s[i]);
        return s;
    }

    /// <summary>
    /// This does nothing here, while NGUI's UIRect marks the rect, and its children when asked, as
    /// changed.
    /// </summary>
    public virtual void Invalidate(bool includeChildren) { }

    public void ResetAnchors(bool update = false)
    {
        foreach (AnchorPoint a in new[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor })
            if (a != null) a.rect = a.target != null ? a.target.GetComponent<UIRect>() : null;
        if (update) UpdateAnchors();
    }

    public void UpdateAnchors()
    {
        if (isAnchored) OnAnchor();
    }

    protected virtual void OnAnchor() { }

    // Anchors every edge to t (null clears the anchors).
    public void SetAnchor(Transform t)
    {
        SetAnchors(t, 0, 0, 0, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        SetAnchors(go != null ? go.transform : null, left, bottom, right, top);
    }

    private void SetAnchors(Transform t, int left, int bottom, int right, int top)
    {
        leftAnchor = new AnchorPoint { target = t, relative = 0f, absolute = left };
        bottomAnchor = new AnchorPoint { target = t, relative = 0f, absolute = bottom };
        rightAnchor = new AnchorPoint { target = t, relative = 1f, absolute = right };
        topAnchor = new AnchorPoint { target = t, relative = 1f, absolute = top };
        ResetAnchors(true);
    }

    protected virtual void Start()
    {
        ResetAnchors(true);
    }

    /// <summary>
    /// The rect re-anchors every frame while anchored, while NGUI's UIRect does so only when its
    /// updateAnchors mode is OnUpdate.
    /// </summary>
    protected virtual void Update()
    {
        UpdateAnchors();
    }
}
