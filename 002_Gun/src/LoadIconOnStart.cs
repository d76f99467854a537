/*
 * Loads a named texture from a bundle into this object's UITexture, requested at 250 by 150.
 */
using UnityEngine;

public class LoadIconOnStart : MonoBehaviour
{
	public void LoadTexture(string textureName, string bundleName)
	{
		int argWidth	= 250;
		int argHeight	= 150;

		TextureLoader.ActiveInstance.LoadAndSetTexture(base.GetComponent<UITexture>(), textureName, bundleName, argWidth, argHeight);
	}
}
