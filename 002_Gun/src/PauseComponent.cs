/*
 * Disables an assigned Animation or MonoBehaviour when PlayerManager reports a pause and
 * re-enables it on resume, acting only when the pause state changes.
 */
using UnityHelpers;
using UnityEngine;

public class PauseComponent : MonoBehaviour
{
    public Component component;

    /// <summary>
    /// Starts false, so if the game is already paused on the first frame the component is disabled
    /// then.
    /// </summary>
    private bool wasPaused;

    private void Update()
    {
        bool currentPausedState = PlayerManager.instance.paused;

        if(currentPausedState && !wasPaused)
        {
            SetComponentEnabled(false);
        }
        else if(!currentPausedState && wasPaused)
        {
            SetComponentEnabled(true);
        }

        // Because only changes are acted on, other code that re-enables the component during a
        // pause is not overridden.
        wasPaused = currentPausedState;
    }

    private void SetComponentEnabled(bool enabled)
    {
        if (component != null)
        {
            // Other component types are left unchanged.
            if(component is Animation)
            {
                (component as Animation).enabled = enabled;
            }
            else if(component is MonoBehaviour)
            {
                (component as MonoBehaviour).enabled = enabled;
            }
        }
    }
}
