/*
 * Rocks the object about its z axis while enabled: after a half-angle tilt, eased turns of −angle
 * then +angle repeat forever, so angle 3 swings between +1.5 and −1.5; without pingpong it keeps
 * turning by +angle each duration, uneased.
 */
using UnityEngine;
using UnityHelpers;

public class RotatingElement : MonoBehaviour {
    private RepeatForever rep;
    private Quaternion originalRotation;

    public float angle = 3;
    public float duration = 4;
    public bool pingpong = true;

    void OnEnable() {
        originalRotation = gameObject.transform.rotation;
        gameObject.transform.Rotate(new Vector3(0, 0, angle*0.5f));
        RotateBy rotFrom = new RotateBy(new Vector3(0, 0, -angle), duration);
        RotateBy rotTo = new RotateBy(new Vector3(0, 0, angle), duration);

        EaseSineInOut easeFrom = new EaseSineInOut(rotFrom);
        EaseSineInOut easeTo = new EaseSineInOut(rotTo);

        Sequence seq;
        if (pingpong) {
            seq = new Sequence(easeFrom, easeTo);
        } else {
            seq = new Sequence(rotTo);
        }

        rep = new RepeatForever(seq);

        rep.Start(gameObject);
    }

    /// <summary>
    /// Restoring the rotation saved on enable also undoes the initial half-angle tilt.
    /// </summary>
    void OnDisable() {
        rep.Abort();
        rep = null;
        gameObject.transform.rotation = originalRotation;
    }
}
