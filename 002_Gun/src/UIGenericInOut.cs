using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Intro and outro of a menu view: the view fades in whenever it is switched on and fades out
/// before it is switched off by Hide. Views coming in through a Hide wait for the outro to end.
/// </summary>
public class UIGenericInOut : MonoBehaviour
{
    public delegate void InOutDelegate(UIGenericInOut inOut);

    private enum State { Shown, Waiting, FadingIn, FadingOut }

    [SerializeField]
    private float fadeInDuration = 0.25f;

    [SerializeField]
    private float fadeOutDuration = 0.2f;

    private State state = State.Shown;
    private UIRect rect;
    private InOutDelegate onFadeInFinish;
    private readonly List<UIGenericInOut> incoming = new List<UIGenericInOut>();

    /// <summary>
    /// Called once the intro has ended; set while the view is already shown, it is called at once.
    /// </summary>
    public InOutDelegate OnFadeInFinish
    {
        get
        {
            return onFadeInFinish;
        }
        set
        {
            onFadeInFinish = value;
            if (value != null && state == State.Shown && gameObject.activeInHierarchy)
            {
                value(this);
            }
        }
    }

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

    private void OnEnable()
    {
        if (state != State.Waiting)
        {
            FadeIn();
        }
    }

    public void Hide(List<GameObject> viewsToShow)
    {
        incoming.Clear();
        if (viewsToShow != null)
        {
            foreach (GameObject view in viewsToShow)
            {
                UIGenericInOut inOut = view != null ? view.GetComponent<UIGenericInOut>() : null;
                if (inOut != null && inOut != this)
                {
                    inOut.Wait();
                    incoming.Add(inOut);
                }
            }
        }
        if (!gameObject.activeInHierarchy)
        {
            FinishFadeOut();
            return;
        }
        state = State.FadingOut;
    }

    private void Wait()
    {
        state = State.Waiting;
        if (Rect != null)
        {
            Rect.alpha = 0f;
        }
    }

    private void FadeIn()
    {
        state = State.FadingIn;
        if (Rect != null)
        {
            Rect.alpha = 0f;
        }
    }

    private void Update()
    {
        if (state == State.FadingIn)
        {
            if (Step(1f, fadeInDuration))
            {
                state = State.Shown;
                if (onFadeInFinish != null)
                {
                    onFadeInFinish(this);
                }
            }
        }
        else if (state == State.FadingOut && Step(0f, fadeOutDuration))
        {
            FinishFadeOut();
        }
    }

    private void FinishFadeOut()
    {
        state = State.Shown;
        gameObject.SetActive(false);
        foreach (UIGenericInOut inOut in incoming)
        {
            if (inOut != null && inOut.state == State.Waiting)
            {
                inOut.FadeIn();
            }
        }
        incoming.Clear();
    }

    /// <summary>
    /// Moves the alpha towards target; true when it is there.
    /// </summary>
    private bool Step(float target, float duration)
    {
        if (Rect == null || duration <= 0f)
        {
            if (Rect != null)
            {
                Rect.alpha = target;
            }
            return true;
        }
        Rect.alpha = Mathf.MoveTowards(Rect.alpha, target, Time.unscaledDeltaTime / duration);
        return Rect.alpha == target;
    }
}
