// Stand-in for the Appsee SDK's Appsee: events go to RecordedEvents and the log; no session is recorded.
using System.Collections.Generic;
using UnityEngine;

public class Appsee
{
    public static readonly List<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents =
        new List<KeyValuePair<string, Dictionary<string, object>>>();

    public static string CurrentScreen { get; private set; }
    public static string UserID { get; private set; }

    public static void StartScreen(string screenName)
    {
        CurrentScreen = screenName;
        Debug.Log("[Appsee] screen " + screenName);
    }

    public static void AddEvent(string eventName)
    {
        AddEvent(eventName, null);
    }

    public static void AddEvent(string eventName, Dictionary<string, object> properties)
    {
        RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, properties));
        Debug.Log("[Appsee] event " + eventName + (properties != null ? " (" + properties.Count + " properties)" : string.Empty));
    }

    public static void SetUserID(string userId)
    {
        UserID = userId;
        Debug.Log("[Appsee] user " + userId);
    }
}
