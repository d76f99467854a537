using UnityEngine;

/// <summary>
/// The menus' top bar fades in and out with ShowTopbar and HideTopbar. The state is static, so it
/// also holds for a bar that is loaded later.
/// </summary>
public class TopBarAlpha : MonoBehaviour
{
    [SerializeField]
    private float fadeDuration = 0.3f;

    private static bool visible = true;

    private UIRect rect;

    public static bool IsVisible
    {
        get
        {
            return visible;
        }
    }

    public static void ShowTopbar()
    {
        visible = true;
    }

    public static void HideTopbar()
    {
        visible = false;
    }

    private void Awake()
    {
        rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = visible ? 1f : 0f;
        }
    }

    private void Update()
    {
        if (rect == null)
        {
            return;
        }
        float target = visible ? 1f : 0f;
        rect.alpha = fadeDuration > 0f ? Mathf.MoveTowards(rect.alpha, target, Time.unscaledDeltaTime / fadeDuration) : target;
    }
}
