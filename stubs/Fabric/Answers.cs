// Stand-in for Fabric's Fabric.Answers.Answers: events go to RecordedEvents and the log; nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Fabric.Answers
{
    public static class Answers
    {
        /// <summary>
        /// RecordedEvents belongs to this stub alone and is never cleared by this code, so it keeps
        /// every event logged since the program started.
        /// </summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents =
            new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Record(eventName, customAttributes);
        }

        public static void LogPurchase(decimal price, string currency, bool success, string itemName, string itemType, string itemId)
        {
            Record("Purchase", new Dictionary<string, object>
            {
                { "price", price },
                { "currency", currency },
                { "success", success },
                { "itemName", itemName },
                { "itemType", itemType },
                { "itemId", itemId }
            });
        }

        private static void Record(string eventName, Dictionary<string, object> attributes)
        {
            RecordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, attributes));
            Debug.Log("[Answers] " + eventName);
        }
    }
}
