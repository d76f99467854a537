// Stand-in for NGUI's UIPanel: keeps alpha, depth and the clip region; its view is the clip region when clipping,
// else the screen in UI units; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public static List<UIPanel> list = new List<UIPanel>();

    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] private Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    // Centre (x, y) and size (z, w) of the clip area, before the clip offset.
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector4 clipRange
    {
        get { return baseClipRegion; }
        set { baseClipRegion = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    public Vector2 clipSoftness
    {
        get { return mClipSoftness; }
        set { mClipSoftness = value; }
    }

    public float width
    {
        get { return GetViewSize().x; }
    }

    public float height
    {
        get { return GetViewSize().y; }
    }

    public Vector2 GetViewSize()
    {
        if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        float adjust = UIRoot.GetPixelSizeAdjustment(gameObject);
        return new Vector2(Screen.width * adjust, Screen.height * adjust);
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 size = GetViewSize();
            float cx = mClipOffset.x, cy = mClipOffset.y;
            if (mClipping != UIDrawCall.Clipping.None)
            {
                cx += mClipRange.x;
                cy += mClipRange.y;
            }
            float x0 = cx - size.x * 0.5f, y0 = cy - size.y * 0.5f, x1 = x0 + size.x, y1 = y0 + size.y;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    /// <summary>
    /// Both do nothing here, while NGUI's UIPanel rebuilds its draw calls or marks them for
    /// rebuilding.
    /// </summary>
    public void Refresh() { }

    public void SetDirty() { }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}
