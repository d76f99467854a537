/*
 * Flips the game's control scheme between swipe and gyro, stored in
 * UserPreferences.currentControlsType. Awake and OnEnable reapply the stored mode, and a click
 * switches to the other one. SetSwipe and SetGyro hide one object group and show the other, then
 * call UpdateToggle. UpdateToggle makes the Toggle show the mode and, when the detected camera
 * behaviour is neither iOS nor Android gyro, dims some widgets to half opacity and disables their
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlsSwitchButton : MonoBehaviour
{
    public List<GameObject> gyroSpecificObjects = new List<GameObject>();
    public List<GameObject> swipeSpecificObjects = new List<GameObject>();

    public List<UIWidget> fadeOnTutorial = new List<UIWidget>();
    public List<BoxCollider> disableOnTutorial = new List<BoxCollider>();

    public List<UIWidget> fadeOnGyroUnavailable = new List<UIWidget>();
    public List<BoxCollider> disableOnGyroUnavailable = new List<BoxCollider>();



    /// <summary>
    /// UpdateToggle has already run inside SetSwipe or SetGyro, so this call repeats it.
    /// </summary>
    void Awake()
    {
        if (IsSwipe())
        {
            SetSwipe();
        } 
        else
        {
            SetGyro();
        }
        UpdateToggle();
    }

    /// <summary>
    /// Each time the object is enabled, the stored mode is applied again, so the visible group
    /// matches the preference.
    /// </summary>
    void OnEnable()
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

    void OnClick()
    {
        if (IsSwipe())
        {
            SetGyro();
        }
        else
        {
            SetSwipe();
        }
        UpdateToggle();
    }

    void UpdateToggle()
    {
        // Toggle On means gyro mode.
        gameObject.GetComponent<Toggle>().On = !IsSwipe();

        // The camera behaviour may not be detected yet. Detection must run first, or NotSet would
        // count as "no gyro" and dim the controls.
        if (CameraController._cameraBehavior == CameraBehavior.NotSet)
        {
            CameraController.DetectBehavior(false);
        }

        if ((CameraController._cameraBehavior != CameraBehavior.IOSGyro) &&
            (CameraController._cameraBehavior != CameraBehavior.AndroidGyro))
        {
            // Nothing in this class restores the alpha or the colliders, so they stay dimmed and
            // disabled once gyro is found to be missing.
            foreach (UIWidget widget in fadeOnGyroUnavailable)
            {
                widget.alpha = 0.5f;
            }
            foreach (BoxCollider collider in disableOnGyroUnavailable)
            {
                collider.enabled = false;
            }
            
        }
    }

    void SetSwipe()
    {  
        DDebug.Log("Set swipe", LogTags.defaultTag);
        UserPreferences.currentControlsType = ControlsType.SWIPE;
        foreach (GameObject obj in gyroSpecificObjects)
        {
            // An object with a UIPanel stays active and only its panel is switched off; other
            // objects are deactivated.
            UIPanel panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = false;
                continue;
            }
            obj.SetActive(false);
        }
        foreach (GameObject obj in swipeSpecificObjects)
        {
            UIPanel panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = true;
                continue;
            }
            obj.SetActive(true);
        }
        UpdateToggle();
    }

    void SetGyro()
    {
        DDebug.Log("Set gyro", LogTags.defaultTag);
        UserPreferences.currentControlsType = ControlsType.GYRO;
        foreach (GameObject obj in swipeSpecificObjects)
        {
            UIPanel panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = false;
                continue;
            }
            obj.SetActive(false);
        }
        // The gyro group is shown after the swipe group is hidden, the reverse of SetSwipe's
        // order.
        foreach (GameObject obj in gyroSpecificObjects)
        {
            UIPanel panel = obj.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.enabled = true;
                continue;
            }
            obj.SetActive(true);
        }
        UpdateToggle();
    }

    bool IsSwipe()
    {
        // Logs the result on each call, and all mode changes call this several times.
        DDebug.Log("Is swipe " + (UserPreferences.currentControlsType == ControlsType.SWIPE), LogTags.defaultTag);
        return UserPreferences.currentControlsType == ControlsType.SWIPE;
    }
}
