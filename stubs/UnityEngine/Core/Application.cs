// Stand-in for Unity's UnityEngine.Application: plain values a test or setting may change; Quit stops the Player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

        static string dataFolder;

        public static string persistentDataPath
        {
            // The folder exists, as on a device.
            get { return Directory.CreateDirectory(dataFolder ?? Environment.GetEnvironmentVariable("GUN_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "gun-data")).FullName; }
            set { dataFolder = value; }
        }

        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Here platform and the flags below it can be set; in Unity platform, isEditor, isPlaying,
        /// systemLanguage and internetReachability are read-only and report the running device.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string bundleIdentifier { get { return identifier; } set { identifier = value; } }
        public static string identifier { get; set; } = "com.game.gun";
        public static string version { get; set; } = "1.0";
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static string productName { get; set; } = "Gun";

        public static void Quit() { EngineLoop.Quit(); }

        /// <summary>
        /// Only logs the URL; Unity hands it to the platform to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
