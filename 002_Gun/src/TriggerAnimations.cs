using Galnovia.AnimEngine;
using UnityEngine;

/// <summary>
/// Plays a set of UI animations on Trigger, and on a click of its object while play-on-click is on.
/// </summary>
public class TriggerAnimations : MonoBehaviour
{
    [SerializeField]
    private UIAnimation[] animations = new UIAnimation[0];

    [SerializeField]
    private bool playOnClick = true;

    public void EnablePlayOnClick(bool enable)
    {
        playOnClick = enable;
    }

    public void Trigger()
    {
        foreach (UIAnimation animation in animations)
        {
            if (animation != null && animation.gameObject.activeInHierarchy)
            {
                animation.Play();
            }
        }
    }

    private void OnClick()
    {
        if (playOnClick)
        {
            Trigger();
        }
    }
}
