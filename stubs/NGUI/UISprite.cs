// Stand-in for NGUI's UISprite: a named sprite of an atlas; MakePixelPerfect takes the size the atlas gives it.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public bool isValid
    {
        get { return GetAtlasSprite() != null; }
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
    }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sp = GetAtlasSprite();
        // Unlike NGUI's UISprite, the atlas pixel size and sprite padding are left out.
        if (sp != null && (mType == Type.Simple || mType == Type.Filled) && sp.width > 0 && sp.height > 0)
            SetDimensions(sp.width, sp.height);
    }
}
