// Stand-in for Fabric's Fabric.Crashlytics.Crashlytics: keys, log lines and reports are kept here (reports also
// go to the log); nothing is sent and Crash does not crash.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
        public static readonly List<string> RecordedLogs = new List<string>();

        public static string UserIdentifier { get; private set; }

        public static void SetUserIdentifier(string identifier)
        {
            UserIdentifier = identifier;
        }

        public static void SetKeyValue(string key, string value)
        {
            Keys[key] = value;
        }

        public static void Log(string message)
        {
            RecordedLogs.Add(message);
        }

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            RecordedLogs.Add("Exception " + name + ": " + reason);
            Debug.Log("[Crashlytics] exception " + name + ": " + reason);
        }

        public static void Crash()
        {
            RecordedLogs.Add("Crash");
            Debug.Log("[Crashlytics] crash requested");
        }
    }
}
