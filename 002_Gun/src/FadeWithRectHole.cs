/*
 * Gives the attached UITexture a rectangle-hole shader material and passes it the hole's rectangle
 * and the widget's tint.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class FadeWithRectHole : MonoBehaviour
{
	public FadeWithRectHole()
	{
	}

    public void Show(Bounds rectHole)
    {
        UITexture widget = GetComponent<UITexture>();
        // Each Show builds a new material from the shader, replacing the one on the texture.
        widget.material = new Material(Shader.Find("Gun/RectHoleShader2"));

        UIWidget uiWidget = GetComponent<UIWidget>();
        Color color = uiWidget.color;

        // The hole is passed as centre plus half-size: a bounds centred at (0,0) with size
        // (200,100) becomes (0,0,100,50).
        widget.material.SetVector("_clipRange", new Vector4(rectHole.center.x, rectHole.center.y, rectHole.extents.x, rectHole.extents.y));
        widget.material.SetVector("_Color", new Vector4(color.r, color.g, color.b, color.a));
    }
}
