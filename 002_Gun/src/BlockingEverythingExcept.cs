/*
 * Activates a blocker object and places a clickable collider exactly over the target's
 * BoxCollider. A click on it runs the optional callback, sends OnClick to the target, and then
 * deactivates every child of this object. BlockExcept must run before any click; HideAll undoes
 * it.
 */
using UnityEngine;
using System;
using UnityHelpers;
using Action = System.Action;

public class BlockingEverythingExcept : MonoSingleton<BlockingEverythingExcept> {
    public GameObject blocker;
    public BoxCollider clicker;
    public UIWidget clickerWidget;

    public void BlockExcept(GameObject target, Action onClickAction = null) {
        gameObject.SetActive(true);
        blocker.SetActive(true);
        clicker.gameObject.SetActive(true);

        BoxCollider col = target.GetComponentOnSelfOrInChilds<BoxCollider>();
        // The size is the collider size times its parent's local scale. For example, a collider
        // sized 100x40 under a parent scaled 0.5 gives a 50x20 widget.
        clickerWidget.SetDimensions(
                (int)(col.transform.parent.localScale.x * col.size.x),
                (int)(col.transform.parent.localScale.y * col.size.y));
        clicker.transform.position = col.transform.position;
        clicker.transform.localPosition += new Vector3(
                col.center.x * col.transform.parent.localScale.x,
                col.center.y * col.transform.parent.localScale.y,
                col.center.z * col.transform.parent.localScale.z);

        clicker.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = delegate {
            if (onClickAction != null) onClickAction();
            target.SendMessage("OnClick");
            HideAll();
        };
    }

    public void HideAll() {
        foreach (Transform child in gameObject.transform) {
            child.gameObject.SetActive(false);
        }
    }
}
