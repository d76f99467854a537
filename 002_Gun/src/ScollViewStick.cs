/*
 * Snaps a horizontal NGUI scroll view to pages of `width` units when a drag ends. It also sets the
 * panel's clip width to the screen width once, in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UIScrollView))]
public class ScollViewStick : MonoBehaviour
{

    UIScrollView scrollView;
    UIPanel panel;
    SpringPanel springPanel;
    public float width = 850.0f;

    void Awake()
    {
        scrollView = GetComponent<UIScrollView>();
        panel = GetComponent<UIPanel>();
        springPanel = GetComponent<SpringPanel>();

        Vector4 clipRegion = panel.baseClipRegion;
        clipRegion.z = Screen.width;
        panel.baseClipRegion = clipRegion;


        scrollView.onDragFinished += DragFinished;
    }


    void Update()
    {

    }

    void DragFinished()
    {
        if (enabled)
        {
            // Example: clipOffset.x 1300 and width 850 give -1.53, which rounds to -2, so the
            // target is -1700.
            springPanel.target.x = Mathf.RoundToInt(-panel.clipOffset.x / width) * width;
            springPanel.enabled = true;
        }
    }
}
