/*
 * Shows or hides every child object depending on whether gyro controls are selected. The state is
 * applied once on Start and again whenever the controls-type event reports a change.
 */
using UnityEngine;

public class EnableOnGyro : MonoBehaviour
{
    /// <summary>
    /// Last applied gyro state. Comparing it with the current preference lets events that change
    /// nothing be ignored.
    /// </summary>
    private bool lastIsGyro;
    public bool disableOnly = false;
    public bool enabledOnGyro = true;
	
	void Start ()
	{
        lastIsGyro = UserPreferences.currentControlsType == ControlsType.GYRO;
        UpdateObject(true);
        EvtBase<EvtDelegate>.Register("controlsTypeChanged", UpdateObjectOnEvent);
	}

    void OnDestroy()
	{
        EvtBase<EvtDelegate>.Unregister("controlsTypeChanged", UpdateObjectOnEvent);
    }

    void UpdateObjectOnEvent()
    {
        UpdateObject(false);
    }

    void UpdateObject(bool force = false)
    {
        if (force || lastIsGyro != (UserPreferences.currentControlsType == ControlsType.GYRO))
        {
            if (!force)
            {
                // This branch runs only when the state differs from the stored one, so flipping
                // the stored value matches the new setting.
                lastIsGyro = !lastIsGyro;
            }

            // Setting enabledOnGyro to false inverts the mapping, so children show only when gyro
            // is off.
            if (lastIsGyro)
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(enabledOnGyro);
                }
            }
            else
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(!enabledOnGyro);
                }
            }
        }
    }
}
