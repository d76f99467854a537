using UnityEngine;

/// <summary>
/// Fades its widget or panel in on Show and out on Hide, switching the object off once it is fully
/// hidden. With hideAfter above zero it hides by itself that many seconds after being shown.
/// </summary>
public class UISmoothShowAndHide : MonoBehaviour
{
    [SerializeField]
    private float showDuration = 0.2f;

    [SerializeField]
    private float hideDuration = 0.5f;

    [SerializeField]
    private float hideAfter;

    private UIRect rect;
    private bool showing;
    private float shownTime;

    private UIRect Rect
    {
        get
        {
            if (rect == null)
            {
                rect = GetComponent<UIRect>();
            }
            return rect;
        }
    }

    public void Show()
    {
        // A fresh show starts from transparent only when the object was off.
        if (!gameObject.activeSelf)
        {
            if (Rect != null)
            {
                Rect.alpha = 0f;
            }
            gameObject.SetActive(true);
        }
        showing = true;
        shownTime = 0f;
    }

    public void Hide()
    {
        showing = false;
    }

    private void Update()
    {
        float alpha = Rect != null ? Rect.alpha : (showing ? 1f : 0f);
        if (showing)
        {
            alpha = Step(alpha, 1f, showDuration);
            shownTime += Time.deltaTime;
            if (hideAfter > 0f && shownTime >= hideAfter)
            {
                showing = false;
            }
        }
        else
        {
            alpha = Step(alpha, 0f, hideDuration);
            if (alpha <= 0f)
            {
                gameObject.SetActive(false);
            }
        }
        if (Rect != null)
        {
            Rect.alpha = alpha;
        }
    }

    private static float Step(float alpha, float target, float duration)
    {
        if (duration <= 0f)
        {
            return target;
        }
        return Mathf.MoveTowards(alpha, target, Time.deltaTime / duration);
    }
}
