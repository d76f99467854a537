// Stand-in for Unity's device-information classes (Screen, SleepTimeout, SystemInfo, Caching, Handheld): plain values a setting or a test may change.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in device";
        public static string graphicsDeviceName { get; set; } = "Null Device";
        public static int graphicsMemorySize { get; set; } = 512;
        public static int systemMemorySize { get; set; } = 4096;
        public static bool supportsGyroscope { get; set; }
        public static bool supportsAccelerometer { get; set; }
    }

    public static class Caching
    {
        public static bool ready { get; set; } = true;

        // Asset bundles are never downloaded, so the cache is always empty.
        public static bool CleanCache()
        {
            return true;
        }
    }

    public static class Handheld
    {
        // Counts the vibrations asked for; nothing vibrates.
        public static int vibrationCount { get; set; }

        public static void Vibrate()
        {
            vibrationCount++;
        }
    }
}
