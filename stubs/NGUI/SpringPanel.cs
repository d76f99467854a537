// Stand-in for NGUI's SpringPanel: while enabled, springs its panel's local position towards target (moving the clip
// offset with it) and switches itself off on arrival.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public static SpringPanel current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    private void Update()
    {
        UIPanel panel = GetComponent<UIPanel>();
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Mathf.Min(Time.unscaledDeltaTime, 1f)));
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;
        // Unlike NGUI, no scroll view's scrollbars are updated after the move.
        if (panel != null)
        {
            Vector2 co = panel.clipOffset;
            co.x -= after.x - before.x;
            co.y -= after.y - before.y;
            panel.clipOffset = co;
        }
        if (done && onFinished != null)
        {
            current = this;
            onFinished();
            current = null;
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
