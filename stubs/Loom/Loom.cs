// Stand-in for the community "Loom" main-thread dispatcher: queued actions run on the next tick of the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
    static readonly List<Action> queue = new List<Action>();
    static Loom runner;

    /// Queues the action for the main thread (callable from any thread); it runs in the next frame's Update.
    public static void QueueOnMainThread(Action action)
    {
        EnsureRunner();
        lock (queue) queue.Add(action);
    }

    /// Makes the hidden runner object if there is none (after EngineLoop.Reset the old one is gone with its queue).
    internal static void EnsureRunner()
    {
        if (runner != null) return;
        if (!ReferenceEquals(runner, null))
            lock (queue) queue.Clear();
        var go = new GameObject("Loom");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        runner = go.AddComponent<Loom>();
    }

    void Update()
    {
        if (this != runner) return;
        Action[] actions;
        lock (queue)
        {
            actions = queue.ToArray();
            queue.Clear();
        }
        foreach (Action a in actions)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
