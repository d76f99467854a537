/*
 * Shows one of four sprites for normal, selected and their hover variants, switching by disabling
 * all four and then enabling one.
 */
using UnityEngine;

public class UISelectSprite : UISelectBase
{
	public UISprite normal;

	public UISprite highlight;

	public UISprite hoverNormal;

	public UISprite hoverHighlight;

	protected bool _selected;

	public override bool selected
	{
		get
		{
			// Reads the highlight sprite rather than _selected, so it returns false while OnHover
			// has swapped in hoverHighlight.
			return highlight && highlight.enabled;
		}
		set
		{
			this._selected = value;
			DisableAll();
			if (highlight)
			{
				highlight.enabled = value;
			}
			if (normal)
			{
				normal.enabled = !value;
			}
		}
	}

	public void OnHover(bool isOver)
	{
		// When selected, this picks hoverHighlight and falls back to highlight; otherwise it picks
		// hoverNormal and falls back to normal. If neither sprite of the pair is set, all four
		// stay hidden.
		DisableAll();
		if (_selected)
		{
			if (hoverHighlight != null)
			{
				hoverHighlight.enabled = true;
			}
			else if (highlight != null)
			{
				highlight.enabled = true;
			}
		}
		else if (hoverNormal != null)
		{
			hoverNormal.enabled = true;
		}
		else if (normal != null)
		{
			normal.enabled = true;
		}
	}

	protected void DisableAll()
	{
		if (normal)
		{
			normal.enabled = false;
		}
		if (highlight)
		{
			highlight.enabled = false;
		}
		if (hoverNormal)
		{
			hoverNormal.enabled = false;
		}
		if (hoverHighlight)
		{
			hoverHighlight.enabled = false;
		}
	}
}
