/*
 * Produces two camera offsets without moving the camera: a directional kick set by Shake and eased
 * in and out by Update through two curves, read as ShakeRotationOffset, and a fading wobble run by
 * a coroutine per HandGrenadeExploded event, read as ShakePositionOffset. Shake and Update share
 * the time field, so each hit restarts the ease-in.
 */
using System.Collections;
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    public Vector3 shakeIncrease = new Vector3(-6f, 0f, 0f);

    public AnimationCurve increaseCurve;

    public AnimationCurve deacreaseCurve;

    public float increaseTime;

    public float decreaseTime;

    public float time;

    public bool isIncreasing;

    public float grenadeShakeDuration;

    public float grenadeShakeSpeed;

    public float grenadeShakeMagnitude;

    private Vector3 hitTargetOffset;

    private Vector3 hitShakeOffset;

    private Vector3 grenadeShakeOffset;

    public Vector3 ShakeRotationOffset
    {
        get
        {
            return hitShakeOffset;
        }
    }

    public Vector3 ShakePositionOffset
    {
        get
        {
            return grenadeShakeOffset;
        }
    }

    private void Start()
    {
        // Starting at infinity keeps Update in its final branch, holding the kick at zero until
        // the first Shake.
        time = float.PositiveInfinity;
        EvtBase<EvtDelegate<Vector3>>.Register("HandGrenadeExploded", StartGrenadeShake);
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<Vector3>>.Unregister("HandGrenadeExploded", StartGrenadeShake);
    }

    public void StartGrenadeShake(Vector3 grenadePosition)
    {
        StartCoroutine(GrenadeShake());
    }

    public void Shake(Vector3 hitPosition)
    {
        time = 0f;
        isIncreasing = true;
        // d runs from -1 to 1: its sign tells which side of the camera was hit, and its size tells
        // how far off-centre.
        float d = Vector3.Dot((hitPosition - base.transform.position).normalized, base.transform.right);
        if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper)
        {
            // For example, d = 0 gives (-6, -1, 0) and d = 1 gives (-1, -6, 0); a negative d
            // mirrors the y sign.
            shakeIncrease = Vector3.Lerp(new Vector3(-6f, 0 - (!(d < 0f) ? 1 : (-1)), 0f), new Vector3(-1f, (float)(6 * ((!(d < 0f)) ? (-1) : 1)), 0f), Mathf.Abs(d));
        }
        else
        {
            // The sniper mission uses a far smaller kick: y stays at ±0.1 and x only goes from
            // -0.1 to -0.19.
            shakeIncrease = Vector3.Lerp(new Vector3(-0.1f, 1f * ((!(d * 0.1f < 0f)) ? (-0.1f) : 0.1f), 0f), new Vector3(-1f, 1f * ((!(d * 0.1f < 0f)) ? (-0.1f) : 0.1f), 0f), Mathf.Abs(d * 0.1f));
        }
        hitTargetOffset = shakeIncrease;
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (isIncreasing)
        {
            // Past increaseTime the phase flips to decrease and the target becomes zero; returning
            // skips this frame's blend.
            if (time > increaseTime)
            {
                isIncreasing = false;
                time = 0f;
                hitTargetOffset = Vector3.zero;
                return;
            }
            hitShakeOffset = Vector3.Lerp(hitShakeOffset, hitTargetOffset, increaseCurve.Evaluate(time / increaseTime));
        }
        else if (time < decreaseTime)
        {
            hitShakeOffset = Vector3.Lerp(hitShakeOffset, hitTargetOffset, deacreaseCurve.Evaluate(time / decreaseTime));
        }
        else
        {
            hitShakeOffset = Vector3.zero;
        }
    }

    private IEnumerator GrenadeShake()
    {
        float elapsed = 0f;
        float randomStart = Random.Range(-1000f, 1000f);
        float randomStart2 = Random.Range(-1000f, 1000f);
        while (elapsed < grenadeShakeDuration)
        {
            elapsed += Time.deltaTime;
            float percentComplete = elapsed / grenadeShakeDuration;
            // damper stays 1 for the first 75 percent, then falls linearly to 0; at 87.5 percent
            // it is 0.5.
            float damper = 1f - Mathf.Clamp(4f * percentComplete - 3f, 0f, 1f);
            float offsetX = Mathf.Sin(randomStart + percentComplete * grenadeShakeSpeed);
            float offsetY = Mathf.Cos(randomStart2 + percentComplete * grenadeShakeSpeed);
            offsetX *= grenadeShakeMagnitude * damper;
            offsetY *= grenadeShakeMagnitude * damper;
            grenadeShakeOffset = new Vector3(offsetX, offsetY, 0f);
            yield return null;
        }
        grenadeShakeOffset = Vector3.zero;
    }
}
