/*
 * At Awake, adds an AndroidCameraController to this same GameObject, copies the inspector-set
 * fields onto it, then removes this component. Its only job is to hand those settings over to the
 * real controller. The constant defaultDuration is not copied; only currentDuration is.
 */
using UnityEngine;

public class CameraControllerInitializer : MonoBehaviour
{
    public bool currentlyNavigating;
    public bool stopAfterNavigation;
    public bool playerDead;
    public float baseRotationX;
    public float baseRotationZ;
    
    public const float defaultDuration = 2.5f;

    public UISmoothShowAndHide waitNotification;
    public GameObject PlayerBody;

    public bool playerRotationEnabled = true;
    public GameObject playerWeapon;
    public PlayerWeapon playerWeaponComponent;

    public float baseRotationY = 200.0f;
    public float rotationYRange = 70.0f;
    public float currentDuration = 2.5f;
    public float sensitivity = 1.0f;

    private void Awake()
    {   
        {
            // The Android variant is added with no platform check. Each of the following
            // assignments overwrites the new component's field before any of its own Start runs.
            CameraController controller = gameObject.AddComponent<AndroidCameraController>();

            controller.playerRotationEnabled = playerRotationEnabled;
            controller.currentlyNavigating = currentlyNavigating;
            controller.stopAfterNavigation = stopAfterNavigation;
            controller.playerDead = playerDead;
            // The Y rotation is assigned before X and Z. Each axis is set separately on the
            // controller's baseRotation, so the three values need no particular order.
            controller.baseRotation.y = baseRotationY;
            controller.rotationYRange = rotationYRange;
            controller.baseRotation.x = baseRotationX;
            controller.baseRotation.z = baseRotationZ;

            controller.playerWeapon = playerWeapon;
            controller.playerWeaponComponent = playerWeaponComponent;
            controller.waitNotification = waitNotification;
            controller.currentDuration = currentDuration;
            controller.sensitivity = sensitivity;
            controller.PlayerBody = PlayerBody;
        }
        // Destroy(this) removes only this component, not the GameObject, so the added controller
        // stays and keeps running.
        Destroy(this);
    }
}
