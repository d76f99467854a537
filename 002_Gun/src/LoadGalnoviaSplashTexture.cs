/*
 * After a 0.1 second delay, loads a splash texture from Resources, choosing the name by exact
 * screen resolution and sizing it to fit. On destroy, it clears and unloads that texture.
 */
using UnityEngine;

[RequireComponent (typeof (UITexture))]
public class LoadGalnoviaSplashTexture : MonoBehaviour
{
	public string iPhoneSplashName = string.Empty;
	public string iPadSplashName = string.Empty;
	public string iPadRetinaSplashName = string.Empty;

	// Use this for initialization
	private void Start ()
	{
	    //fix for incorrect scales on inactive screen gameobject's in the inspector
        UnityHelpers.Delayed.Call(0.1f, () => {
		    UITexture texture = gameObject.GetComponent<UITexture>();
		    // Only an exact 1024x768 screen uses the iPad image, stretched to the screen size.
		    if(UnityEngine.Screen.width == 1024 && UnityEngine.Screen.height == 768)//iPad
		    {
			    texture.mainTexture = Resources.Load<Texture>(iPadSplashName);
			    texture.width = UnityEngine.Screen.width;
			    texture.height = UnityEngine.Screen.height;
		    }
		    else if(UnityEngine.Screen.width == 2048 && UnityEngine.Screen.height == 1536)//iPad Retina
		    {
			    texture.mainTexture = Resources.Load<Texture>(iPadRetinaSplashName);
			    texture.MakePixelPerfect();
		    }
		    else//iPhone
		    {
	            texture.mainTexture = Resources.Load<Texture>(iPhoneSplashName);
			    texture.MakePixelPerfect();
		    }

		    // The retina image is first made pixel perfect and then shown at half size, 2048x1536
		    // down to 1024x768.
		    if(Screen.width == 2048 && Screen.height == 1536)//iPad Retina
		    {
                texture.width = 1024;
                texture.height = 768;
		    }
        });
	}

	private void OnDestroy()
	{
		UITexture texture	= gameObject.GetComponent<UITexture>();
        Texture textureRef  = texture.mainTexture;

		// The widget's reference is cleared before the texture is unloaded.
		texture.mainTexture	= null;

	    Destroy (texture);
        Resources.UnloadAsset(textureRef);
        Resources.UnloadUnusedAssets();
    }
}
