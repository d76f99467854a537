/*
 * Each LateUpdate eases the camera toward targetPosition and a separate gaze point toward
 * targetGaze on unscaled time, so it still moves while the game is paused; enabling resets both to
 * the current pose and stops any motion.
 */
using UnityEngine;

/// <summary>
/// Eases a cinematic camera towards targetPosition while it turns to look at targetGaze.
/// </summary>
public class SmoothCameraMove : MonoBehaviour
{
    public float smoothTime = 0.5f;

    [HideInInspector] public Vector3 targetPosition;
    [HideInInspector] public Vector3 targetGaze;

    private Vector3 _velocity;
    private Vector3 _gaze;
    private Vector3 _gazeVelocity;

    private void OnEnable()
    {
        targetPosition = transform.position;
        targetGaze = _gaze = transform.position + transform.forward;
        _velocity = _gazeVelocity = Vector3.zero;
    }

    private void LateUpdate()
    {
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref _velocity, smoothTime, Mathf.Infinity, Time.unscaledDeltaTime);
        _gaze = Vector3.SmoothDamp(_gaze, targetGaze, ref _gazeVelocity, smoothTime, Mathf.Infinity, Time.unscaledDeltaTime);
        // Turns only while the gaze is over 0.01 units away, since LookAt at the camera's own
        // position has no direction.
        if ((_gaze - transform.position).sqrMagnitude > 0.0001f)
        {
            transform.LookAt(_gaze);
        }
    }
}
