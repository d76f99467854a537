// Stand-in for LeanTween: tweens of transforms and values, advanced each frame by a hidden behaviour's Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Move, gameObject, to, time); }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.MoveLocal, gameObject, to, time); }
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) { return Add(LTDescr.Kind.MoveLocalZ, gameObject, new Vector3(to, 0f, 0f), time); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Scale, gameObject, to, time); }
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.Rotate, gameObject, to, time); }
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return Add(LTDescr.Kind.RotateLocal, gameObject, to, time); }
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return Add(LTDescr.Kind.RotateZ, gameObject, new Vector3(to, 0f, 0f), time); }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        LTDescr d = Add(LTDescr.Kind.Value, gameObject, new Vector3(to, 0f, 0f), time);
        d.from = new Vector3(from, 0f, 0f);
        d.started = true;
        d.onUpdateFloat = callOnUpdate;
        return d;
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr d = Add(LTDescr.Kind.Delayed, gameObject, Vector3.zero, delayTime);
        d.started = true;
        d.onComplete = callback;
        return d;
    }

    /// Stops every tween of the object without calling its onComplete.
    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr d in tweens)
            if (d.target == gameObject) d.cancelled = true;
    }

    static LTDescr Add(LTDescr.Kind kind, GameObject gameObject, Vector3 to, float time)
    {
        if (runner == null)
        {
            tweens.Clear();
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        // Each call makes a new LTDescr kept in a growing list here, while LeanTween hands out
        // descriptors from a fixed pool and reuses them once their tweens end.
        var d = new LTDescr { kind = kind, target = gameObject, to = to, time = time };
        tweens.Add(d);
        return d;
    }

    void Update()
    {
        if (this != runner) return;
        foreach (LTDescr d in tweens.ToArray())
        {
            bool done = true;
            try { done = d.Advance(Time.deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
            if (done) tweens.Remove(d);
        }
    }
}
