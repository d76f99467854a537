/*
 * Refreshes the nearest UIPanel found by NGUITools.FindInParents, and skips a null object or one
 * with no panel.
 */
using UnityEngine;

public class NGUIHelpers 
{
	public static void RefreshPanelForGameObject(GameObject gameObject)
	{
		if (gameObject != null)
		{
			UIPanel parentPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			if (parentPanel != null)
			{
				parentPanel.Refresh();
			}
		}
	}
}
