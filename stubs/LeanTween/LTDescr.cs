// Stand-in for LeanTween's LTDescr: one tween (what it moves, from, to, time, ease, delay and callbacks).
using System;
using UnityEngine;

public class LTDescr
{
    internal enum Kind { Move, MoveLocal, MoveLocalZ, Scale, Rotate, RotateLocal, RotateZ, Value, Delayed }

    internal Kind kind;
    internal GameObject target;
    internal Vector3 from, to;
    internal bool started, paused, cancelled;
    internal float time, passed, delay;

    public LeanTweenType tweenType = LeanTweenType.linear;
    public Action onComplete;
    public Action<Vector3> onUpdateVector3;
    internal Action<float> onUpdateFloat;

    public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public void cancel() { cancelled = true; }
    public void pause() { paused = true; }
    public void resume() { paused = false; }

    /// Advances by dt; tells whether the tween is over.
    internal bool Advance(float dt)
    {
        if (cancelled || target == null) return true;
        if (paused) return false;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return false;
            dt = -delay;
            delay = 0f;
        }
        if (!started) Begin();
        passed = Mathf.Min(passed + dt, time);
        float ratio = time <= 0f ? 1f : passed / time;
        Apply(Vector3.LerpUnclamped(from, to, Ease(tweenType, ratio)));
        if (ratio < 1f) return false;
        onComplete?.Invoke();
        return true;
    }

    /// The start values are read when the tween starts, after its delay, as LeanTween does.
    void Begin()
    {
        started = true;
        Transform t = target.transform;
        switch (kind)
        {
            case Kind.Move: from = t.position; break;
            case Kind.MoveLocal: from = t.localPosition; break;
            case Kind.MoveLocalZ: from = new Vector3(t.localPosition.z, 0f, 0f); break;
            case Kind.Scale: from = t.localScale; break;
            case Kind.Rotate: from = t.eulerAngles; to = ClosestRotation(from, to); break;
            case Kind.RotateLocal: from = t.localEulerAngles; to = ClosestRotation(from, to); break;
            case Kind.RotateZ: from = new Vector3(t.eulerAngles.z, 0f, 0f); break;
        }
    }

    void Apply(Vector3 v)
    {
        Transform t = target.transform;
        switch (kind)
        {
            case Kind.Move: t.position = v; break;
            case Kind.MoveLocal: t.localPosition = v; break;
            case Kind.MoveLocalZ: t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v.x); break;
            case Kind.Scale: t.localScale = v; break;
            case Kind.Rotate: t.eulerAngles = v; break;
            case Kind.RotateLocal: t.localEulerAngles = v; break;
            case Kind.RotateZ: t.eulerAngles = new Vector3(t.eulerAngles.x, t.eulerAngles.y, v.x); break;
            case Kind.Value: onUpdateFloat?.Invoke(v.x); break;
        }
        if (kind != Kind.Value && kind != Kind.Delayed) onUpdateVector3?.Invoke(v);
    }

    static Vector3 ClosestRotation(Vector3 from, Vector3 to)
    {
        return new Vector3(from.x + Mathf.DeltaAngle(from.x, to.x), from.y + Mathf.DeltaAngle(from.y, to.y), from.z + Mathf.DeltaAngle(from.z, to.z));
    }

    static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return -t * (t - 2f);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: t -= 1f; return t * t * t + 1f;
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case LeanTweenType.easeSpring:
                return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            // Every ease type not listed above falls back to linear here, unlike LeanTween, where
            // types such as the bounce, elastic and back eases have curves of their own.
            default: return t;
        }
    }
}
