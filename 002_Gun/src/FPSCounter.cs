using UnityEngine;

/// <summary>
/// Measures frame rate and frame times while it lives (one per mission scene): over the whole
/// lifetime, and since the last read for checkpoint reports. The figures outlive the counter.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    public class FPSPerformance
    {
        public struct FrameTime
        {
            public float min;
            public float max;
        }

        /// <summary>
        /// Average frames per second.
        /// </summary>
        public float fps;

        /// <summary>
        /// Shortest and longest frame, in seconds.
        /// </summary>
        public FrameTime frameTime;
    }

    private class Samples
    {
        private int frames;
        private float time;
        private float min;
        private float max;

        public void Add(float frameTime)
        {
            min = frames == 0 ? frameTime : Mathf.Min(min, frameTime);
            max = frames == 0 ? frameTime : Mathf.Max(max, frameTime);
            frames++;
            time += frameTime;
        }

        public FPSPerformance Read()
        {
            return new FPSPerformance
            {
                fps = time > 0f ? frames / time : 0f,
                frameTime = new FPSPerformance.FrameTime { min = min, max = max }
            };
        }
    }

    private static Samples lifetime = new Samples();

    private static Samples sinceRead = new Samples();

    private void Awake()
    {
        lifetime = new Samples();
        sinceRead = new Samples();
    }

    private void Update()
    {
        float frameTime = Time.unscaledDeltaTime;
        if (frameTime <= 0f)
        {
            return;
        }
        lifetime.Add(frameTime);
        sinceRead.Add(frameTime);
    }

    /// <summary>
    /// Figures over the lifetime of the current counter, or of the last one if it is gone.
    /// </summary>
    public static FPSPerformance GetLastLifetimePerformanceData()
    {
        return lifetime.Read();
    }

    /// <summary>
    /// Figures since the last read with reset (or since the counter started).
    /// </summary>
    public static FPSPerformance ReadPerformanceData(bool reset)
    {
        FPSPerformance performance = sinceRead.Read();
        if (reset)
        {
            sinceRead = new Samples();
        }
        return performance;
    }
}
