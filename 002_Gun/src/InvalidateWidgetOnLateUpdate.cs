/*
 * Every LateUpdate, and once right away on enable, even in edit mode, invalidates this object's
 * widget and panel if present.
 */
using UnityEngine;

[ExecuteInEditMode]
public class InvalidateWidgetOnLateUpdate : MonoBehaviour
{
	UIWidget mWidget;
	UIPanel mPanel;

	void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		mPanel = GetComponent<UIPanel>();
		LateUpdate();
	}

	void LateUpdate()
	{
		if (mWidget != null)
		{
			mWidget.Invalidate(true);
		}
		if (mPanel != null)
		{
			mPanel.Invalidate(true);
		}
	}
}
