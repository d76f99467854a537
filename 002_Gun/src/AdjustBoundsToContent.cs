/*
 * Resizes this object's UIWidget to the bounding box of the active widgets in content. The size is
 * recomputed on Start and on each Refresh call.
 */
using UnityEngine;

public class AdjustBoundsToContent : MonoBehaviour 
{
	public UIWidget[] content;

	private UIWidget widget;

	private void Start () 
	{
		Refresh();
	}

	public void Refresh()
	{
		widget = GetComponent<UIWidget>();

		Vector2 minPos = Vector2.one * Mathf.Infinity;
		Vector2 maxPos = Vector2.one * Mathf.NegativeInfinity;

		// Inside the loop, widget names the content item; the SetDimensions call below uses the
		// field fetched at the top of the method.
		foreach(UIWidget widget in content)
		{
            if (widget.gameObject.activeInHierarchy)
            {
                Vector3[] wSides = widget.GetSides(transform);
                for (int i = 0; i < wSides.Length; i++)
                {
                    wSides[i] += transform.position;
                }

                // Sides come as left, top, right and bottom, so 0 and 2 give the x extent and 3
                // and 1 give the y extent.
                if (wSides[0].x < minPos.x) minPos.x = wSides[0].x;
                if (wSides[3].y < minPos.y) minPos.y = wSides[3].y;
                if (wSides[2].x > maxPos.x) maxPos.x = wSides[2].x;
                if (wSides[1].y > maxPos.y) maxPos.y = wSides[1].y;
            }
		}

		widget.SetDimensions(Mathf.FloorToInt(maxPos.x - minPos.x), Mathf.FloorToInt(maxPos.y - minPos.y));
	}
}
