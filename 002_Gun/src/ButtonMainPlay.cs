/*
 * Routes the play button to a first-run path until the player has pressed it once, using a
 * persisted "playedFirstTime" flag. On enable, a set flag restores the button's normal component
 * and disables any message forwarder. An unset flag disables the normal component and points a
 * UIButtonMessageParam at Play on this component, which sets and saves the flag and resets the
 * score.
 */
using UnityEngine;
using UnityHelpers;
using Galnovia;

public class ButtonMainPlay : MonoBehaviour
{
    public MonoBehaviour originalComponent;

    public string sceneName = string.Empty;

    public ButtonMainPlay()
    {
    }

    private new void OnEnable()
    {
        if (IsPlayed())
        {
            originalComponent.enabled = true;
            // Only the enable-time state counts: after Play sets the flag, the forwarder keeps
            // calling Play until the object is enabled again.
            if (gameObject.GetComponent<UIButtonMessageParam>() != null)
            {
                gameObject.GetComponent<UIButtonMessageParam>().enabled = false;
            }
        }
        else
        {
            originalComponent.enabled = false;
            UIButtonMessageParam buttonMessageParam = gameObject.SafeComponent<UIButtonMessageParam>();

            buttonMessageParam.enabled = true;
            buttonMessageParam.target = gameObject;
            // The forwarder looks up this component by its runtime type name, so a subclass is
            // targeted under its own name.
            buttonMessageParam.componentName = GetType().Name;
            buttonMessageParam.functionName = "Play";
        }
    }

    public void Play()
    {
        SetPlayed();

        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.Reset(false);
        }
    }

    private void SetPlayed()
    {
        PersistentData.SetInt("playedFirstTime", 1);
        PersistentData.Save();
    }

    private bool IsPlayed()
    {
        // A missing key is treated as not yet played here, as long as GetInt returns zero or less
        // for it.
        return (PersistentData.GetInt("playedFirstTime") > 0);
    }
}
