using UnityEngine;

/// <summary>
/// Fix (set same color) for all widgets on the sceen
/// Else TweenAlpha sets all alpha of widgets with this same function in [0;1]
/// </summary>
public class TweenAlphaFixer : MonoBehaviour
{
	private Color startColor;
	private UIWidget widget;

	/// <summary>
	/// The colour is captured once, before any tween changes it.
	/// </summary>
	void Awake()
	{
		widget = GetComponent<UIWidget>();

		startColor = widget.color;
	}

	/// <summary>
	/// Restoring on every enable undoes alpha left behind by a tween on a previous showing.
	/// </summary>
	void OnEnable()
	{
		widget.color = startColor;
	}
}
