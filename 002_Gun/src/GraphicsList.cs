using System;
using UnityEngine;

/// <summary>
/// Shared textures and sprites kept in the persistent assets.
/// </summary>
[Serializable]
public class GraphicsList
{
    public Texture ButtonBlinkTexture;
    public Sprite ButtonBlinkSprite;
    public Texture WhiteSquare;
    public Texture GreySquare;
}
