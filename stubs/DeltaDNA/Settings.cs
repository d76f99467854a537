// Stand-in for deltaDNA's DeltaDNA.Settings, Logger.Level and IosNotifications: plain holders; no device
// registers for push notifications.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class Settings
    {
        public bool DebugMode { get; set; }
    }

    public static class Logger
    {
        public enum Level
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }
    }

    public class IosNotifications
    {
        public event Action<string> OnDidRegisterForPushNotifications;
        public event Action<string> OnDidReceivePushNotification;

        public void RegisterForPushNotifications()
        {
            Debug.Log("[DeltaDNA] push registration skipped: no device");
        }
    }
}
