// Stand-in for NGUI's UIButtonColor: colours its target widget for the normal, hover, pressed and disabled states
// as hover, press, drag and select messages arrive (at once; no colour tween).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    public float duration = 0.2f;

    protected Color mDefaultColor;
    protected State mState = State.Normal;
    protected bool mInitDone;
    protected UIWidget mWidget;

    public State state
    {
        get { return mState; }
        set { SetState(value, false); }
    }

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set { Init(); mDefaultColor = value; }
    }

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    private void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        mWidget = tweenTarget.GetComponent<UIWidget>();
        if (mWidget != null) mDefaultColor = mWidget.color;
    }

    protected virtual void Start()
    {
        Init();
        if (!isEnabled) SetState(State.Disabled, true);
    }

    protected virtual void OnDisable()
    {
        if (mInitDone && mState != State.Normal) SetState(State.Normal, true);
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (isEnabled) SetState(isPressed ? State.Pressed : (UICamera.hoveredObject == gameObject ? State.Hover : State.Normal), false);
    }

    protected virtual void OnDragOver()
    {
        if (isEnabled) SetState(State.Pressed, false);
    }

    protected virtual void OnDragOut()
    {
        if (isEnabled) SetState(State.Normal, false);
    }

    protected virtual void OnSelect(bool isSelected)
    {
        if (isEnabled) SetState(isSelected ? State.Hover : State.Normal, false);
    }

    /// <summary>
    /// immediate and duration are ignored: the colour changes at once, where NGUI's UIButtonColor
    /// tweens it over duration unless immediate is true.
    /// </summary>
    protected virtual void SetState(State state, bool immediate)
    {
        Init();
        mState = state;
        // Without a UIWidget on the target nothing is coloured here, while NGUI's version also
        // colours a renderer's material or a light.
        if (mWidget == null) return;
        switch (state)
        {
            case State.Hover: mWidget.color = hover; break;
            case State.Pressed: mWidget.color = pressed; break;
            case State.Disabled: mWidget.color = disabledColor; break;
            default: mWidget.color = mDefaultColor; break;
        }
    }
}
