// Stand-in for Unity's UnityEngine.ParticleSystem and legacy ParticleEmitter: play state on Time.time; no particles exist.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float startedAt = float.NegativeInfinity;
        float stoppedAt = float.NegativeInfinity;
        float pausedAt = float.NaN;

        public float duration = 5f;
        public bool loop = true;
        public float startLifetime = 5f;
        public int maxParticles = 1000;

        // Emitting: played, not stopped, and (unless looping) within its duration.
        public bool isPlaying
        {
            get
            {
                if (!float.IsNaN(pausedAt)) { return false; }
                float now = Time.time;
                return now >= startedAt && now < EmissionEnd();
            }
        }

        public bool isPaused { get { return !float.IsNaN(pausedAt); } }

        public void Play(bool withChildren = true)
        {
            float now = Time.time;
            if (!float.IsNaN(pausedAt)) { startedAt += now - pausedAt; pausedAt = float.NaN; }
            else if (!isPlaying) { startedAt = now; }
            stoppedAt = float.PositiveInfinity;
            ForChildren(withChildren, ps => ps.Play(false));
        }

        public void Stop(bool withChildren = true)
        {
            stoppedAt = Mathf.Min(Time.time, EmissionEnd());
            pausedAt = float.NaN;
            ForChildren(withChildren, ps => ps.Stop(false));
        }

        public void Pause(bool withChildren = true)
        {
            if (float.IsNaN(pausedAt)) { pausedAt = Time.time; }
            ForChildren(withChildren, ps => ps.Pause(false));
        }

        // Removes the particles already emitted.
        public void Clear(bool withChildren = true)
        {
            if (!isPlaying) { stoppedAt = float.NegativeInfinity; }
            ForChildren(withChildren, ps => ps.Clear(false));
        }

        // Alive while emitting or while the last emitted particles have lifetime left.
        public bool IsAlive(bool withChildren = true)
        {
            bool alive = isPaused || (Time.time >= startedAt && Time.time < EmissionEnd() + startLifetime);
            if (!alive && withChildren)
            {
                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                {
                    if (ps != this && ps.IsAlive(false)) { return true; }
                }
            }
            return alive;
        }

        float EmissionEnd()
        {
            return loop ? stoppedAt : Mathf.Min(stoppedAt, startedAt + duration);
        }

        void ForChildren(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) { return; }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                if (ps != this) { act(ps); }
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }
}
