/*
 * Runs a radio-style choice between swipe and gyro controls, stored in
 * UserPreferences.currentControlsType, with a sensitivity group that is usable in swipe mode. Each
 * mode has an On and an Off object; SetRadioButton shows the On object of the current mode and the
 * Off object of the other. Clicking a visible Off object switches the mode, sends an analytics
 * event and refreshes the buttons. When the detected camera behaviour is not a gyro one,
 * UpdateToggle fades listed widgets, keeps the sensitivity group enabled and disables the
 * colliders of both gyro buttons.
 */
using System.Collections.Generic;
using UnityHelpers;
using UnityEngine;

public class ControlsSwitcher : MonoBehaviour
{
    public GameObject gyroBtnOn;
    public GameObject swipeBtnOn;
    public GameObject gyroBtnOff;
    public GameObject swipeBtnOff;

    public GameObject sensivityGroup;

	RadioObjectsGroup radioGroup;

    public List<UIWidget> fadeOnGyroUnavailable = new List<UIWidget>();

    void Awake()
    {
        // Click handlers are set only on the Off buttons, the ones visible for the unselected
        // mode. The analytics event is sent even if the mode was already selected.
        gyroBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
        {
            if (IsSwipe())
            { 
                SetGyro();
            }
            UpdateToggle();
            NotifyAnalytics();
            SetRadioButton();
        };

        swipeBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = delegate
        {
            if (!IsSwipe())
            { 
                SetSwipe();
            } 
            UpdateToggle();
            NotifyAnalytics();
            SetRadioButton();
        };
		
    }

    /// <summary>
    /// Start applies the stored mode, which sets the sensitivity group and the button states.
    /// </summary>
    void Start()
    {
        if (IsSwipe())
        {
            SetSwipe();
        } 
        else
        {
            SetGyro();
        }
    }

    void OnEnable()
    {
        // Only the buttons are refreshed here, not the sensitivity group.
        SetRadioButton();
    }

    void UpdateToggle()
    {
        // Detection runs first, because NotSet would otherwise fail the gyro test below and be
        // treated as no gyro.
        if (CameraController._cameraBehavior == CameraBehavior.NotSet)
        {
            CameraController.DetectBehavior(false);
        }


        if ((CameraController._cameraBehavior != CameraBehavior.IOSGyro) &&
            (CameraController._cameraBehavior != CameraBehavior.AndroidGyro))
        {
            foreach (UIWidget widget in fadeOnGyroUnavailable)
            {
                widget.alpha = 0.2f;
            }

            SetRadioButton();
            // This overrides SetGyro: SetGyro disables the group, then this call re-enables it
            // when no gyro is detected.
            SetSensitivityGroupEnabled(true);
            // Both gyro button states lose their colliders, so gyro cannot be chosen by a click.
            List<BoxCollider> colliders = gyroBtnOn.GetComponentSOnSelfOrInChilds<BoxCollider>();
            foreach (BoxCollider collider in colliders)
            {
                collider.enabled = false;
            }
            colliders = gyroBtnOff.GetComponentSOnSelfOrInChilds<BoxCollider>();
            foreach (BoxCollider collider in colliders)
            {
                collider.enabled = false;
            }
        }
    }

    void NotifyAnalytics()
    {
		// Dispatches the settings-change event under the fixed keys "gameControls" and
		// "user_change".
		Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "gameControls", "user_change");
    }

    void SetSwipe()
    {
        UserPreferences.currentControlsType = ControlsType.SWIPE;
        SetSensitivityGroupEnabled(true);
        UpdateToggle();

        SetRadioButton();
    }

    void SetGyro()
    {
        UserPreferences.currentControlsType = ControlsType.GYRO;
        SetSensitivityGroupEnabled(false);
        UpdateToggle();

        SetRadioButton();
    }

    bool IsSwipe()
    {
        return UserPreferences.currentControlsType == ControlsType.SWIPE;
    }

    void SetSensitivityGroupEnabled(bool value)
    {
        // With no group assigned, mode changes simply skip this step.
        if (sensivityGroup == null)
        {
            return;
        }

        UIWidget uiWidget = sensivityGroup.GetComponent<UIWidget>();
        if (uiWidget)
        {
            // The alpha is set only when the group's own object has a UIWidget; children are not
            // faded, though their colliders still change below.
            uiWidget.alpha = value ? 1f : 0.1f;
        }

        List<BoxCollider> colliders = sensivityGroup.GetComponentSOnSelfOrInChilds<BoxCollider>();
        int n = colliders.Count;
        for (int i = 0; i < n; ++i)
        {
            colliders[i].enabled = value;
        }
    }

    void SetRadioButton()
    {     
        // All four button objects must be assigned; if any is missing, none are changed.
        if (swipeBtnOn && swipeBtnOff && gyroBtnOn && gyroBtnOff)      
        {

            if (IsSwipe())
            {
                swipeBtnOn.SetActive(true);
                swipeBtnOff.SetActive(false);
                gyroBtnOn.SetActive(false);
                gyroBtnOff.SetActive(true);
            }
            else
            {
                swipeBtnOn.SetActive(false);
                swipeBtnOff.SetActive(true);
                gyroBtnOn.SetActive(true);
                gyroBtnOff.SetActive(false);
            }
        }
    }
}
