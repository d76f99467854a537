/*
 * Caches the sibling UIWidget in Awake, and each time the component is enabled, clears that
 * widget's anchor after a 0.2-second delay.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class DisableWidgetAnchorOnEnable : MonoBehaviour
{
    UIWidget widget;

    void Awake()
    {
        widget = GetComponent<UIWidget>();
    }

    void OnEnable()
    {
        UnityHelpers.Delayed.Call(0.2f, delegate
        {
            widget.SetAnchor(null);
        });
    }
}
