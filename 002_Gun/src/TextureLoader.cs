using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads textures from asset bundles into UITextures and uGUI Images, fitting them into a given
/// size, and keeps what it loaded for the next request.
/// </summary>
public class TextureLoader : MonoBehaviour
{
    private const float FADE_IN_DURATION = 0.3f;

    private static TextureLoader activeInstance;

    private readonly Dictionary<string, Texture2D> loaded = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The loader of the current scene; one is made (and kept across scenes) if there is none.
    /// </summary>
    public static TextureLoader ActiveInstance
    {
        get
        {
            if (activeInstance == null)
            {
                GameObject go = new GameObject("TextureLoader");
                DontDestroyOnLoad(go);
                activeInstance = go.AddComponent<TextureLoader>();
            }
            return activeInstance;
        }
    }

    private void OnEnable()
    {
        activeInstance = this;
    }

    private void OnDestroy()
    {
        if (activeInstance == this)
        {
            activeInstance = null;
        }
    }

    public void LoadAndSetTexture(UITexture texture, string textureName, string bundleName, int width = 0, int height = 0, Action act = null)
    {
        LoadAndSetTexture(texture, textureName, bundleName, width, height, loadedTexture =>
        {
            if (act != null)
            {
                act();
            }
        });
    }

    /// <summary>
    /// With width and height above zero the widget is resized to the largest size of the texture's
    /// proportions that fits in them; onLoaded runs once the texture is set.
    /// </summary>
    public void LoadAndSetTexture(UITexture texture, string textureName, string bundleName, int width, int height, Action<UITexture> onLoaded)
    {
        Load(textureName, bundleName, loadedTexture =>
        {
            // The widget may have gone with its menu while the bundle was loading.
            if (texture == null || loadedTexture == null)
            {
                return;
            }
            texture.mainTexture = loadedTexture;
            if (width > 0 && height > 0 && loadedTexture.width > 0 && loadedTexture.height > 0)
            {
                float scale = Mathf.Min((float)width / loadedTexture.width, (float)height / loadedTexture.height);
                texture.SetDimensions(Mathf.RoundToInt(loadedTexture.width * scale), Mathf.RoundToInt(loadedTexture.height * scale));
            }
            if (onLoaded != null)
            {
                onLoaded(texture);
            }
        });
    }

    /// <summary>
    /// Sets the texture as the Image's sprite and makes the Image opaque.
    /// </summary>
    public void LoadAndSetTexture(Image image, string textureName, string bundleName)
    {
        Load(textureName, bundleName, loadedTexture =>
        {
            if (image == null || loadedTexture == null)
            {
                return;
            }
            image.sprite = Sprite.Create(loadedTexture, new Rect(0f, 0f, loadedTexture.width, loadedTexture.height), new Vector2(0.5f, 0.5f));
            Color color = image.color;
            color.a = 1f;
            image.color = color;
        });
    }

    /// <summary>
    /// Weapon and skin icons, from the weapon icons bundle.
    /// </summary>
    public void SetTexture(UITexture texture, string textureName, int maxWidth, int maxHeight, Action<UITexture> onLoaded)
    {
        LoadAndSetTexture(texture, textureName, GameConsts.WEAPON_ICONS_BUNDLE_NAME, maxWidth, maxHeight, onLoaded);
    }

    /// <summary>
    /// A load callback that fades the texture in from its current alpha.
    /// </summary>
    public void TweenAlphaOnLoaded(UITexture texture)
    {
        if (texture != null)
        {
            TweenAlpha.Begin(texture.gameObject, FADE_IN_DURATION, 1f);
        }
    }

    private void Load(string textureName, string bundleName, Action<Texture2D> onLoaded)
    {
        string key = bundleName + "/" + textureName;
        Texture2D texture;
        if (loaded.TryGetValue(key, out texture) && texture != null)
        {
            onLoaded(texture);
            return;
        }
        UnityHelpers.MonoSingleton<GearLoader>.instance.LoadAssetFromBundle<Texture2D>(bundleName, textureName, loadedTexture =>
        {
            if (loadedTexture != null)
            {
                loaded[key] = loadedTexture;
            }
            else
            {
                DDebug.LogWarning("Texture " + textureName + " not found in bundle " + bundleName, LogTags.defaultTag);
            }
            onLoaded(loadedTexture);
        });
    }
}
