// Stand-in for NGUI's UIWidget: keeps colour, alpha, size, depth, pivot and aspect ratio and reports them back;
// corners come from the size, pivot and transform; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected AspectRatioSource mKeepAspect = AspectRatioSource.Free;
    [SerializeField] protected float mAspectRatio = 1f;
    [SerializeField] protected Material mMat;
    public Vector4 drawRegion = new Vector4(0f, 0f, 1f, 1f);

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    public Vector2 pivotOffset
    {
        get { return NGUIMath.GetPivotOffset(mPivot); }
    }

    public int width
    {
        get { return mWidth; }
        set { if (mKeepAspect != AspectRatioSource.BasedOnHeight) SetDimensions(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { if (mKeepAspect != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, value); }
    }

    public AspectRatioSource keepAspectRatio
    {
        get { return mKeepAspect; }
        set
        {
            mKeepAspect = value;
            if (value == AspectRatioSource.Free) mAspectRatio = (float)mWidth / mHeight;
        }
    }

    // Width over height: followed while Free, kept (by resizing the other side) otherwise.
    public float aspectRatio
    {
        get { return mAspectRatio; }
        set
        {
            mAspectRatio = value;
            SetDimensions(mWidth, mHeight);
        }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    public virtual Material material
    {
        get { return mMat; }
        set { mMat = value; }
    }

    public virtual Texture mainTexture
    {
        get { return mMat != null ? mMat.mainTexture : null; }
        // Ignored here; NGUI's UIWidget throws NotImplementedException from this setter.
        set { }
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, 2);
        mHeight = Mathf.Max(h, 2);
        if (mKeepAspect == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / mAspectRatio), 2);
        else if (mKeepAspect == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * mAspectRatio), 2);
        else mAspectRatio = (float)mWidth / mHeight;
    }

    /// <summary>
    /// Does nothing; NGUI's UIWidget flags the widget so its panel rebuilds the geometry.
    /// </summary>
    public virtual void MarkAsChanged() { }

    public void SetDirty() { }

    public virtual void MakePixelPerfect()
    {
        // NGUI's UIWidget also resets the local scale to plus or minus one here; this stub leaves
        // the scale as it is.
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
    }

    // Edges come from the anchors that have a target, measured in the parent's space; the others stay put.
    protected override void OnAnchor()
    {
        Transform space = transform.parent;
        Vector3 pos = transform.localPosition;
        Vector2 po = pivotOffset;
        float left = pos.x - po.x * mWidth, bottom = pos.y - po.y * mHeight;
        float right = left + mWidth, top = bottom + mHeight;
        if (IsSet(leftAnchor)) left = leftAnchor.Edge(space, true);
        if (IsSet(rightAnchor)) right = rightAnchor.Edge(space, true);
        if (IsSet(bottomAnchor)) bottom = bottomAnchor.Edge(space, false);
        if (IsSet(topAnchor)) top = topAnchor.Edge(space, false);
        SetDimensions(Mathf.RoundToInt(right - left), Mathf.RoundToInt(top - bottom));
        transform.localPosition = new Vector3(left + po.x * mWidth, bottom + po.y * mHeight, pos.z);
    }
}
