// Stand-in for Unity's UnityEngine.Audio mixer types: snapshots by name, the last one transitioned to is kept; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

        // Stand-in: the snapshot last transitioned to.
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot s;
            if (!snapshots.TryGetValue(name, out s))
            {
                s = new AudioMixerSnapshot(this) { name = name };
                snapshots[name] = s;
            }
            return s;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot(AudioMixer mixer) { audioMixer = mixer; }

        public AudioMixer audioMixer { get; }

        public void TransitionTo(float timeToReach) { audioMixer.currentSnapshot = this; }
    }
}
