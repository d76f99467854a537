/*
 * Flies this object toward an enemy as a slow-motion kill camera. Start waits one frame so a
 * cancel event can stop it, then records distances, pauses enemies and player effects, and queues
 * distance-triggered actions. Update moves the object toward the enemy at unscaled speed until it
 * is within stopCameraDistance, eases Time.timeScale toward timeScaleTarget, and fires each queued
 * action once when the remaining distance drops below that action's threshold. The cancel event
 * restores timeScale when the animation is running and destroys the object; the static isAnimating
 * flag marks the sequence as running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UberEpicGrenade : MonoBehaviour
{
    /// <summary>
    /// A step that Update fires when the distance to the enemy's starting position falls below
    /// distanceToEnemy; executed stops it from firing a second time.
    /// </summary>
    abstract class CameraAction
    {
        public float distanceToEnemy;
        public bool executed;
        public abstract void Execute(UberEpicGrenade bullet);
    }

    /// <summary>
    /// Does not set Time.timeScale directly; it only changes the target and speed that Update eases
    /// toward.
    /// </summary>
    class ChangeTimeScale : CameraAction
    {
        float targetTimeScale;
        float changingSpeed;

        public ChangeTimeScale(float distanceToEnemy, float targetTimeScale, float changingSpeed)
        {
            this.distanceToEnemy = distanceToEnemy;
            this.targetTimeScale = targetTimeScale;
            this.changingSpeed = changingSpeed;
        }

        public override void Execute(UberEpicGrenade bullet)
        {
            bullet.timeScaleTarget = targetTimeScale;
            bullet.timeScaleChangingSpeed = changingSpeed;
        }
    }

    /// <summary>
    /// Runs an arbitrary callback when the trigger distance is reached.
    /// </summary>
    class CallDelegate : CameraAction
    {
        System.Action action;

        public CallDelegate(float distanceToEnemy, System.Action action)
        {
            this.distanceToEnemy = distanceToEnemy;
            this.action = action;
        }

        public override void Execute(UberEpicGrenade bullet)
        {
            action.Invoke();
        }
    }

    /// <summary>
    /// Static, so it is shared by all instances; it is true from the end of Start's first frame
    /// until the final action runs or the animation is cancelled.
    /// </summary>
    public static bool isAnimating = false;

    public AnimationCurve cameraPositionX;
    public AnimationCurve cameraPositionY;
    public AnimationCurve cameraPositionZ;

    /// <summary>
    /// Must be set before Start runs; it is used only for the initial distance that sizes
    /// stopCameraDistance.
    /// </summary>
    [HideInInspector]
    public Vector3 grenadePosition;

    bool cancel = false;
    bool update = false;
    private bool particlesCreated = false;

    [HideInInspector]
    public float timeScaleTarget;
    [HideInInspector]
    public float timeScaleChangingSpeed;

    float timeElapsed = 0f;
    float timeElapsedUnscaled = 0f;

    /// <summary>
    /// Must be assigned before Start runs, because Start reads enemy.position without a null check.
    /// </summary>
    [HideInInspector]
    public Transform enemy;

    int currentAction = 0;
    List<CameraAction> actions;

    public SmoothCameraMove cameraMove;

    float distanceToTarget;

    Vector3 enemyStartingPosition;

    float stopCameraDistance;

    Camera[] cameras;

    void Awake()
    {
        timeElapsed = 0f;
        timeElapsedUnscaled = 0f;
        currentAction = 0;

        particlesCreated = false;

        actions = new List<CameraAction>();

        EvtBase<EvtDelegate>.Register("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate>.Unregister("CameraAnimations.DisableFinalKillCam", OnCancelAnim);
    }

    /// <summary>
    /// stopCameraDistance is 3 plus the grenade-to-enemy distance clamped to [3, 4.5]. For example,
    /// a distance of 10 gives 3 + 4.5 = 7.5, and a distance of 2 gives 3 + 3 = 6.
    /// </summary>
    public IEnumerator Start()
    {
        enemyStartingPosition = enemy.position;

        float initialEnemyDistance = Vector3.Distance(grenadePosition, enemyStartingPosition);

        stopCameraDistance = 3f + Mathf.Clamp(initialEnemyDistance, 3f, 4.5f);

        // Yields one frame so that an OnCancelAnim raised in the meantime sets cancel before any
        // global state is changed.
        yield return null;

        if (cancel)
        {
            Destroy(gameObject);

            yield break;
        }

        isAnimating = true;

        // Measured from this object rather than the grenade. Update uses it as the approach speed
        // (3 × distanceToTarget per real second), so the flight takes under a third of a real
        // second.
        distanceToTarget = Vector3.Distance(transform.position, enemyStartingPosition);

        update = true;

        transform.LookAt(enemyStartingPosition);

        LookAt look = gameObject.AddComponent<LookAt>();
        look.target = enemy;

        cameras = transform.GetComponentsInChildren<Camera>();

        // Removes zoom controllers from the child cameras so they don't fight the scripted camera.
        foreach (var cam in cameras)
        {
            Destroy(cam.GetComponent<CameraZoomController>());
        }

        PlayerManager.instance.playerWeapon.EnableMuzzle = false;
        PlayerManager.instance.PauseEnemies();
        PlayerManager.instance.PlayerSoundsEnabled = false;

        foreach (var bullet in PlayerManager.instance.playerWeapon.LastBullets)
        {
            bullet.SetActive(false);
        }


        // The threshold equals the starting distance, so this fires on the first frame the object
        // moves closer. It then eases timeScale from 0.25 toward 0.03 at 4 per real second, which
        // takes about 0.055 s.
        actions.Add(new ChangeTimeScale(distanceToTarget, 0.03f, 4f));
        // Fires 0.1 units before the stop distance: enemies resume and cameraMove is aimed one
        // unit above the enemy.
        actions.Add(
            new CallDelegate(stopCameraDistance + 0.1f,
                delegate
                {
                    if (transform != null)
                    {
                        PlayerManager.instance.ResumeEnemies();

                        if (enemy != null)
                        {
                            cameraMove.targetPosition = enemy.position + Vector3.up;
                            cameraMove.targetGaze = enemy.position;
                        }
                    }
                }
            )
        );
        // Fires at the stop distance. It ends the animation flags, dispatches endBulletAnimation,
        // then after short delays dips timeScale to 0.15 and returns it to 1 at 1.5 per real
        // second.
        actions.Add(
            new CallDelegate(stopCameraDistance,
                delegate
                {
                    CameraAnimations.anyIsPlaying = false;
                    isAnimating = false;

                    Evt.Dispatch("endBulletAnimation");

                    UnityHelpers.Delayed.Call(
                        0.01f,
                        delegate
                        {
                            timeScaleTarget = 0.15f;
                            timeScaleChangingSpeed = 40;

                            UnityHelpers.Delayed.Call(
                                0.2f,
                                delegate
                                {
                                    timeScaleTarget = 1f;
                                    timeScaleChangingSpeed = 1.5f;    
                                }
                            );
                        }
                    );

                    // Unity's overloaded null check covers the case where the object was destroyed
                    // before the callback ran.
                    if (gameObject != null)
                    {
                        Destroy(transform.GetComponent<LookAt>());
                        cameraMove.enabled = true;
                    }
                }
            )
        );

        // Starts at quarter speed; the queued ChangeTimeScale then eases it down further.
        Time.timeScale = 0.25f;
    }

    /// <summary>
    /// Does nothing while the game is paused or before Start has passed its cancel check and set
    /// update.
    /// </summary>
    void Update()
    {
        if (PlayerManager.instance.paused || !update)
        {
            return;
        }
        
        float distance = Vector3.Distance(transform.position, enemyStartingPosition);

        if (distance > stopCameraDistance)
        {
            // Uses unscaled delta time so the flight speed is independent of the slow motion;
            // MoveTowards never overshoots the enemy.
            transform.position = Vector3.MoveTowards(transform.position, enemy.position, distanceToTarget * 3f * Time.unscaledDeltaTime);
        }

        // Both the target and the speed are changed by the queued actions and delayed callbacks.
        Time.timeScale = Mathf.MoveTowards(Time.timeScale, timeScaleTarget, Time.unscaledDeltaTime * timeScaleChangingSpeed);

        timeElapsed += Time.deltaTime;

        // Checks actions in list order, so several can fire in the same frame if the object moved
        // past more than one threshold.
        for (int i = 0; i < actions.Count; i++)
        {
            if (!actions[i].executed && actions[i].distanceToEnemy > distance)
            {
                actions[i].Execute(this);
                actions[i].executed = true;
            }
        }
    }

        

    /// <summary>
    /// Registered in Awake for the DisableFinalKillCam event. If the animation is running, it
    /// restores timeScale to 1 and detaches from the parent; in every case the object is destroyed.
    /// </summary>
    void OnCancelAnim()
    {
        cancel = true;
        isAnimating = false;

        if (update)
        {
            update = false;

            Time.timeScale = 1f;

            if (gameObject != null)
            {
                transform.parent = null;
            }

            

        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Recursively resets the local position, rotation and scale of root and all of its
    /// descendants.
    /// </summary>
    private void ResetAllTransforms(Transform root)
    {
        root.transform.localPosition = Vector3.zero;
        root.transform.localRotation = Quaternion.identity;
        root.transform.localScale = Vector3.one;

        foreach (Transform t in root.transform)
        {
            ResetAllTransforms(t);
        }
    }
}
