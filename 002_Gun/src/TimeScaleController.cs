/*
 * Keeps TimeScale.scale consistent with three flags: paused, bullet-time animation and slow-motion
 * boost. Each setter recomputes the scale from the others. Pausing takes effect unless bullet-time
 * is already on. While bullet-time is on, boost changes are stored but not applied, and turning
 * bullet-time off restores boost or normal speed.
 */
using UnityEngine;

public static class TimeScaleController {
    public const float NORMAL_TIME_SCALE = 1;
    public const float GAME_PAUSED_SCALE = 1;
    public const float SLOW_MOTION_BOOST_SCALE = 0.25f;

    private static bool gamePaused = false,
        slowMotionBoost = false,
        bulletTimeAnim = false;

    /// <summary>
    /// Clears all three flags and returns to normal speed, whatever the prior state.
    /// </summary>
    public static void ResetTimeScale() {
        TimeScale.scale = NORMAL_TIME_SCALE;
        bulletTimeAnim = slowMotionBoost = gamePaused = false;
    }

    public static bool GamePaused {
        get { return gamePaused; }

        set {
            gamePaused = value;
            if(gamePaused) {
                if(bulletTimeAnim)
                    return;
                TimeScale.scale = GAME_PAUSED_SCALE;
            } else if (slowMotionBoost) {
                TimeScale.scale = SLOW_MOTION_BOOST_SCALE;
            } else {
                TimeScale.scale = NORMAL_TIME_SCALE;
            }
        }
    }

    /// <summary>
    /// Setting this true leaves the scale as it is; setting it false restores boost or normal speed
    /// unless paused.
    /// </summary>
    public static bool BulletTimeAnim {
        get { return bulletTimeAnim; }

        set {
            bulletTimeAnim = value;
            if(gamePaused)
                return;

            if (!bulletTimeAnim) {
                if (slowMotionBoost) {
                    TimeScale.scale = SLOW_MOTION_BOOST_SCALE;
                } else {
                    TimeScale.scale = NORMAL_TIME_SCALE;
                }
            }
        }
    }

    public static bool SlowMotionBoost {
        get { return slowMotionBoost; }

        set {
            slowMotionBoost = value;
            if(gamePaused)
                return;

            if (bulletTimeAnim)
                return;

            if (slowMotionBoost) {
                TimeScale.scale = SLOW_MOTION_BOOST_SCALE;

            } else {
                if (bulletTimeAnim)
                    return;
                TimeScale.scale = NORMAL_TIME_SCALE;
            } 
        }
    }
}
