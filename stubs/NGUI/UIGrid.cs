// Stand-in for NGUI's UIGrid: lays its (active) children out in cells of cellWidth x cellHeight, maxPerLine to a
// line, in hierarchy order or sorted; on Start, on Reposition, and on the next Update after repositionNow.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public delegate void OnReposition();

    public enum Arrangement { Horizontal, Vertical, CellSnap }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public OnReposition onReposition;
    public System.Comparison<Transform> onCustomSort;

    protected bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    protected virtual void Start()
    {
        mReposition = false;
        Reposition();
    }

    /// <summary>
    /// The grid stays enabled and checks the flag each frame, while NGUI's UIGrid repositions and
    /// then disables itself.
    /// </summary>
    protected virtual void Update()
    {
        if (!mReposition) return;
        mReposition = false;
        Reposition();
    }

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        // This sort is ordinal, so "B" comes before "a", while NGUI's UIGrid sorts names with
        // string.Compare, which is culture-aware.
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    public virtual void Reposition()
    {
        List<Transform> list = GetChildList();
        int x = 0, y = 0, maxX = 0, maxY = 0;
        foreach (Transform t in list)
        {
            Vector3 pos = t.localPosition;
            if (arrangement == Arrangement.CellSnap)
            {
                if (cellWidth > 0f) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
                if (cellHeight > 0f) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
            }
            else if (arrangement == Arrangement.Horizontal) pos = new Vector3(cellWidth * x, -cellHeight * y, pos.z);
            else pos = new Vector3(cellWidth * y, -cellHeight * x, pos.z);
            t.localPosition = pos;
            maxX = Mathf.Max(maxX, x);
            maxY = Mathf.Max(maxY, y);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }

        // Shift the block so that the pivot point of the filled cells sits at the grid's origin.
        if (pivot != UIWidget.Pivot.TopLeft && arrangement != Arrangement.CellSnap)
        {
            Vector2 po = NGUIMath.GetPivotOffset(pivot);
            int across = arrangement == Arrangement.Horizontal ? maxX : maxY;
            int down = arrangement == Arrangement.Horizontal ? maxY : maxX;
            float fx = Mathf.Lerp(0f, across * cellWidth, po.x);
            float fy = Mathf.Lerp(-down * cellHeight, 0f, po.y);
            foreach (Transform t in list) t.localPosition -= new Vector3(fx, fy, 0f);
        }
        if (onReposition != null) onReposition();
    }
}
