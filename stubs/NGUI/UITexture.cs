// Stand-in for NGUI's UITexture: a widget showing a texture; MakePixelPerfect takes the texture's size.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;
    [SerializeField] private Shader mShader;
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : base.mainTexture; }
        set { mTexture = value; }
    }

    public Shader shader
    {
        get { return mShader; }
        set { mShader = value; }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set { mRect = value; }
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        // Applies to every sprite type; NGUI's UITexture leaves tiled ones at their size.
        if (tex != null && tex.width > 0 && tex.height > 0) SetDimensions(tex.width, tex.height);
    }
}
