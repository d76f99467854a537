// Stand-in for NGUI's UIToggle: an on/off value (one on per group unless optionCanBeNone), flipped by the OnClick
// message; shows on activeSprite's alpha and runs onChange (also once on Start, as NGUI does).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    public static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public UIWidget activeSprite;
    public bool startsActive;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool mIsActive = true;
    private bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone) Set(value, true);
        }
    }

    public static UIToggle GetActiveToggle(int group)
    {
        foreach (UIToggle t in list)
            if (t != null && t.group == group && t.mIsActive) return t;
        return null;
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    private void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive, true);
    }

    private void OnClick()
    {
        if (enabled) value = !value;
    }

    public void Set(bool state, bool notify)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (UIToggle other in list.ToArray())
                if (other != this && other != null && other.group == group) other.Set(false, true);
        mIsActive = state;
        // The alpha changes at once; NGUI's UIToggle fades activeSprite with a TweenAlpha unless
        // instantTween is set.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (!notify || current != null) return;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = null;
        }
    }
}
