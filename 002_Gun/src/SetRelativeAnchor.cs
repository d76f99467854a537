/*
 * Scales a widget's anchor offsets by the anchor widget's size relative to a reference size. It
 * refreshes every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetRelativeAnchor : MonoBehaviour
{
    public UIWidget anchorWidget;
    public int left;
    public int right;
    public int bottom;
    public int top;
    public int widgetReferenceWidth;
    public int widgetReferenceHeight;
    private UIWidget widget;

    void Start ()
    {
        widget = GetComponent<UIWidget>();
        Refresh();
	}

    void Update()
    {
        Refresh();
    }

    public void Refresh()
    {
        if (anchorWidget != null)
        {
            // Example: anchor width 1600 with reference 800 gives an x ratio of 2, so left 10
            // becomes 20.
            Vector2 aspectRatio = new Vector2((float)anchorWidget.width / widgetReferenceWidth, (float)anchorWidget.height / widgetReferenceHeight);
            widget.bottomAnchor.absolute = (int)(bottom * aspectRatio.y);
            widget.topAnchor.absolute = (int)(top * aspectRatio.y);
            widget.leftAnchor.absolute = (int)(left * aspectRatio.x);
            // The int casts truncate, so 7 × 1.5 gives 10.
            widget.rightAnchor.absolute = (int)(right * aspectRatio.x);
        }
    }
}
