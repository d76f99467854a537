/*
 * Multiplies equal-size RGB24 or RGBA32 textures together pixel by pixel into a new RGB24 texture,
 * and returns null for an empty array or for any size or format mismatch.
 */
using UnityEngine;

public class TextureCombiner
{
	public static Texture2D CombineTextures(Texture2D[] textures, bool mipmap = false)
	{
		if (textures.Length <= 0)
		{
			return null;
		}

		int width = textures[0].width;
		int height = textures[0].height;

		foreach (Texture2D tex in textures) {
			if ((tex.width != width) || (tex.height != height)) {
				DDebug.LogError("Can't combine textures with diffrenet sizes.");
				return null;
			}

			if ((tex.format != TextureFormat.RGB24) && (tex.format != TextureFormat.RGBA32)) {
				DDebug.LogError("Can't combine texture with format other than RGB24, RGBA32.");
				return null;
			}
		}

		Texture2D ret = new Texture2D(width, height, TextureFormat.RGB24, mipmap);
		Color pixel = new Color();
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				pixel.r = 1;
				pixel.g = 1;
				pixel.b = 1;
				pixel.a = 1;
				foreach (Texture2D tex in textures) {
					// Starting from white, each texture scales the channels in turn: two pixels of
					// 0.5 grey give 0.25.
					pixel *= tex.GetPixel(x, y);
				}
				ret.SetPixel(x, y, pixel);
			}
		}
		ret.Apply();
		return ret;
	}
}
