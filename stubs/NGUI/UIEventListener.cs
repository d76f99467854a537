// Stand-in for NGUI's UIEventListener: runs the delegates set on it when its object gets NGUI's event messages.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);

    public object parameter;
    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VoidDelegate onDragStart;
    public VectorDelegate onDrag;
    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;
    /// <summary>
    /// NGUI also has an onKey delegate for OnKey messages; this stub has none, so key messages run
    /// nothing here.
    /// </summary>
    public BoolDelegate onTooltip;

    private void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
    private void OnClick() { if (onClick != null) onClick(gameObject); }
    private void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
    private void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
    private void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    private void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
    private void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
    private void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
    private void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    private void OnDragOver() { if (onDragOver != null) onDragOver(gameObject); }
    private void OnDragOut() { if (onDragOut != null) onDragOut(gameObject); }
    private void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
    private void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
    private void OnTooltip(bool show) { if (onTooltip != null) onTooltip(gameObject, show); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
