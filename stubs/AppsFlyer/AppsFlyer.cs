// Stand-in for the AppsFlyer SDK's AppsFlyer: settings are kept, events go to RecordedEvents and the log;
// nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer
{
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> RecordedEvents =
        new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static string AppsFlyerKey { get; private set; }
    public static string AppID { get; private set; }
    public static string CustomerUserID { get; private set; }
    public static bool IsDebug { get; private set; }
    public static bool Initialized { get; private set; }

    public static void setAppsFlyerKey(string key)
    {
        AppsFlyerKey = key;
    }

    public static void setIsDebug(bool shouldEnable)
    {
        IsDebug = shouldEnable;
    }

    public static void setCustomerUserID(string id)
    {
        CustomerUserID = id;
    }

    public static void setAppID(string appleAppId)
    {
        AppID = appleAppId;
    }

    public static void init(string devKey, string callbackObject)
    {
        Initialized = true;
        Debug.Log("[AppsFlyer] init, callbacks to " + callbackObject);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
        Debug.Log("[AppsFlyer] event " + eventName);
    }
}
