// Stand-in for Unity's UnityEngine.Animator: keeps parameters and the current state by name; animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly HashSet<int> triggers = new HashSet<int>();
        string stateName = "";
        float stateStart;

        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        // Stable hash of a name (FNV-1a), the same for the same name in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h = (h ^ c) * 16777619; }
                return (int)h;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A trigger stays set until ResetTrigger, since no transition here consumes it. In Unity,
        /// a transition that uses the trigger resets it.
        /// </summary>
        public void SetTrigger(int id) { triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }
        // Stand-in hook: whether a trigger is set and not yet reset.
        public bool IsTriggerSet(string name) { return triggers.Contains(StringToHash(name)); }

        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; floats.TryGetValue(id, out v); return v; }

        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; ints.TryGetValue(id, out v); return v; }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            this.stateName = stateName ?? "";
            // The layer is ignored, so there is one current state for all layers, unlike Unity,
            // which keeps one per layer.
            stateStart = Time.time - normalizedTime * ClipLength(this.stateName) / (speed == 0 ? 1 : speed);
        }

        /// <summary>
        /// The state is entered at once and transitionDuration is ignored, so there is no blend
        /// between states.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f)
        {
            Play(stateName, layer, normalizedTime);
        }

        public void Stop() { stateName = ""; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = ClipLength(stateName);
            float normalized = length > 0 ? (Time.time - stateStart) * speed / length : 0f;
            return new AnimatorStateInfo(stateName, length, normalized, speed);
        }

        // A state's length is that of the controller's clip named like the state.
        float ClipLength(string name)
        {
            if (runtimeAnimatorController == null) { return 0f; }
            foreach (AnimationClip c in runtimeAnimatorController.animationClips)
            {
                if (c != null && c.name == name) { return c.length; }
            }
            return 0f;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name, float length, float normalizedTime, float speed)
        {
            this.name = name;
            this.length = length;
            this.normalizedTime = normalizedTime;
            this.speed = speed;
        }

        public float length { get; }
        public float normalizedTime { get; }
        public float speed { get; }
        public int shortNameHash { get { return Animator.StringToHash(name); } }
        public bool IsName(string name) { return name == this.name || name == "Base Layer." + this.name; }
    }

    public class RuntimeAnimatorController : Object
    {
        // Stand-in: the scene builder fills the clips (Unity reads them from the controller asset).
        public AnimationClip[] animationClips = new AnimationClip[0];
    }
}
