// Stand-in for NGUI's NGUIMath: widget bounds in world space and pivot offsets.
using UnityEngine;

public static class NGUIMath
{
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool found = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 c in w.worldCorners)
            {
                min = found ? Vector3.Min(min, c) : c;
                max = found ? Vector3.Max(max, c) : c;
                found = true;
            }
        }
        if (!found) return new Bounds(trans.position, Vector3.zero);
        Bounds b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }

    // 0..1 across (left to right) and up (bottom to top) for the pivot.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pivot)
    {
        Vector2 v = Vector2.zero;
        if (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.Center || pivot == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }
}
