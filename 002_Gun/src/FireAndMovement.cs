/*
 * Drives two floating on-screen sticks: movement follows touches on the left half of the screen
 * and fire follows touches on the right half. A tap or drag moves the matching button under the
 * finger and arms a frame cooldown. Update counts that cooldown down only on frames with no touch
 * on the button's half. Once it reaches zero, the button glides back to the home position captured
 * in Start.
 */
using UnityEngine;

public class FireAndMovement : MonoBehaviour
{
    [SerializeField]
    private UIButtonDelegate fireDelegate;
    [SerializeField]
    private UIButtonDelegate movementDelegate;
    [SerializeField]
    private GameObject fireButton;
    [SerializeField]
    private GameObject movementButton;
    [SerializeField]
    private Camera uiCamera;

    /// <summary>
    /// Used as the z depth for ScreenToWorldPoint, so the button is placed this far in front of the
    /// UI camera.
    /// </summary>
    private const float _BUTTON_SIZE = 2f;
    UIWidget movementWidget;
    UIWidget fireWidget;
    /// <summary>
    /// Frames left before a button starts drifting home. Taps and drags set it to _MAX_COOLDOWN, so
    /// a button stays put for two untouched frames after the finger lifts.
    /// </summary>
    int movementCooldown = 0;
    int fireCooldown = 0;
    Vector3 fireStartPos;
    Vector3 movementStartPos;
    const int _MAX_COOLDOWN = 2;

    private void Awake()
    {
        fireDelegate.onClickHandler += OnFire;
        fireDelegate.onDragHandler += OnDragFire;
        movementDelegate.onClickHandler += OnMovement;
        movementDelegate.onDragHandler += OnDragMovement;
        movementWidget = movementButton.GetComponent<UIWidget>();
        fireWidget = fireButton.GetComponent<UIWidget>();
    }

    private void Start()
    {
        fireStartPos = fireButton.transform.position;
        movementStartPos = movementButton.transform.position;
    }

    private void Update()
    {
        // The movement button is hidden with gyro controls, where moving the device aims.
        movementWidget.alpha = UserPreferences.currentControlsType != ControlsType.GYRO ? 1f : 0f;

        // While no cooldown remains, the button moves toward its home position at 4 world units
        // per second rather than snapping back.
        if (movementCooldown > 0)
        {
            if (Input.touchCount > 0)
            {
                // Any touch on the left half holds the cooldown. Touches only on the right half,
                // or no touches at all, let it count down.
                bool movementCancel = true;
                foreach (Touch touch in Input.touches)
                {
                    var pos = touch.position;
                    if (pos.x < Screen.width / 2f)
                    {
                        movementCancel = false;
                    }
                }
                if (movementCancel)
                    movementCooldown--;
            }
            else
            {
                movementCooldown--;
            }
        }
        else 
            movementButton.transform.position = Vector3.MoveTowards(movementButton.transform.position, movementStartPos, Time.deltaTime *4);

        // Mirrors the movement branch for the right half of the screen.
        if (fireCooldown > 0)
        {
            if (Input.touchCount > 0)
            {
                bool fireCancel = true;
                foreach (Touch touch in Input.touches)
                {
                    var pos = touch.position;
                    if (pos.x > Screen.width / 2f)
                    {
                        fireCancel = false;
                    }
                }
                if (fireCancel)
                    fireCooldown--;
            }
            else
            {
                fireCooldown--;
            }
        }
        else 
            fireButton.transform.position = Vector3.MoveTowards(fireButton.transform.position, fireStartPos, Time.deltaTime * 4);
    }

    private void OnDestroy()
    {
        fireDelegate.onClickHandler -= OnFire;
        fireDelegate.onDragHandler -= OnDragFire;
        movementDelegate.onClickHandler -= OnMovement;
        movementDelegate.onDragHandler -= OnDragMovement;
    }

    void OnFire()
    {
        // Each right-half touch moves the button, so with several such touches the last one in the
        // list wins.
        foreach (Touch touch in Input.touches)
        {
            var pos = touch.position;
            if (pos.x > Screen.width / 2f)
            {
                fireWidget.alpha = 1;
                fireCooldown = _MAX_COOLDOWN;
                Vector3 fingerPos = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, _BUTTON_SIZE));
                fireButton.transform.position = fingerPos;
            }
        }
    }

    void OnDragFire()
    {
        foreach (Touch touch in Input.touches)
        {
            var pos = touch.position;
            if (pos.x > Screen.width / 2f)
            {
                // Only ever raises the cooldown and alpha, so a drag refreshes the button without
                // lowering either.
                if (fireCooldown < _MAX_COOLDOWN)
                    fireCooldown = _MAX_COOLDOWN;
                if (fireWidget.alpha  <1)
                    fireWidget.alpha = 1;
                Vector3 fingerPos = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, _BUTTON_SIZE));
                fireButton.transform.position = fingerPos;
            }
        }
    }

    void OnMovement()
    {
        foreach (Touch touch in Input.touches)
        {
            var pos = touch.position;
            if (pos.x < Screen.width / 2f)
            {
                // Update overwrites this alpha every frame, so under gyro controls the movement
                // button stays hidden anyway.
                movementWidget.alpha = 1;
                movementCooldown = _MAX_COOLDOWN;
                Vector3 fingerPos = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, _BUTTON_SIZE));
                movementButton.transform.position = fingerPos;
            }
        }
    }

    void OnDragMovement()
    {
        foreach (Touch touch in Input.touches)
        {
            var pos = touch.position;
            if (pos.x < Screen.width / 2f)
            {
                if (movementCooldown < _MAX_COOLDOWN)
                    movementCooldown = _MAX_COOLDOWN;
                if (movementWidget.alpha < 1)
                    movementWidget.alpha = 1;
                Vector3 fingerPos = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, _BUTTON_SIZE));
                movementButton.transform.position = fingerPos;
            }
        }
    }
}
