/*
 * Turns shots into a camera kick and adds a sway while aiming zoomed. RecoilParameters holds the
 * per-weapon tuning; CameraRecoil copies the current weapon's values when the weapon-initialized
 * event arrives, then starts two per-frame coroutines. Shoot raises the shared Recoil level (0 to
 * 1) and resets the decay rate. The recoil loop maps Recoil through curves to a target rotation,
 * eases toward it and decays Recoil at a rate that speeds up each frame, while the zoom loop
 * produces a cyclic offset. Other code reads the summed offsets through RotationOffset and the
 * per-frame push through PositionOffset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecoilParameters
{
    public float recoilsDecreaseFactor = 2;
    public float recoilsDecreaseFactorAcceleration = 3;
    public float recoilsIncreaseFactor = 0.5f;
    public float cameraMaxDisplacement = 12;
    public float recoilZoomFactor = 0.1f;

    public AnimationCurve recoilCurveX;
    public AnimationCurve recoilCurveY;
    public AnimationCurve positionOffsetCurve;
    public AnimationCurve zoomShakeCurveX;
    public AnimationCurve zoomShakeCurveY;

    public Vector2 zoomShakeCycleDuration;
    public float zoomShakeMagnitude;

    public Vector2 weaponRecoilFactor = new Vector2(5f, 15f);
    public float sightMinSize = 25;
    public float sightMaxSizeIncrease = 40;

    public float accuracyMin = 95;
    public float accuracyMax = 60;
}

public class CameraRecoil : MonoBehaviour
{
    const float linearBackingDelay = 2f;
    const float minZoomFrequency = 0.001f;
    const float resetZoomShakeSpeed = 5f;

    public float RateOfFire, Accuracy, movementIncreaseFactor = 20;

    public RecoilParameters RecoilParameters;
    public AimingUpgradeSet AimingUpgradeSet;
    public CameraZoomController cameraZoomController;
    public PlayerWeapon playerWeapon;

    Vector2 targetRecoilRotation;
    Vector2 recoilRotationOffset;
    Vector2 zoomShakeRotationOffset;
    float currentRecoilDecreaseFactor;
    float zoomDuration;

    public Vector2 RotationOffset { get { return recoilRotationOffset + zoomShakeRotationOffset; } }
    public Vector3 PositionOffset { get; private set; }
    public float Recoil { get; private set; }

    public void Awake()
    {
        EvtBase<EvtDelegate>.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
        EvtBase<EvtDelegate<string>>.Register("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
    }

    void OnPlayerWeaponInitialized() {
        // Unity's overloaded == is true for a destroyed component, so an event still delivered
        // after destruction does nothing.
        if (this == null) return;
        playerWeapon = GetComponent<PlayerWeapon>();

        if (this.AimingUpgradeSet == null) DDebug.LogError("Set the aiming upgrade set in camera recoil");
        Recoil = 0;
        RateOfFire = playerWeapon.CurrentWeapon.RateOfFire;
        Accuracy = playerWeapon.CurrentWeapon.Accuracy;

        RecoilParameters = playerWeapon.CurrentWeapon.recoilParameters;
        currentRecoilDecreaseFactor = RecoilParameters.recoilsDecreaseFactor;
        StartCoroutine(RecoilCoroutine());
        StartCoroutine(ZoomCoroutine());
    }

    void OnDestroy() {
        EvtBase<EvtDelegate<string>>.Unregister("PlayerWeapon.WeaponSwitch", OnWeaponSwitch);
        EvtBase<EvtDelegate>.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponInitialized);
    }

    public void Shoot()
    {
        if (playerWeapon == null) return;
        // Each shot adds recoilsIncreaseFactor × Accuracy, scaled by recoilZoomFactor when zoomed,
        // capped at 1: with the default values and Accuracy 1 that is +0.5 unzoomed and +0.05
        // zoomed.
        if (cameraZoomController.ZoomEnabled)
        {
            Recoil = Mathf.Min(Recoil + RecoilParameters.recoilsIncreaseFactor * RecoilParameters.recoilZoomFactor * Accuracy, 1f);
        }
        else {
            Recoil = Mathf.Min(Recoil + RecoilParameters.recoilsIncreaseFactor * Accuracy, 1f);
        }
        currentRecoilDecreaseFactor = RecoilParameters.recoilsDecreaseFactor;
    }

    IEnumerator RecoilCoroutine()
    {
        while (true)
        {
            targetRecoilRotation.x = RecoilParameters.recoilCurveX.Evaluate(Recoil) * RecoilParameters.weaponRecoilFactor.x;
            // Vertical kick follows the curve only until the decay rate has grown past its reset
            // value by linearBackingDelay / RateOfFire; with base 2, acceleration 3 and 10 shots
            // per second the limit is 2.2, reached about 0.07 s after the last shot, after which
            // the target slides back to 0.
            if (currentRecoilDecreaseFactor < RecoilParameters.recoilsDecreaseFactor + 1f / RateOfFire * linearBackingDelay)
            {
                targetRecoilRotation.y = RecoilParameters.recoilCurveY.Evaluate(Recoil) * RecoilParameters.weaponRecoilFactor.y;
            }
            else
            {
                targetRecoilRotation.y = Mathf.MoveTowards(targetRecoilRotation.y, 0, currentRecoilDecreaseFactor * Time.deltaTime);
            }

            PositionOffset = transform.forward * RecoilParameters.positionOffsetCurve.Evaluate(Recoil) * Time.deltaTime;

            recoilRotationOffset = Vector2.MoveTowards(recoilRotationOffset, targetRecoilRotation, Time.deltaTime * RecoilParameters.cameraMaxDisplacement);

            // Published before the decay below, so the upgrade set sees this frame's level.
            if (AimingUpgradeSet) AimingUpgradeSet.Recoil = Recoil;
            Recoil = Mathf.Max(Recoil - currentRecoilDecreaseFactor * Time.deltaTime, 0);
            currentRecoilDecreaseFactor += RecoilParameters.recoilsDecreaseFactorAcceleration * Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator ZoomCoroutine()
    {
        while (true)
        {
            // Both cycle durations must be non-zero because the phase below divides by them.
            if (playerWeapon.IsInZoomMode && Mathf.Abs(RecoilParameters.zoomShakeCycleDuration.x) > 0 && Mathf.Abs(RecoilParameters.zoomShakeCycleDuration.y) > 0 && RecoilParameters.zoomShakeMagnitude > 0)
            {
                Vector2 t = Vector2.zero;
                // Divisor for the sway: 0.1 for a FovToZoom result of 0 and 0.9 for 15, so higher
                // zoom values give a smaller sway.
                float currentDynamicZoom = 0.1f + WeaponItem.FovToZoom(cameraZoomController.ZoomInFovCurrent) / 15f * 0.8f;

                // t is the fractional part of the cycle phase; zoomDuration grows by deltaTime /
                // Accuracy, so with steady Accuracy the phase is elapsed seconds / cycle duration,
                // e.g. 3 s over a 2 s cycle gives 0.5.
                t.x = zoomDuration / RecoilParameters.zoomShakeCycleDuration.x * Accuracy - Mathf.Floor(zoomDuration / RecoilParameters.zoomShakeCycleDuration.x * Accuracy);
                t.y = zoomDuration / RecoilParameters.zoomShakeCycleDuration.y * Accuracy - Mathf.Floor(zoomDuration / RecoilParameters.zoomShakeCycleDuration.y * Accuracy);
                zoomShakeRotationOffset = new Vector2(RecoilParameters.zoomShakeCurveX.Evaluate(t.x), RecoilParameters.zoomShakeCurveX.Evaluate(t.y)) * RecoilParameters.zoomShakeMagnitude / currentDynamicZoom * Accuracy;

                zoomDuration += Time.deltaTime / Accuracy;
            }
            else
            {
                // Outside zoom the offset eases back at 5 per second and the cycle restarts from
                // 0.
                zoomShakeRotationOffset = Vector2.MoveTowards(zoomShakeRotationOffset, Vector2.zero, Time.deltaTime * resetZoomShakeSpeed);
                zoomDuration = 0;
            }
            yield return null;
        }
    }


    /// <summary>
    /// Takes the new weapon's values and clears Recoil, but leaves the decay rate as it was.
    /// </summary>
    void OnWeaponSwitch(string key)
    {
        RateOfFire = playerWeapon.CurrentWeapon.RateOfFire;
        Accuracy = playerWeapon.CurrentWeapon.Accuracy;

        RecoilParameters = playerWeapon.CurrentWeapon.recoilParameters;
        Recoil = 0;
    }
}
