// Stand-in for NGUI's UILabel: keeps text, font, size, overflow and alignment; the printed size is estimated from
// the text (half an em per character, one em per line) and resizes the label as its overflow method says.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    private static readonly Regex Markup = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|/?url(?:=[^\]]*)?)\]");

    [SerializeField] private string mText = string.Empty;
    [SerializeField] private Font mTrueTypeFont;
    [SerializeField] private UIFont mFont;
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] private NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? string.Empty;
            ProcessText();
        }
    }

    public Font trueTypeFont
    {
        get { return mTrueTypeFont; }
        set { mTrueTypeFont = value; }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set { mFont = value; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            mFontSize = Mathf.Max(value, 0);
            ProcessText();
        }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set
        {
            mOverflow = value;
            ProcessText();
        }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set { mAlignment = value; }
    }

    // The size the text takes, within the label's bounds unless the label resizes to its text.
    public Vector2 printedSize
    {
        get
        {
            if (mOverflow == Overflow.ResizeFreely) return MeasureText(0f);
            Vector2 size = MeasureText(mWidth);
            if (mOverflow == Overflow.ResizeHeight) return size;
            return new Vector2(size.x, Mathf.Min(size.y, mHeight));
        }
    }

    // Lines longer than wrapWidth (when above 0) wrap onto further lines.
    private Vector2 MeasureText(float wrapWidth)
    {
        if (string.IsNullOrEmpty(mText)) return Vector2.zero;
        float widest = 0f;
        int lines = 0;
        foreach (string line in Markup.Replace(mText, string.Empty).Split('\n'))
        {
            float w = line.Length * mFontSize * 0.5f;
            int n = wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
            widest = Mathf.Max(widest, n > 1 ? wrapWidth : w);
            lines += n;
        }
        return new Vector2(widest, lines * mFontSize);
    }

    private void ProcessText()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        Vector2 size = MeasureText(mOverflow == Overflow.ResizeFreely ? 0f : mWidth);
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(Mathf.CeilToInt(size.x), 2);
        mHeight = Mathf.Max(Mathf.CeilToInt(size.y), 2);
    }
}
