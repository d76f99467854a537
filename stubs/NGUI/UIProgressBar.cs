// Stand-in for NGUI's UIProgressBar: keeps a value clamped to 0..1 (in steps if numberOfSteps > 1), shows it on the
// foreground widget (fill amount of a filled sprite, else its draw region) and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    public static UIProgressBar current;

    public Transform thumb;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected UIWidget mBG;
    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected float mValue = 1f;
    [SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

    public UIWidget foregroundWidget
    {
        get { return mFG; }
        set { mFG = value; ForceUpdate(); }
    }

    public UIWidget backgroundWidget
    {
        get { return mBG; }
        set { mBG = value; }
    }

    public FillDirection fillDirection
    {
        get { return mFill; }
        set { mFill = value; ForceUpdate(); }
    }

    public float value
    {
        get
        {
            if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set { Set(value, true); }
    }

    protected void Set(float input, bool notify)
    {
        float val = Mathf.Clamp01(input);
        if (mValue == val) return;
        float before = value;
        mValue = val;
        ForceUpdate();
        if (!notify || before == value || !enabled || !gameObject.activeInHierarchy) return;
        UIProgressBar was = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = was;
    }

    protected virtual void Start()
    {
        ForceUpdate();
    }

    /// <summary>
    /// The thumb is never moved here, while NGUI's ForceUpdate also places the thumb along the bar
    /// at the value.
    /// </summary>
    public virtual void ForceUpdate()
    {
        if (mFG == null) return;
        float v = value;
        UIBasicSprite sprite = mFG as UIBasicSprite;
        if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
        {
            sprite.fillAmount = v;
            sprite.invert = mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom;
            return;
        }
        switch (mFill)
        {
            case FillDirection.LeftToRight: mFG.drawRegion = new Vector4(0f, 0f, v, 1f); break;
            case FillDirection.RightToLeft: mFG.drawRegion = new Vector4(1f - v, 0f, 1f, 1f); break;
            case FillDirection.BottomToTop: mFG.drawRegion = new Vector4(0f, 0f, 1f, v); break;
            default: mFG.drawRegion = new Vector4(0f, 1f - v, 1f, 1f); break;
        }
    }
}
