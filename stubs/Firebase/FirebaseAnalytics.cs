// Stand-in for Firebase Analytics: events, screens and user properties go to the log.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static string EventSpendVirtualCurrency { get { return "spend_virtual_currency"; } }
        public static string ParameterItemName { get { return "item_name"; } }
        public static string ParameterVirtualCurrencyName { get { return "virtual_currency_name"; } }
        public static string ParameterValue { get { return "value"; } }

        public static void LogEvent(string name) { Debug.Log("FirebaseAnalytics event: " + name); }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Debug.Log("FirebaseAnalytics event: " + name + " {" + string.Join(", ", parameters.Select(p => p.Name + "=" + p.Value)) + "}");
        }

        public static void SetCurrentScreen(string screenName, string screenClass) { Debug.Log("FirebaseAnalytics screen: " + screenName + " " + screenClass); }

        public static void SetUserProperty(string name, string property) { Debug.Log("FirebaseAnalytics user property: " + name + "=" + property); }
    }

    public class Parameter
    {
        internal readonly string Name;
        internal readonly object Value;

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        /// <summary>
        /// Only string and long values can be given here; the SDK's Parameter also takes a double.
        /// </summary>
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
    }
}
