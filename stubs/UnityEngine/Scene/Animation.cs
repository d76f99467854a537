// Stand-in for Unity's legacy UnityEngine.Animation: clips by name with states whose time runs on Time; animates nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class Animation : Behaviour, IEnumerable
    {
        // Serialized as Unity does, so Instantiate copies the clips; the states are built from them.
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] List<string> m_Names = new List<string>();
        readonly List<AnimationState> states = new List<AnimationState>();

        public WrapMode wrapMode;

        // The default clip; setting it also makes it a state of its own name.
        public AnimationClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; if (value != null && Find(value.name) == null) { AddClip(value, value.name); } }
        }

        public AnimationState this[string name] { get { return Find(name); } }

        public bool isPlaying
        {
            get { foreach (AnimationState s in States()) { if (s.enabled) { return true; } } return false; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = m_Names.IndexOf(newName);
            if (i >= 0) { m_Clips[i] = clip; States()[i].clip = clip; return; }
            m_Clips.Add(clip);
            m_Names.Add(newName);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = Find(name);
            return s == null ? null : s.clip;
        }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = Find(animation);
            if (s == null) { return false; }
            foreach (AnimationState o in States())
            {
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.Halt(); }
            }
            s.enabled = true;
            return true;
        }

        /// <summary>
        /// There is no fade here: fadeLength is ignored and the state plays at once. Unity blends
        /// the weights over fadeLength instead.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
        }

        public void Stop() { foreach (AnimationState s in States()) { s.Halt(); } }

        public void Stop(string name) { AnimationState s = Find(name); if (s != null) { s.Halt(); } }

        public void Rewind() { foreach (AnimationState s in States()) { s.time = 0f; } }

        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) { s.time = 0f; } }

        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.enabled; }

        // Applies the current pose: there is none to apply here.
        public void Sample() { }

        public IEnumerator GetEnumerator() { return States().GetEnumerator(); }

        List<AnimationState> States()
        {
            for (int i = states.Count; i < m_Names.Count; i++) { states.Add(new AnimationState(this, m_Clips[i], m_Names[i])); }
            return states;
        }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in States()) { if (s.name == name) { return s; } }
            return null;
        }
    }

    // A clip's state in an Animation; its time advances with Time.time while enabled.
    public class AnimationState
    {
        readonly Animation owner;
        readonly List<Transform> mixingTransforms = new List<Transform>();
        bool playing;
        float t;
        float syncedAt;
        float rate = 1f;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            this.owner = owner;
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float weight { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float speed
        {
            get { return rate; }
            set { Sync(); rate = value; }
        }

        public float time
        {
            get { Sync(); return t; }
            set { Sync(); t = value; }
        }

        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0f; }
            set { time = value * length; }
        }

        public bool enabled
        {
            get { Sync(); return playing; }
            set { Sync(); playing = value; }
        }

        /// <summary>
        /// The transform is only recorded, and recursive is ignored, so playback is not limited to
        /// it as it would be in Unity.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive = true) { mixingTransforms.Add(mix); }

        public void RemoveMixingTransform(Transform mix) { mixingTransforms.Remove(mix); }

        internal void Halt() { Sync(); playing = false; t = 0f; }

        // Brings time up to Time.time; a clip that does not loop stops and rewinds at its end.
        void Sync()
        {
            float now = Time.time;
            if (playing)
            {
                t += (now - syncedAt) * rate;
                WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode;
                bool ends = mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever;
                if (ends && ((rate > 0 && t >= length) || (rate < 0 && t <= 0)))
                {
                    playing = false;
                    t = 0f;
                }
            }
            syncedAt = now;
        }
    }

    public class AnimationClip : Object
    {
        [SerializeField] List<AnimationEvent> eventList = new List<AnimationEvent>();

        // Stand-in: set by whoever builds the clip (Unity derives it from the curves).
        public float length;
        public WrapMode wrapMode;
        public AnimationEvent[] events { get { return eventList.ToArray(); } }

        /// <summary>
        /// Events are only kept here. Nothing calls their functions, unlike Unity, which sends them
        /// to the GameObject when playback passes their time.
        /// </summary>
        public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }

        // Poses the object at the given time: there are no curves to apply here.
        public void SampleAnimation(GameObject go, float time) { }
    }

    [System.Serializable]
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public float floatParameter;
        public int intParameter;
        public string stringParameter;
        public Object objectReferenceParameter;
    }
}
