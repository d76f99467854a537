/*
 * Fits a UI sprite to a target widget's width. The sprite is reset to its native size with its
 * height tied to its width, and its left and right anchors are copied from the target so it spans
 * the target horizontally.
 */
using UnityEngine;

public static class UISpriteScaler
{
	public static void FitSpriteInside(UISprite spriteToRescale, UIWidget rectToFitIn)
	{
		// Does nothing if either argument is null.
		if (rectToFitIn == null || spriteToRescale == null)
			return;

		// attempting to reset the anchors
		spriteToRescale.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		// The aspect ratio is set to Free first so the native-size reset can set both dimensions.
		// BasedOnWidth then makes the height follow the anchored width.
		spriteToRescale.MakePixelPerfect();
		spriteToRescale.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;

		// applying the reference anchors (to the rect this sprite should fit inside)
		spriteToRescale.leftAnchor.target = rectToFitIn.leftAnchor.target;
		spriteToRescale.leftAnchor.absolute = rectToFitIn.leftAnchor.absolute;

		spriteToRescale.rightAnchor.target = rectToFitIn.rightAnchor.target;
		spriteToRescale.rightAnchor.absolute = rectToFitIn.rightAnchor.absolute;

		// Only the horizontal anchors are copied; the vertical size comes from the aspect ratio.
		spriteToRescale.ResetAnchors(true);
		spriteToRescale.UpdateAnchors();
	}


	private static void ClearAnchors(UIWidget widget)
	{
		widget.leftAnchor = null;
		widget.rightAnchor = null;
		widget.topAnchor = null;
		widget.bottomAnchor = null;
	}
}
