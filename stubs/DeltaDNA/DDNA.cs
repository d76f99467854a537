// Stand-in for deltaDNA's DeltaDNA.DDNA: records events in RecordedEvents and logs them; there is no collect
// or engage server, so Upload sends nothing and an engagement answers with no decision.
using System;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA.MiniJSON;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA : Singleton<DDNA>
    {
        private const string USER_ID_KEY = "DDSDK_USER_ID";

        public static readonly List<GameEvent> RecordedEvents = new List<GameEvent>();
        public static readonly List<Engagement> RequestedEngagements = new List<Engagement>();

        private readonly Settings _settings = new Settings();
        private readonly IosNotifications _iosNotifications = new IosNotifications();

        public string ClientVersion { get; set; }
        public bool HasStarted { get; private set; }
        public string SessionID { get; private set; }
        public Settings Settings { get { return _settings; } }
        public IosNotifications IosNotifications { get { return _iosNotifications; } }
        public string PushNotificationToken { get { return null; } }
        public string AndroidRegistrationID { get { return null; } }
        public Logger.Level LoggingLevel { get; private set; }

        public string UserID
        {
            get
            {
                string id = PlayerPrefs.GetString(USER_ID_KEY, string.Empty);
                return string.IsNullOrEmpty(id) ? null : id;
            }
        }

        public void SetLoggingLevel(Logger.Level level)
        {
            LoggingLevel = level;
        }

        public void StartSDK(string envKey, string collectURL, string engageURL)
        {
            if (UserID == null)
            {
                PlayerPrefs.SetString(USER_ID_KEY, Guid.NewGuid().ToString());
                PlayerPrefs.Save();
            }
            SessionID = Guid.NewGuid().ToString();
            HasStarted = true;
            Debug.Log("[DeltaDNA] started, user " + UserID + ", session " + SessionID);
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            RecordedEvents.Add(gameEvent);
            Debug.Log("[DeltaDNA] event " + Json.Serialize(gameEvent.AsDictionary()));
        }

        public void Upload()
        {
            Debug.Log("[DeltaDNA] upload skipped: no collect server");
        }

        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            RequestedEngagements.Add(engagement);
            Debug.Log("[DeltaDNA] engage " + engagement.DecisionPoint + ": no engage server, no decision");
            StartCoroutine(AnswerWithoutDecision(engagement, onCompleted));
        }

        private IEnumerator AnswerWithoutDecision(Engagement engagement, Action<Engagement> onCompleted)
        {
            yield return null;
            engagement.Error = "Engage server unreachable";
            if (onCompleted != null)
            {
                onCompleted(engagement);
            }
        }
    }
}
