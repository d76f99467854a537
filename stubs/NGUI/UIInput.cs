// Stand-in for NGUI's UIInput: a text value shown on its label (the default text while empty); runs onChange when
// the value changes and onSubmit on Submit. No keyboard here: values are set by code.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected string mValue = string.Empty;
    protected string mDefaultText = string.Empty;
    private bool mInit;

    public string defaultText
    {
        get { Init(); return mDefaultText; }
        set
        {
            Init();
            mDefaultText = value ?? string.Empty;
            UpdateLabel();
        }
    }

    public string value
    {
        get { return mValue; }
        set
        {
            Init();
            value = value ?? string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            // onChange runs even while another input is current, which is then restored, while
            // NGUI's UIInput skips onChange when current is already set.
            UIInput was = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = was;
        }
    }

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (mInit) return;
        mInit = true;
        if (label != null) mDefaultText = label.text;
        UpdateLabel();
    }

    public void Submit()
    {
        if (current != null) return;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = null;
    }

    private void UpdateLabel()
    {
        if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
    }
}
