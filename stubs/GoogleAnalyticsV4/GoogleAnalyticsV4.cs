// Stand-in for Google Analytics' GoogleAnalyticsV4 component: hits go to RecordedHits and the log; nothing
// is sent. The scene's component sets instance in Awake.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    // Each hit as (kind, details): ("screen", name), ("event", EventHitBuilder), ("transaction", id).
    public static readonly List<KeyValuePair<string, object>> RecordedHits = new List<KeyValuePair<string, object>>();

    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;

    public string UserIDOverride { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public void LogScreen(string title)
    {
        Record("screen", title, title);
    }

    public void LogEvent(EventHitBuilder builder)
    {
        Record("event", builder, builder.GetEventCategory() + "/" + builder.GetEventAction() + "/" + builder.GetEventLabel());
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Record("transaction", transID, transID + " " + revenue + " " + currencyCode);
    }

    public void SetUserIDOverride(string userID)
    {
        UserIDOverride = userID;
    }

    private static void Record(string kind, object details, string text)
    {
        RecordedHits.Add(new KeyValuePair<string, object>(kind, details));
        Debug.Log("[GoogleAnalytics] " + kind + " " + text);
    }
}
