/*
 * Shows a notice panel by activating it and fading its UIPanel in from 0 to 1 alpha over 0.25
 * seconds. It wires the assigned button so that a click fades the panel back out and then
 * deactivates it. Without a UIPanel, showing and hiding are plain activation toggles with no fade.
 */
using UnityEngine;
using UnityHelpers;

public class AlreadyUsedPopup : MonoBehaviour
{
    public GameObject button = null;

    private UIPanel panel;

    public AlreadyUsedPopup()
    {
    }

    private void Awake()
    {
        panel = GetComponent<UIPanel>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // On a false result the panel is switched off again before any fade starts.
        if (!UpdateView())
        {
            gameObject.SetActive(false);
            return;
        }

        if (panel)
        {
            panel.alpha = 0;

            UnityHelpers.FadeUIPanelTo fadeTo = new UnityHelpers.FadeUIPanelTo(1f, 0.25f);
            fadeTo.Start(gameObject);
        }
    }

    public void Hide()
    {
        if (panel)
        {
            // Starting from full alpha means a Hide during a running fade-in jumps to opaque
            // before fading out.
            panel.alpha = 1;

            UnityHelpers.FadeUIPanelTo fadeTo = new UnityHelpers.FadeUIPanelTo(0, 0.25f);
            UnityHelpers.Call callback = new UnityHelpers.Call(delegate ()
            {
                gameObject.SetActive(false);
            });
            UnityHelpers.Sequence sequence = new UnityHelpers.Sequence(fadeTo, callback);
            sequence.Start(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private bool UpdateView()
    {
        // Assigning, not adding, the handler means repeated Show calls leave one click handler on
        // the button.
        button.SafeComponent<UIButtonDelegate>().onClickHandler = OnClick;
        return true;
    }

    private void OnClick()
    {
        Hide();
    }
}
