// Stand-in for Unity's UnityEngine.AudioSource, AudioClip and AudioListener: play state and settings on the unscaled clock; nothing is heard.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;
        bool paused;
        float position;
        float syncedAt;
        [SerializeField] float pitchValue = 1f;
        float oneShotsEndAt = float.NegativeInfinity;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;

        public float pitch
        {
            get { return pitchValue; }
            set { Sync(); pitchValue = value; }
        }

        // Playback position in the clip, in seconds.
        public float time
        {
            get { Sync(); return position; }
            set { Sync(); position = value; }
        }

        // True from Play until Stop, or until the clip (or the last one-shot) has run out.
        public bool isPlaying
        {
            get { Sync(); return (playing && !paused) || Time.unscaledTime < oneShotsEndAt; }
        }

        public void Play()
        {
            Sync();
            if (!paused) { position = 0f; }
            playing = clip != null;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            oneShotsEndAt = float.NegativeInfinity;
        }

        public void Pause() { Sync(); paused = playing; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { return; }
            float end = Time.unscaledTime + clip.length / Mathf.Max(Mathf.Abs(pitchValue), 0.0001f);
            oneShotsEndAt = Mathf.Max(oneShotsEndAt, end);
        }

        // Called by the engine loop: a source set to play on awake starts when enabled, and stops when disabled.
        void OnEnable() { if (playOnAwake) { Play(); } }

        void OnDisable() { Stop(); }

        // As in Unity: a temporary "One shot audio" object plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) { return; }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }

        // Brings the position up to the unscaled clock; a clip that does not loop stops at its end.
        void Sync()
        {
            float now = Time.unscaledTime;
            if (playing && !paused && clip != null)
            {
                position += (now - syncedAt) * pitchValue;
                if (position >= clip.length || position < 0f)
                {
                    if (loop && clip.length > 0f) { position %= clip.length; if (position < 0f) { position += clip.length; } }
                    else { playing = false; position = 0f; }
                }
            }
            syncedAt = now;
        }
    }

    public class AudioClip : Object
    {
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
