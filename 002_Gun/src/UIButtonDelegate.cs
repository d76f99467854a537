using UnityEngine;

/// <summary>
/// Click wrapper over an NGUI button: the OnClick message runs onClickHandler and OnDrag runs
/// onDragHandler, unless the component, the wrapper or the button on the same object is disabled.
/// </summary>
public class UIButtonDelegate : MonoBehaviour
{
    public delegate void UIDelegate();

    public UIDelegate onClickHandler;

    public UIDelegate onDragHandler;

    [SerializeField]
    private bool _isEnabled = true;

    /// <summary>
    /// Setting it also enables or disables the UIButton beside it, which shows the disabled look.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            UIButton button = GetComponent<UIButton>();
            return _isEnabled && (button == null || button.isEnabled);
        }
        set
        {
            _isEnabled = value;
            UIButton button = GetComponent<UIButton>();
            if (button != null)
            {
                button.isEnabled = value;
            }
        }
    }

    /// <summary>
    /// Acts as if the player clicked the button, so a disabled button ignores it too.
    /// </summary>
    public void ClickButton()
    {
        OnClick();
    }

    private void OnClick()
    {
        // Messages reach disabled components too, so the enabled flag is checked here.
        if (enabled && isEnabled && onClickHandler != null)
        {
            onClickHandler();
        }
    }

    private void OnDrag(Vector2 delta)
    {
        if (enabled && isEnabled && onDragHandler != null)
        {
            onDragHandler();
        }
    }
}
