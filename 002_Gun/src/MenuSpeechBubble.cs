/*
 * Sizes and places a text bubble around a pointer sprite for one of eight pointer directions, then
 * plays its animation. Show resets the bubble, picks the left or right pointer sprite and fits the
 * background to the upper-cased label plus a margin. It then scales the pointer by the
 * label-to-background ratio and moves the bubble-with-text object so the background sits on the
 * correct side of the pointer.
 */
using UnityEngine;
using System;

public class MenuSpeechBubble : MonoBehaviour {
    /// <summary>
    /// Padding in widget pixels added on each side of the label, so the background ends up 70
    /// larger than the label in each dimension.
    /// </summary>
    private const int BUBBLE_MARGIN = 35;
    /// <summary>
    /// Fraction of the background's width or height kept between the pointer and the nearest bubble
    /// corner.
    /// </summary>
    private static float POINTER_PERCENT_OFFSET = 0.1f;

    [SerializeField]
    private UISprite bubblePointerLeft;
    [SerializeField]
    private UISprite bubblePointerRight;
    [SerializeField]
    private UISprite bubbleBckg;
    [SerializeField]
    private GameObject bubbleWithText;
    [SerializeField]
    private UILabelExt uiLabel;
    [SerializeField]
    private Animation _Animation;

    public enum BubblePointerDirection { bottomRight, bottomLeft, topLeft, topRight, leftTop, leftBottom, rightTop, rightBottom }

    /// <summary>
    /// Stops and rewinds the animation and clears rotation and scale. MakePixelPerfect then returns
    /// the sprites to their native sizes, so the pointer scaling in Show starts from the same base
    /// on every call.
    /// </summary>
    void ResetBubble() {
        _Animation.Stop();
        _Animation.Rewind();
        Quaternion rot = Quaternion.Euler(Vector3.zero);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localRotation = rot;
        bubblePointerRight.transform.localRotation = rot;
        bubblePointerLeft.transform.localRotation = rot;
        bubblePointerRight.MakePixelPerfect();
        bubblePointerLeft.MakePixelPerfect();
        bubbleBckg.MakePixelPerfect();
        bubbleWithText.transform.position = Vector3.zero;
    }

    public void Show(string label, BubblePointerDirection alignment) {
        gameObject.SetActive(true);
        ResetBubble();

        // Four directions use the right pointer sprite and the other four the left one; only the
        // chosen sprite stays active.
        UISprite bp;
        if (alignment == BubblePointerDirection.bottomRight ||
            alignment == BubblePointerDirection.leftBottom ||
            alignment == BubblePointerDirection.rightTop ||
            alignment == BubblePointerDirection.topLeft) {

            bp = bubblePointerRight;
            bubblePointerRight.gameObject.SetActive(true);
            bubblePointerLeft.gameObject.SetActive(false);
        } else {
            bp = bubblePointerLeft;
            bubblePointerLeft.gameObject.SetActive(true);
            bubblePointerRight.gameObject.SetActive(false);
        }

        uiLabel.text = label.ToUpper();
        // Ratio of the label to the background as it was before resizing. For example, a 200x60
        // label on a 400x120 background gives 0.5 both ways.
        var scale = new Vector2((float)uiLabel.width / (float)bubbleBckg.width,
            (float)uiLabel.height / (float)bubbleBckg.height);
        bubbleBckg.width = uiLabel.width + 2 * BUBBLE_MARGIN;
        bubbleBckg.height = uiLabel.height + 2 * BUBBLE_MARGIN;

        // The four left/right directions scale the pointer by the width ratio and the rest by the
        // height ratio. A 40x30 pointer with scale.x 0.5 becomes 20x15.
        if (alignment == BubblePointerDirection.leftTop ||
            alignment == BubblePointerDirection.leftBottom ||
            alignment == BubblePointerDirection.rightBottom ||
            alignment == BubblePointerDirection.rightTop) {

            bp.width = (int)(bp.width * scale.x);
            bp.height = (int)(bp.height * scale.x);
        } else {
            bp.width = (int)(bp.width * scale.y);
            bp.height = (int)(bp.height * scale.y);
        }

        // World-space bounds taken after resizing; every offset below is in these units, starting
        // from the pointer's own position.
        Bounds bubbleBackgroundBounds = NGUIMath.CalculateAbsoluteWidgetBounds(bubbleBckg.transform);
        Bounds bubblePointerBounds = NGUIMath.CalculateAbsoluteWidgetBounds(bp.transform);

        Vector3 position = bp.transform.position;
        var eRot = Vector3.zero;
        // For bottomRight the bubble moves up by the pointer height plus half the background
        // height, less a small constant times scale.y. It also moves left by 0.4 of its width: a
        // width of 2 shifts it 1 - 0.2 = 0.8, leaving the pointer 10% in from the right edge.
        if (alignment == BubblePointerDirection.bottomRight) {
            position.y += (bubblePointerBounds.size.y + bubbleBackgroundBounds.extents.y - 0.053f * scale.y);
            position.x -= (bubbleBackgroundBounds.extents.x - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.x);
        } else if (alignment == BubblePointerDirection.bottomLeft) {
            position.y += (bubblePointerBounds.size.y + bubbleBackgroundBounds.extents.y - 0.06f * scale.y);
            position.x += (bubbleBackgroundBounds.extents.x - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.x);
        }

        // Side directions rotate the pointer 270 or 90 degrees. They shift the bubble horizontally
        // by half its width plus the pointer's unrotated height, and vertically by 0.4 of its
        // height.
        if (alignment == BubblePointerDirection.leftBottom) {
            eRot.z = 270;
            position.y += (bubbleBackgroundBounds.extents.y - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.y);
            position.x += (bubbleBackgroundBounds.extents.x + bubblePointerBounds.size.y - 0.05f * scale.x);
        } else if (alignment == BubblePointerDirection.leftTop) {
            eRot.z = 270;
            position.y -= (bubbleBackgroundBounds.extents.y - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.y);
            position.x += (bubbleBackgroundBounds.extents.x + bubblePointerBounds.size.y - 0.05f * scale.x);
        }
        if (alignment == BubblePointerDirection.rightBottom) {
            eRot.z = 90;
            position.y += (bubbleBackgroundBounds.extents.y - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.y);
            position.x -= (bubbleBackgroundBounds.extents.x + bubblePointerBounds.size.y - 0.035f * scale.x);
        } else if (alignment == BubblePointerDirection.rightTop) {
            eRot.z = 90;
            position.y -= (bubbleBackgroundBounds.extents.y - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.y);
            position.x -= (bubbleBackgroundBounds.extents.x + bubblePointerBounds.size.y - 0.035f * scale.x);
        }

        // Top directions turn the pointer 180 degrees and move the bubble down rather than up.
        if (alignment == BubblePointerDirection.topLeft) {
            eRot.z = 180;
            position.y -= (bubblePointerBounds.size.y + bubbleBackgroundBounds.extents.y - 0.065f * scale.y);
            position.x += (bubbleBackgroundBounds.extents.x - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.x);
        } else if (alignment == BubblePointerDirection.topRight) {
            eRot.z = 180;
            position.y -= (bubblePointerBounds.size.y + bubbleBackgroundBounds.extents.y - 0.055f * scale.y);
            position.x -= (bubbleBackgroundBounds.extents.x - POINTER_PERCENT_OFFSET * bubbleBackgroundBounds.size.x);
        }

        bp.transform.localRotation = Quaternion.Euler(eRot);

        bubbleWithText.transform.position = position;
        ShowAnim();
    }

    public void ShowAnim() {
        _Animation.Play();
    }

    public void Hide() {
        gameObject.SetActive(false);
        ResetBubble();
    }

    /// <summary>
    /// Returns the union of the world corners of every enabled UIWidget under trans, including
    /// inactive children. Returns a zero-size box at trans when it has no widgets, and at the
    /// origin when trans is null.
    /// </summary>
    private Bounds CalculateAbsoluteWidgetBounds(Transform trans) {
        if (trans != null) {
            UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(true);

            if (widgets.Length == 0)
                return new Bounds(trans.position, Vector3.zero);

            // Bounds start inverted so the first corner seen sets both ends; if every widget is
            // disabled they stay at the float extremes.
            Vector3 mMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 mMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0, imax = widgets.Length; i < imax; ++i) {
                UIWidget w = widgets[i];
                if (!w.enabled) continue;

                Vector3[] corners = w.worldCorners;

                for (int j = 0; j < 4; ++j) {
                    mMax = Vector3.Max(corners[j], mMax);
                    mMin = Vector3.Min(corners[j], mMin);
                }
            }

            Bounds bounds = new Bounds(mMin, Vector3.zero);
            bounds.Encapsulate(mMax);
            return bounds;
        }
        return new Bounds(Vector3.zero, Vector3.zero);
    }
}
