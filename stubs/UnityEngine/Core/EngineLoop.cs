// The engine stand-in's player loop: what Unity's native player does each frame, ticked by the Player or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// Seconds that one Tick advances the clocks by.
        public static float FrameDeltaTime = 1f / 30f;

        /// Set by Application.Quit; the Player stops ticking.
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static int SuspendLifecycle;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at;
            public float repeat;
        }

        /// Runs one frame: Start of new behaviours, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destroys.
        public static void Tick()
        {
            Time.Advance(FrameDeltaTime);
            SceneManager.ProcessPendingLoads();
            RunStarts();
            // FixedUpdate runs exactly once per Tick, whatever FrameDeltaTime is; Unity runs it
            // once per elapsed fixed timestep, so zero or several times in a frame.
            Send("FixedUpdate");
            ResumeCoroutines(c => c.wait is WaitForFixedUpdate && Time.frameCount > c.waitFrame);
            RunStarts();
            Send("Update");
            ResumeCoroutines(UpdatePhaseReady);
            RunInvokes();
            Send("LateUpdate");
            ResumeCoroutines(c => c.wait is WaitForEndOfFrame);
            RunDestroys();
        }

        public static void Tick(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Tick(); }

        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f && !QuitRequested) Tick();
        }

        /// Ticks until the condition holds or maxFrames have run; tells whether it holds.
        public static bool TickUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Tick();
            return condition();
        }

        /// Destroys every object (OnDisable and OnDestroy run, as when a scene is unloaded), forgets every coroutine and timer,
        /// and resets the clocks and scenes: a fresh start for a test.
        public static void Reset()
        {
            foreach (GameObject go in GameObjects.Where(g => g.transform.parent == null).ToList())
                if (!go.destroyed) DestroyNow(go);
            GameObjects.Clear();
            ScriptableObjects.Clear();
            Behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            QuitRequested = false;
            Time.Reset();
            SceneManager.Reset();
        }

        /// Calls the static methods marked [RuntimeInitializeOnLoadMethod] of the load type in the given assembly.
        public static void RunInitializeOnLoadMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            foreach (Type t in assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr != null && attr.loadType == loadType && m.GetParameters().Length == 0) Lifecycle.Guard(() => m.Invoke(null, null));
                }
        }

        /// Sends a message such as OnApplicationPause(true) to every active behaviour, as the player does.
        public static void SendToAll(string message, object argument = null)
        {
            foreach (Behaviour b in Behaviours.ToList())
                if (!b.destroyed && b.gameObject != null && b.gameObject.activeInHierarchy) Lifecycle.Call(b, message, argument);
        }

        internal static void Quit()
        {
            // Only OnApplicationQuit is sent and every object stays alive; a quitting Unity player
            // then also runs OnDisable and OnDestroy on its objects.
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        static void RunStarts()
        {
            foreach (Behaviour b in Behaviours.ToList())
            {
                if (b.started || !b.enableCalled || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (Lifecycle.Invoke(b, "Start", null, out bool _) is IEnumerator routine && b is MonoBehaviour mb && !mb.destroyed)
                    StartCoroutine(mb, routine, null);
            }
        }

        static void Send(string message)
        {
            foreach (Behaviour b in Behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, message, null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine waiter in coroutines.Where(w => w.wait == c && !w.done && !w.owner.destroyed && w.owner.gameObject.activeInHierarchy).ToList()) Step(waiter);
        }

        static bool UpdatePhaseReady(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.frameCount > c.waitFrame && Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WaitForEndOfFrame _: return false;
                case WaitForFixedUpdate _: return false;
                default: return Time.frameCount > c.waitFrame;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (ready(c)) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && match(c)).ToList()) Finish(c);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(i => i.target == (object)target && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToList())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.target.gameObject.activeInHierarchy) Lifecycle.Call(i.target, i.method, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var pair in pendingDestroys.ToList())
            {
                if (Time.time < pair.Value && pair.Value > 0f) continue;
                pendingDestroys.Remove(pair);
                if (pair.Key) DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                    foreach (Component c in go.components.ToList()) DestroyComponent(c);
                    go.destroyed = true;
                    go.transform.SetParentQuiet(null);
                    GameObjects.Remove(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Lifecycle.Call(so, "OnDisable", null);
                    Lifecycle.Call(so, "OnDestroy", null);
                    so.destroyed = true;
                    ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                Lifecycle.Deactivate(b);
                if (b.awoken) Lifecycle.Call(b, "OnDestroy", null);
                Behaviours.Remove(b);
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvokes(mb, null);
            }
            c.destroyed = true;
        }
    }

    /// Unity's messages to scripts, found by name by reflection (private ones too), and the activation rules.
    static class Lifecycle
    {
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        internal static object Invoke(Object target, string name, object argument, out bool found)
        {
            MethodInfo m = Find(target.GetType(), name);
            found = m != null;
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { argument };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static bool Call(Object target, string name, object argument)
        {
            Invoke(target, name, argument, out bool found);
            return found;
        }

        internal static void Guard(System.Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static List<Component> ActiveComponents(GameObject go)
        {
            var list = new List<Component>();
            if (go != null && go.activeInHierarchy) go.GetComponentsInChildren(typeof(Component), false).ToList().ForEach(list.Add);
            return list;
        }

        internal static void ActivationChanged(GameObject go, List<Component> before)
        {
            if (EngineLoop.SuspendLifecycle > 0) return;
            List<Component> after = ActiveComponents(go);
            var set = new HashSet<Component>(after, new RefEq());
            foreach (Component c in before) if (!set.Contains(c) && c is Behaviour b) Deactivate(b);
            var old = new HashSet<Component>(before, new RefEq());
            foreach (Component c in after) if (!old.Contains(c)) Activate(c);
        }

        internal static void Activate(Component c)
        {
            if (EngineLoop.SuspendLifecycle > 0 || !(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (!EngineLoop.Behaviours.Contains(b)) EngineLoop.Behaviours.Add(b);
                Call(b, "Awake", null);
            }
            if (b.enabledState && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Call(b, "OnEnable", null);
            }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (b is MonoBehaviour mb) EngineLoop.StopCoroutines(mb, x => true);
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Call(b, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabledState) Activate(b);
            else if (b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable", null); }
        }

        sealed class RefEq : IEqualityComparer<Component>
        {
            public bool Equals(Component x, Component y) { return ReferenceEquals(x, y); }
            public int GetHashCode(Component c) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(c); }
        }
    }
}
