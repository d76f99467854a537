using UnityEngine;

/// <summary>
/// The game's named UI colours. As a component it paints the widget on its object with one of
/// them, and lets code recolour it (a button's normal colour follows).
/// </summary>
public class PredefinedColor : MonoBehaviour
{
    public enum COLOR
    {
        WHITE_GLOW_COLOR,
        YELLOW,
        SPECIAL_YELLOW,
        ORANGE,
        GREEN,
        GREEN_TEXT,
        RED,
        NAVI_BUTTONS,
        MISSION_BAR_FRGD,
        MISSION_BUTTON_LABEL,
        MISSION_BUTTON_TEXT,
        STEP_INACTIVE
    }

    [SerializeField]
    private COLOR color = COLOR.GREEN;

    public static Color GetColor(COLOR color)
    {
        switch (color)
        {
        case COLOR.YELLOW:
            return new Color32(231, 176, 8, 255);
        case COLOR.SPECIAL_YELLOW:
            return new Color32(255, 210, 3, 255);
        case COLOR.ORANGE:
            return new Color32(246, 123, 1, 255);
        case COLOR.GREEN:
            return new Color32(98, 176, 30, 255);
        case COLOR.GREEN_TEXT:
            return new Color32(150, 225, 60, 255);
        case COLOR.RED:
            return new Color32(214, 42, 28, 255);
        case COLOR.NAVI_BUTTONS:
            return new Color32(38, 122, 190, 255);
        case COLOR.MISSION_BAR_FRGD:
            return new Color32(245, 196, 1, 255);
        case COLOR.MISSION_BUTTON_LABEL:
            return new Color32(84, 84, 84, 255);
        case COLOR.MISSION_BUTTON_TEXT:
            return new Color32(165, 165, 165, 255);
        case COLOR.STEP_INACTIVE:
            return new Color32(70, 70, 70, 255);
        default:
            return Color.white;
        }
    }

    private void Awake()
    {
        SetColor(GetColor(color));
    }

    public Color GetCurrentColor()
    {
        UIWidget widget = GetComponent<UIWidget>();
        return widget != null ? widget.color : GetColor(color);
    }

    public void SetColor(Color newColor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = newColor;
        }
        // A button tints its widget back to its default colour on hover-out, so that follows too.
        UIButtonColor button = GetComponent<UIButtonColor>();
        if (button != null)
        {
            button.defaultColor = newColor;
        }
    }
}
